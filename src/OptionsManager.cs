/*
 * Binds the options screen's controls to stored preferences and to the running game. Start finds
 * the two dropdowns, the slider and the defaults button among the options canvas's direct children
 * by exact name, then loads the saved values into them. From then on, each control handler writes
 * its new value through PrefsController and, when one exists, passes it on to the StateManager or
 * MusicManager. Update keeps the defaults button enabled only while some setting differs from its
 * default. The show and hide methods swap the options and gameplay canvases while pausing and
 * unpausing the game.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsManager : MonoBehaviour
{
    [SerializeField]
    private Canvas optionsCanvas;
    [SerializeField]
    private Canvas gameplayCanvas;
    [SerializeField]
    private TextMeshProUGUI releaseNumber;

    private const string VISUALHINTS_DROPDOWN = "Visual Hints Dropdown";
    private const string SOUNDFX_DROPDOWN = "Sound Effects Dropdown";
    private const string MUSIC_SLIDER = "Music Volume Slider";
    private const string DEFAULTS_BUTTON = "Defaults Button";

    private Slider music;
    private TMP_Dropdown vh;
    private TMP_Dropdown fx;
    private Button defaults;
    private StateManager stateManager;
    private MusicManager musicManager;

    private void Start()
    {
        stateManager = FindFirstObjectByType<StateManager>();
        musicManager = FindFirstObjectByType<MusicManager>();

        // Only direct children are searched, so a control that is nested deeper or renamed stays
        // null. UpdateVisuals below needs the slider and both dropdowns to have been found.
        foreach (Transform child in optionsCanvas.transform)
        {
            if (child.name == VISUALHINTS_DROPDOWN)
            {
                vh = child.gameObject.GetComponent<TMP_Dropdown>();
            }
            else if (child.name == SOUNDFX_DROPDOWN)
            {
                fx = child.gameObject.GetComponent<TMP_Dropdown>();
            }
            else if (child.name == MUSIC_SLIDER)
            {
                music = child.gameObject.GetComponent<Slider>();
            }
            else if (child.name == DEFAULTS_BUTTON)
            {
                defaults = child.gameObject.GetComponent<Button>();
            }
        }

        UpdateVisuals();
    }

    private void Update()
    {
        /* Only let player reset if options are different from the defaults. */
        if (defaults != null)
        {
            // The button is disabled only when all three controls exist and each equals its
            // default. If any control is missing, the condition fails and the button stays
            // clickable. The slider test is an exact float equality.
            if (vh && vh.value == PrefsController.GetDefaultVisualHints() &&
                fx && fx.value == PrefsController.GetDefaultSoundEffects() &&
                music && music.value == PrefsController.GetDefaultMasterVolume())
            {
                defaults.interactable = false;
            }
            else
            {
                defaults.interactable = true;
            }
        }
    }

    public void HideOptions()
    {
        if (stateManager != null)
        {
            // A NullReferenceException from the refresh is caught and dropped, so the game is
            // still unpaused and the canvases still switch.
            try
            {
                stateManager.RefreshVisualHints();
            }
            catch (System.NullReferenceException)
            {
            }

            stateManager.UnpauseGame();
        }

        // Only do this after stateManager is refreshed or else you'll get an error.
        gameplayCanvas.enabled = true;
        optionsCanvas.enabled = false;
    }

    public void ShowOptions()
    {
        if (stateManager)
        {
            stateManager.PauseGame(false);
        }

        gameplayCanvas.enabled = false;
        optionsCanvas.enabled = true;
    }

    public void HideOptionsAndGamePlay()
    {
        optionsCanvas.enabled = false;
        gameplayCanvas.enabled = false;
    }

    public void SetMasterVolume(Slider slider)
    {
        // The value is saved first and then sent to the music player, which is only called when
        // one was found in Start.
        PrefsController.SetMasterVolume(slider.value);

        if (musicManager)
        {
            musicManager.SetVolume(slider.value);
        }
    }

    public void SkipToNextTrack()
    {
        if (musicManager)
        {
            musicManager.SkipToNextTrack();
        }
    }

    public void SetVisualHints(TMP_Dropdown dropdown)
    {
        if (stateManager)
        {
            stateManager.UpdateVisualHints(dropdown.value);
        }

        PrefsController.SetVisualHints(dropdown.value);
    }

    public void SetSoundEffects(TMP_Dropdown dropdown)
    {
        PrefsController.SetSoundEffects(dropdown.value);
    }

    private void UpdateVisuals()
    {
        music.value = PrefsController.GetMasterVolume();
        vh.value = PrefsController.GetVisualHints();
        fx.value = PrefsController.GetSoundEffects();
        releaseNumber.text = "Version " + Application.version;
    }

    public void ResetOptions()
    {
        // Preferences are reset first so UpdateVisuals reads the default values back into the
        // controls; once they match, the Update check disables the defaults button on the next
        // frame.
        PrefsController.ResetPreferences();
        UpdateVisuals();
    }

    public void Nuke()
    {
        PlayerPrefs.DeleteAll();
        music.value = -1;
        vh.value = -1;
        fx.value = -1;
    }
}
