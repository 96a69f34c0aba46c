/*
 * Recolors a button's background image and child label. Color.clear is a sentinel meaning keep the
 * current color.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiceRollerButton : MonoBehaviour
{
    private UnityEngine.UI.Image background;
    private UnityEngine.UI.Text text;

    // Start is called before the first frame update
    void Start()
    {
        this.background = GetComponent<Image>();
        this.text = GetComponentInChildren<Text>();
    }

    public void SetNewColors(Color bg, Color fg)
    {
        // Passing Color.clear for one argument changes only the other.
        if (bg != Color.clear)
        {
            this.background.color = bg;
        }

        if (fg != Color.clear) { 
            this.text.color = fg;
        }
    }
}
