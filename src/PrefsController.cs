/*
 * Stores game settings in Unity's PlayerPrefs through static setters and getters, each tied to a
 * string key and a built-in default. Setters drop out-of-range values without error. The volume,
 * visual-hint and sound-effect getters fall back to the default when the stored value is out of
 * range. Awake keeps one instance alive across scene loads. ResetPreferences restores volume,
 * player types, hints and sound effects, but not the view.
 */
using System;
using UnityEngine;

public class PrefsController : MonoBehaviour
{
    private const PlayerType DefaultPlayer1Type     = PlayerType.HUMAN;
    private const PlayerType DefaultPlayer2Type     = PlayerType.COMPUTER;
    private const float DefaultVolume               = 0.2f;
    private const int DefaultVisualHints            = 1;
    private const int DefaultSoundEffects           = 1;
    private const int DefaultView                   = 0;

    private const float MIN_VOLUME                  = 0f;
    private const float MAX_VOLUME                  = 1f;

    /// <summary>
    /// These keys name the saved entries, so renaming one, including the trailing colon on the
    /// visual-hints key, makes earlier saved values unreachable and returns the default.
    /// </summary>
    private const string MASTER_VOLUME_KEY          = "Master Volume";
    private const string SOUND_EFFECTS_KEY          = "Sound FX";
    private const string VISUAL_HINTS_KEY           = "Visual Hints:";
    private const string PLAYER1_TYPE_KEY           = "Player 1";
    private const string PLAYER2_TYPE_KEY           = "Player 2";
    private const string VIEW_KEY                   = "View";

    private void Awake() 
    {
        // only one instance of this script is kept alive across scenes
        if (FindObjectsByType<PrefsController>(FindObjectsSortMode.None).Length > 1) 
        {
            // Deactivating first stops the duplicate at once, because Destroy only takes effect
            // later in the frame.
            gameObject.SetActive(false);
            Destroy(gameObject);
        } else {
            DontDestroyOnLoad(gameObject);
        }
    }

    public enum PlayerType {HUMAN, COMPUTER};

    public static void ResetPreferences() 
    {
        SetMasterVolume(GetDefaultMasterVolume());
        SetPlayer1Type(GetDefaultPlayer1Type());
        SetPlayer2Type(GetDefaultPlayer2Type());
        SetVisualHints(GetDefaultVisualHints());
        SetSoundEffects (GetDefaultSoundEffects());
    }

    public static void SetMasterVolume(float volume) 
    {
        // A value such as 1.5 is ignored, and the previously stored volume stays in place.
        if (volume >= MIN_VOLUME && volume <= MAX_VOLUME) { PlayerPrefs.SetFloat(MASTER_VOLUME_KEY, volume); }
    }

    public static float GetMasterVolume() 
    {
        float value = PlayerPrefs.GetFloat(MASTER_VOLUME_KEY, DefaultVolume);
        // Re-checking the range covers values written to the same key by other code.
        return (value >= MIN_VOLUME && value <= MAX_VOLUME) ? value : DefaultVolume;
    }

    public static float GetDefaultMasterVolume() { return DefaultVolume; }

    public static void SetPlayer1Type(int value) 
    {
        // PlayerType has two members, so only 0 (HUMAN) and 1 (COMPUTER) are stored.
        if (value >= 0 && value < Enum.GetValues(typeof(PlayerType)).Length) { PlayerPrefs.SetInt(PLAYER1_TYPE_KEY, value); }   
    }

    public static int GetDefaultPlayer1Type() { return (int) DefaultPlayer1Type; }

    public static void SetPlayer2Type(int value) 
    {
        if (value >= 0 && value < Enum.GetValues(typeof(PlayerType)).Length) { PlayerPrefs.SetInt(PLAYER2_TYPE_KEY, value); }
    }

    public static int GetDefaultPlayer2Type() { return (int) DefaultPlayer2Type; }

    public static void SetVisualHints(int value) 
    {
        if (value == 0 || value == 1) { PlayerPrefs.SetInt(VISUAL_HINTS_KEY, value); }
    }

    public static int GetVisualHints() 
    {
        int value = PlayerPrefs.GetInt(VISUAL_HINTS_KEY, DefaultVisualHints);
        return (value == 0 || value == 1) ? value : DefaultVisualHints;
    }

    public static int GetDefaultVisualHints() { return DefaultVisualHints; }

    public static void SetSoundEffects(int value) 
    {
        if (value == 0 || value == 1) { PlayerPrefs.SetInt(SOUND_EFFECTS_KEY, value); }
    }

    public static int GetSoundEffects() 
    {
        int value = PlayerPrefs.GetInt(SOUND_EFFECTS_KEY, DefaultSoundEffects);
        return (value == 0 || value == 1) ? value : DefaultSoundEffects;
    }

    public static int GetDefaultSoundEffects() { return DefaultSoundEffects; }
    /// <summary>
    /// Maps the stored 0/1 flag to a bool, so a bad stored value falls back to the default of on.
    /// </summary>
    public static bool PlaySoundEffects () { return GetSoundEffects() == 1 ? true : false;  }

    public static int GetView() {
        // No range check here, so any stored int comes back as is.
        return PlayerPrefs.GetInt(VIEW_KEY, DefaultView);
    }

    public static void SetView(int index) {
        PlayerPrefs.SetInt(VIEW_KEY, index);
    }
}
