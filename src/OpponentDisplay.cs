/*
 * Draws one entry in the opponent list and animates it. Awake caches the background and four child
 * images plus the label, by child index, and places the entry at the hidden x position. Show
 * activates the entry and slides it to the displayed x position with an easing coroutine. The
 * selected and busy marks are shown by changing image alpha and tint, and isSelected and isBusy
 * record their state, which LobbyManager reads when choosing an opponent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OpponentDisplay : MonoBehaviour
{
    // Components
    private StateManager stateManager;

    // Properties
    private Color baseColor;

    // Children
    private Image background;
    private Image iconBackground;
    private Image icon;
    private Image selectedIcon;
    private Image busyIcon;
    private Text label;

    /// <summary>
    /// Alpha given to icons that Transparent hides.
    /// </summary>
    private float fadeAlpha;

    public bool isSelected;
    public bool isBusy;

    [SerializeField] float displayedPositionX = 204f;
    [SerializeField] float hiddenPositionX = 500f;
    [SerializeField] float lerpDuration = 0.2f;

    [SerializeField] private Sprite humanIcon;
    [SerializeField] private Sprite computerIcon;

    private void Awake()
    {
        stateManager = FindFirstObjectByType<StateManager>();

        background = GetComponent<Image>();
        // The children must be ordered label, icon background, icon, selected mark, busy mark,
        // because each is looked up by index.
        label = transform.GetChild(0).GetComponent<Text>();
        iconBackground = transform.GetChild(1).GetComponent<Image>();
        icon = transform.GetChild(2).GetComponent<Image>();
        selectedIcon = transform.GetChild(3).GetComponent<Image>();
        busyIcon = transform.GetChild(4).GetComponent<Image>();

        // Kept so HideBusyIcon can restore the background tint after the busy colour.
        baseColor = background.color;

        transform.localPosition = new Vector2(hiddenPositionX, transform.localPosition.y);
    }

    private void Start()
    {
        // The computer entry appears without any server data.
        if (GetPlayerName() == LobbyManager.ComputerPlayerName)
        {
            // The computer entry is shown on start, so it needs no server data to appear.
            Show();
        }
    }

    private Color Transparent(Color color)
    {
        return new Color(color.r, color.g, color.b, fadeAlpha);
    }

    private Color Opaque(Color color)
    {
        return new Color(color.r, color.g, color.b, 1f);
    }

    public void UpdatePlayerType(int type)
    {
        if (icon)
        {
            // Type 0 gets the human icon; every other value gets the computer icon.
            if (type == 0)
            {
                icon.sprite = humanIcon;
            }
            else
            {
                icon.sprite = computerIcon;
            }

        }
    }

    public void UpdatePlayerName(string name)
    {
        // A null or empty name leaves the current label unchanged.
        if (label && name != null && name.Length > 0)
        {
            if (name.Length > 10) // Limit name lengths to 10 characters
            {
                // For example, "abcdefghijkl" is shown as "abcdefghij".
                name = name.Substring(0, 10);
            }
            label.text = name;
        }
    }

    public string GetPlayerName()
    {
        return label.text;
    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public void HideWithoutAnimation()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Any slide already running is stopped first, so two slides never fight over the position.
        StopAllCoroutines();
        StartCoroutine(LerpMotion(displayedPositionX, lerpDuration));
    }

    public void Highlight()
    {
        background.color = Opaque(new Color(0.8f, 0.9f, 1f));
        iconBackground.color = Opaque(new Color(0.8f, 0.9f, 1f));
    }

    public void ShowSelectedIcon()
    {
        selectedIcon.color = Opaque(selectedIcon.color);
        isSelected = true;
    }

    public void HideSelectedIcon()
    {
        selectedIcon.color = Transparent(selectedIcon.color);
        isSelected = false;
    }

    public void ShowBusyIcon()
    {
        busyIcon.color = Opaque(busyIcon.color);
        background.color = Opaque(new Color(1f, 0.9f, 0.8f));
        iconBackground.color = Opaque(new Color(1f, 0.9f, 0.8f));
        isBusy = true;
    }

    public void HideBusyIcon()
    {
        busyIcon.color = Transparent(busyIcon.color);
        background.color = Opaque(baseColor);
        iconBackground.color = Opaque(baseColor);
        isBusy = false;
    }

    private IEnumerator LerpMotion(float endPosition, float duration)
    {
        float time = 0;
        Vector2 startPosition = transform.localPosition;
        Vector2 finalPosition = new Vector2(endPosition, startPosition.y);
        while (time < duration)
        {
            float k = time / duration;
            // The easing is 1 - (1 - t)², which starts fast and slows near the end; at t = 0.5 the
            // entry has covered 0.75 of the way.
            k = Flip(Square(Flip(k)));
            transform.localPosition = Vector2.Lerp(startPosition, finalPosition, k);
            time += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact end, since the last frame before time reaches duration stops short of
        // it.
        transform.localPosition = finalPosition;
        // The entry stays active only if it ended at the displayed position; a slide to any other
        // x switches it off.
        gameObject.SetActive(Mathf.Approximately(endPosition, displayedPositionX));
    }

    private float Flip(float x)
    {
        return 1 - x;
    }

    private float Square(float x)
    {
        return x * x;
    }
}
