/*
 * Runs a step-by-step rules walkthrough on its own canvas, and hides the gameplay canvas while it
 * is open. Start finds the instruction label, the Next button and the dice annotation image by
 * child name, then hides the tutorial canvas. Begin resets to the first step and shows it. Each
 * NextInstruction call shows the text at the current index, clears the board path highlights, and
 * turns board or dice annotations on or off at set step indices. The Next button is hidden once
 * the last step is on screen, and End restores gameplay. Begin relies on Start having run first,
 * since it uses the objects found there.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    /* Serialized System Fields */

    [SerializeField] private Canvas gameplayCanvas;
    [SerializeField] private Canvas canvas;
    [SerializeField] private Board board;

    /* Tutorial Instructions */

    string[] instructions = {
        "Welcome to the Royal Game of Ur, also known as the Game of Twenty Squares.",
        "The object of the game is to get all of your pieces around the board before your opponent.",

        "Player One follows this path:", "While Player Two follows this path:",

        "Players take turns rolling 4 four-sided dice, each of which has white pips on two of its four vertices.",
        "White counts as one, black as zero, which means you can roll a combined total value of 0, 1, 2, 3, or 4.",
        "The most probable value to roll is 2, then 1 or 3, with 0 or 4 being the least probable.",

        "Click on any eligible piece to move it. There are keyboard shortcuts as well (more on that in a moment).",
        "At most only one piece may occupy any one space.",
        "Pieces may jump over occupied spaces if not stopping on them.",
        "Landing on an enemy piece knocks it off the board, sending it back to the beginning.",

        "Any time a piece lands on a rosette space, the player rolls again.",
        "A different piece may be moved on any additional roll.",
        "Remaining on a rosette space does not grant another roll on subsequent turns.",
        "But any piece occupying a rosette space is safe and cannot be captured.",

        "An exact roll is needed to exit the board.",

        "Keyboard Shortcuts: Use <Space> or <Return> to roll the dice on your turn.",
        "Keyboard Shortcuts: Use 1-7 to move the corresponding piece (if allowed).",
        "When using keyboard input, each player piece will display a number so you can identify it.",
        "Clicking on any piece will hide the identifying numbers again."
    };

    /* Member Variables */

    private TextMeshProUGUI textbox;
    private Button next;
    /// <summary>
    /// Index of the next instruction to show, not the one on screen. NextInstruction increments it
    /// after displaying.
    /// </summary>
    private int index;
    /// <summary>
    /// DiceAnnotation reads only element 0, which Start fills with the dice annotation image.
    /// </summary>
    Image[] dice = new Image[2];

    /* Monobehaviour Methods */

    void Start()
    {
        textbox = canvas.transform.Find("Instructions").GetComponent<TextMeshProUGUI>();
        next = canvas.transform.Find("Next Button").GetComponent<Button>();
        dice[0] = canvas.transform.Find("Dice Roller Annotation").GetComponent<Image>();
        DiceAnnotation(false);
        canvas.enabled = false;
    }

    public void Begin()
    {
        index = 0;
        // Restarting re-shows the Next button, because NextInstruction hides it after the final
        // step.
        next.gameObject.SetActive(true);
        gameplayCanvas.enabled = false;
        canvas.enabled = true;
        NextInstruction();
    }

    public void End()
    {
        // End can run at any step because it clears every annotation, whichever ones were showing.
        HideBoardAnnotations();
        board.HideRosetteAnnotation();
        DiceAnnotation(false);
        textbox.text = "";
        canvas.enabled = false;
        gameplayCanvas.enabled = true;
    }

    private void HideBoardAnnotations()
    {
        // Checks both player paths, 0 and 1, and hides only those on display.
        for (int i = 0; i < 2; i++)
        {
            if (board.IsDisplayed(i))
            {
                board.HidePathAnnotation(i); 
            }
        }
    }

    public void NextInstruction()
    {
        // Reached only on a call after the last of the 20 entries, when index has become 20.
        if (index == instructions.Length)
        {
            End();
            return;
        }
        textbox.text = instructions[index];
        // Paths are cleared on every step, so cases 2 and 3 each show one path for that step
        // alone. Dice and rosette highlights are not reset here and stay until their own off case.
        HideBoardAnnotations();
        // Cases are indices into instructions, so inserting or reordering entries means
        // renumbering them. Dice stay highlighted for steps 4–6 and the rosettes for 11–14.
        switch (index)
        {
            case 2:
                board.ShowPathAnnotation(0);
                break;
            case 3:
                board.ShowPathAnnotation(1);
                break;
            case 4:
                DiceAnnotation(true);
                break;
            case 7:
                DiceAnnotation(false);
                break;
            case 11:
                board.ShowRosetteAnnotation();
                break;
            case 15:
                board.HideRosetteAnnotation();
                break;
        }
        // Pre-increment: after step 19 is shown, index becomes 20, which equals Length, so Next
        // disappears.
        if (++index == instructions.Length)
        {
            next.gameObject.SetActive(false);
        }
    }

    private void DiceAnnotation(bool state)
    {
        // Each child is switched along with the image itself, so the children's own active flags
        // follow the state too.
        for (int i = 0; i < dice[0].transform.childCount; ++i)
        {
            dice[0].transform.GetChild(i).gameObject.SetActive(state);
        }
        dice[0].gameObject.SetActive(state);
    }
}
