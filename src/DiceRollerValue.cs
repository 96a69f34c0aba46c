/*
 * Shows the state manager's current dice value in a child label every frame, and can recolor the
 * label and background.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiceRollerValue : MonoBehaviour
{
    private StateManager stateManager;
    private Image background;
    private Text value;


    // Start is called before the first frame update
    void Start()
    {
        this.stateManager = FindFirstObjectByType<StateManager>();
        this.background = GetComponent<Image>();
        this.value = this.transform.GetChild(0).GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (this.value == null || this.stateManager == null)
        {
            return;
        }
        // A negative dice value means no result yet, so an underscore is shown in place of a
        // number.
        if (this.stateManager.GetDiceValue() < 0)
        {
            this.value.text = "_";
        }
        else
        {
            this.value.text = this.stateManager.GetDiceValue().ToString();
        }
    }

    public void SetNewColors(Color bg, Color fg)
    {
        this.background.color = bg;
        this.value.color = fg;
    }
}
