/*
 * Shows one player's status panel and dims it whenever that player is not the one whose turn it
 * is. Awake caches the panel's images and labels by child index and records their starting colors.
 * Each frame, Update asks StateManager for the current player and draws the panel at full alpha if
 * it matches playerDisplayId, or at fadeAlpha otherwise; on this player's turn it also pushes its
 * colors to the dice roller button and value. The public methods set the name, last roll,
 * player-type icon and anchoring from outside.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDisplay : MonoBehaviour
{
    private StateManager stateManager;
    [SerializeField]
    private int playerDisplayId;

    Color[] textColor = new Color[2];
    Color baseColor;
    Color iconBaseColor;

    Image background;
    Image iconBackground;
    Image icon;
    Text[] label = new Text[2];
    Vector3[] startPosition = new Vector3[2];

    const float fadeAlpha = 0.4f;

    [SerializeField]
    private DiceRollerButton buttonDisplay;
    [SerializeField]
    private DiceRollerValue valueDisplay;
    [SerializeField]
    private Sprite humanIcon;
    [SerializeField]
    private Sprite computerIcon;

    const string LASTROLL_TEXT = "Last Rolled: ";

    private int ownerID = -1;

    private void Awake()
    {
        stateManager = FindFirstObjectByType<StateManager>();

        background = GetComponent<Image>();

        // Children are read by index: 0 and 1 must carry Text (the name, then the last roll), and
        // 2 and 3 must carry Image (the icon background, then the icon).
        label[0] = transform.GetChild(0).GetComponent<Text>();
        label[1] = transform.GetChild(1).GetComponent<Text>();

        iconBackground = transform.GetChild(2).GetComponent<Image>();
        icon = transform.GetChild(3).GetComponent<Image>();

        // The original colors are captured once, before any fading, so Opaque and Transparent keep
        // the starting RGB and only swap alpha.
        baseColor = background.color;
        textColor[0] = label[0].color;
        textColor[1] = label[1].color;
        iconBaseColor = icon.color;

        // ownerID is 0 only for an object named exactly Player 1 Status, and 1 for any other name.
        ownerID = transform.name == "Player 1 Status" ? 0 : 1;

        // Applied here so a panel that is not the current player's is already faded before its
        // first Update. StateManager must be able to answer GetCurrentPlayerId during Awake.
        StartHiddenIfApplicable();
    }

    private void Update()
    {
        if (playerDisplayId == stateManager.GetCurrentPlayerId())
        {
            valueDisplay.SetNewColors(Opaque(baseColor), Opaque(textColor[0]));
            buttonDisplay.SetNewColors(Opaque(baseColor), Opaque(textColor[0]));
        }


        background.color = AdjustColor(baseColor);
        iconBackground.color = AdjustColor(baseColor);
        icon.color = AdjustColor(iconBaseColor);
        label[0].color = AdjustColor(textColor[0]);
        label[1].color = AdjustColor(textColor[1]);
    }

    private void StartHiddenIfApplicable()
    {
        if (playerDisplayId != stateManager.GetCurrentPlayerId())
        {
            background.color = Transparent(baseColor);
            iconBackground.color = Transparent(baseColor);
            icon.color = Transparent(iconBaseColor);
            label[0].color = Transparent(textColor[0]);
            label[1].color = Transparent(textColor[1]);
        }
    }

    /* Display methods. */

    private Color AdjustColor(Color color)
    {
        if (playerDisplayId == stateManager.GetCurrentPlayerId())
        {
            return Opaque(color);
        }

        return Transparent(color);
    }

    private Color Transparent(Color color)
    {
        return new Color(color.r, color.g, color.b, fadeAlpha);
    }

    private Color Opaque(Color color)
    {
        return new Color(color.r, color.g, color.b, 1f);
    }

    public void ShowPreviousRoll(string text)
    {
        label[1].text = LASTROLL_TEXT + text;
    }

    public void UpdatePlayerType(int type)
    {
        if (icon)
        {
            // Only type 1 selects the computer icon; every other value shows the human icon.
            if (type == 1)
            {
                icon.sprite = computerIcon;
            }
            else
            {
                icon.sprite = humanIcon;
            }
        }
    }

    public void UpdatePlayerName(string name)
    {
        if (label[0] && name.Length > 0)
        {
            // Names over ten characters are cut to their first ten, so an eleven-letter name loses
            // its last letter. An empty name leaves the label unchanged.
            if (name.Length > 10)
            {
                name = name.Substring(0, 10);
            }

            label[0].text = name;
        }
    }

    public void UpdatePositionOnCanvas(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
    {
        // Only the anchors and pivot change; the anchored position and size are left as they were.
        RectTransform rectTransform = GetComponent<RectTransform>();

        rectTransform.anchorMin = anchorMin;
        rectTransform.anchorMax = anchorMax;
        rectTransform.pivot = pivot;
    }
}
