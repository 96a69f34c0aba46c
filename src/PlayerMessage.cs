/*
 * Fades a short message in, holds it, and fades it out, using a four-state machine that Update
 * advances each frame. DisplayGoodNews or DisplayBadNews picks which of two text panels is active,
 * sets how long the message is held, writes the text and restarts at FADE_IN. The shared
 * background image fades along with the active panel. Every duration passes through
 * StateManager.RelativeDuration each frame, so its real length follows whatever scaling that
 * method applies. Callers poll IsIdle or IsReallyIdle to wait on the message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerMessage : MonoBehaviour
{
    float elapsed;
    private float fadeDuration = 0.25f;
    private float showDuration = 1.25f;
    /// <summary>
    /// showDuration is changed by the overloads that take a delay, and this value restores it after
    /// each display phase and for each message given without a delay.
    /// </summary>
    private float defaultShowDuration = 1.25f;

    Image image;
    Color background;

    private float imageOpacity = 0.9f;
    private float textOpacity = 1f;

    /// <summary>
    /// Indexed by MessageType's numeric value, so GOOD_NEWS uses child 1 and BAD_NEWS uses child 2.
    /// </summary>
    TextMeshProUGUI[] text = new TextMeshProUGUI[2];
    Color[] foreground = new Color[2];

    StateManager stateManager;

    /// <summary>
    /// Before Start runs, this holds FADE_IN, the enum's zero value; Start sets it to IDLE.
    /// </summary>
    ActionState action;

    enum ActionState
    {
        FADE_IN,
        DISPLAY,
        FADE_OUT,
        IDLE
    }

    MessageType active;

    enum MessageType
    {
        GOOD_NEWS,
        BAD_NEWS
    }

    void Start()
    {
        stateManager = FindFirstObjectByType<StateManager>();

        image = transform.GetChild(0).GetComponent<Image>();
        text[0] = transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        text[1] = transform.GetChild(2).GetComponent<TextMeshProUGUI>();
        foreground[0] = text[0].color;
        foreground[1] = text[1].color;

        text[0].color = Transparent(foreground[0]);
        text[1].color = Transparent(foreground[1]);

        if (image)
        {
            background = image.color;
            image.color = Transparent(background);
        }

        action = ActionState.IDLE;
    }

    void Update()
    {
        switch (action)
        {
            case ActionState.IDLE:
                break;
            case ActionState.FADE_IN:
                // The lerp factor is elapsed over the scaled duration. If RelativeDuration returns
                // 0.25 and elapsed is 0.1, t is 0.4, giving text alpha 0.4 and image alpha 0.36
                // (0.4 of 0.9).
                if (elapsed < stateManager.RelativeDuration(fadeDuration))
                {
                    ActiveText().color = Color.Lerp(Transparent(ActiveForeground()),
                        Opaque(ActiveForeground(), textOpacity),
                        elapsed / stateManager.RelativeDuration(fadeDuration));

                    if (image)
                    {
                        image.color = Color.Lerp(Transparent(background), Opaque(background, imageOpacity),
                                                    elapsed / stateManager.RelativeDuration(fadeDuration));
                    }

                    elapsed += Time.deltaTime;
                }
                else
                {
                    // The loop stops before t reaches 1, so the end colors are set exactly here
                    // before the hold begins.
                    ActiveText().color = Opaque(ActiveForeground(), textOpacity);

                    if (image)
                    {
                        image.color = Opaque(background, imageOpacity);
                    }

                    elapsed = 0;
                    action = ActionState.DISPLAY;
                }
                break;
            case ActionState.DISPLAY:
                // The hold time may come from a caller's delay, and it is scaled the same way as
                // the fades.
                if (elapsed < stateManager.RelativeDuration(showDuration))
                {
                    elapsed += Time.deltaTime;
                }
                else
                {
                    elapsed = 0;
                    showDuration = defaultShowDuration;
                    action = ActionState.FADE_OUT;
                }
                break;
            case ActionState.FADE_OUT:
                if (elapsed < stateManager.RelativeDuration(fadeDuration))
                {
                    ActiveText().color = Color.Lerp(Opaque(ActiveForeground(), textOpacity),
                        Transparent(ActiveForeground()),
                        elapsed / stateManager.RelativeDuration(fadeDuration));

                    if (image)
                    {
                        image.color = Color.Lerp(Opaque(background, imageOpacity), Transparent(background),
                                                    elapsed / stateManager.RelativeDuration(fadeDuration));
                    }

                    elapsed += Time.deltaTime;
                }
                else
                {
                    // Snaps to fully clear, since the last lerp step leaves a little alpha.
                    ActiveText().color = Transparent(ActiveForeground());

                    if (image)
                    {
                        image.color = Transparent(background);
                    }

                    elapsed = 0;
                    action = ActionState.IDLE;
                }
                break;
            default:
                break;
        }
    }

    private TextMeshProUGUI ActiveText()
    {
        // The enum's value is used as the array index, so MessageType must keep its order and have
        // no more members than there are panels.
        return text[(int)active];
    }

    private Color ActiveForeground()
    {
        return foreground[(int)active];
    }

    /* Utility methods */

    private Color Transparent(Color color)
    {
        return new Color(color.r, color.g, color.b, 0);
    }

    private Color Opaque(Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    private void ClearPreviousMessages()
    {
        // Both panels are blanked so text from an earlier message of the other type cannot remain.
        // Display then sets elapsed back to 0.
        elapsed = showDuration;

        foreach (TextMeshProUGUI panel in text)
        {
            panel.text = "";
        }
    }

    public void Display()
    {
        // Restarts from FADE_IN in any state, so a message already showing is cut short and fades
        // in again from transparent.
        action = ActionState.FADE_IN;
        elapsed = 0;
    }

    public void Display(string text)
    {
        ClearPreviousMessages();
        ActiveText().text = text;
        Display();
    }

    public void DisplayGoodNews(string text)
    {
        // active and showDuration must be set before Display(text), so that ActiveText picks the
        // right panel and DISPLAY holds for the chosen time.
        active = MessageType.GOOD_NEWS;
        showDuration = defaultShowDuration;
        Display(text);
    }

    public void DisplayGoodNews(string text, float delay)
    {
        active = MessageType.GOOD_NEWS;
        showDuration = delay;
        Display(text);
    }

    public void DisplayBadNews(string text, float delay)
    {
        active = MessageType.BAD_NEWS;
        showDuration = delay;
        Display(text);
    }

    public void DisplayBadNews(string text)
    {
        active = MessageType.BAD_NEWS;
        showDuration = defaultShowDuration;
        Display(text);
    }

    /* Returns status */

    public bool IsIdle()
    {
        // True in every state except FADE_IN, so it already reports idle while the message is held
        // or fading out. IsReallyIdle waits for the whole cycle to end.
        return action != ActionState.FADE_IN;
    }

    public bool IsReallyIdle()
    {
        return action == ActionState.IDLE;
    }
}
