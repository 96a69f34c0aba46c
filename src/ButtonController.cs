/*
 * Dims a button's label when the button is not interactable. The label is the TextMeshProUGUI on
 * the first child. Update checks the button every frame and picks the cached full color or a
 * 25%-alpha copy.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class ButtonController : MonoBehaviour
{
    private Color defaultColor;
    private Color inactiveColor;
    private Button button;
    private TextMeshProUGUI text;

    // Start is called before the first frame update
    void Start()
    {
        this.button = this.GetComponent<Button>();
        this.text = this.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        if (this.text)
        {
            this.defaultColor = this.text.color;
            // Only the alpha changes, so the dimmed label keeps its hue. If the first child has no
            // text, Update returns early every frame.
            this.inactiveColor = new Color(this.defaultColor.r, this.defaultColor.g, this.defaultColor.b, 0.25f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!this.button)
        {
            return; 
        }
        if (!this.text)
        {
            return;
        }
        if (this.button.interactable)
        {
            this.SetColor(this.defaultColor);
        }
        else
        {
            this.SetColor(this.inactiveColor);
        }
    }

    void SetColor(Color color)
    {
        this.text.color = color;
    }
}
