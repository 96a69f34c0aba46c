/*
 * Turns keyboard actions into game moves for whichever player's turn it is. Start builds the key
 * bindings, hooks the roll action and all seven move actions, and collects each player's stones
 * from the first two child transforms. A move key is mapped to a stone number, which
 * GetPlayerStone resolves against the current player taken from StateManager.
 * MoveNumberedStoneCallback is the public path by which a move that arrives from outside the
 * keyboard reaches the same stones. The handlers added in Start are removed again in OnDisable.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{

    [SerializeField] private Button rollDiceButton;

    private StateManager stateManager;

    private Keybindings keybnd;

    /// <summary>
    /// Index 0 holds player 0's stones and index 1 holds player 1's, each list in hierarchy order
    /// so that stone number n sits at index n - 1.
    /// </summary>
    private System.Collections.Generic.List<PlayerStone>[] stones = new System.Collections.Generic.List<PlayerStone>[2]; // These will be ordered 1 - 7

    // Start is called before the first frame update
    void Start()
    {
        stateManager = FindFirstObjectByType<StateManager>();

        // keybind
        keybnd = new Keybindings();
        keybnd.KeyBindings.Enable();
        // All seven move actions share one handler, which tells them apart by the last character
        // of the action name.
        keybnd.KeyBindings.RollDice.performed += RollDice;
        keybnd.KeyBindings.Move1.performed += MoveStone;
        keybnd.KeyBindings.Move2.performed += MoveStone;
        keybnd.KeyBindings.Move3.performed += MoveStone;
        keybnd.KeyBindings.Move4.performed += MoveStone;
        keybnd.KeyBindings.Move5.performed += MoveStone;
        keybnd.KeyBindings.Move6.performed += MoveStone;
        keybnd.KeyBindings.Move7.performed += MoveStone;

        // Fill with playerStones
        stones[0] = transform.GetChild(0).GetComponentsInChildren<PlayerStone>().ToList(); // Players' stones in order
        stones[1] = transform.GetChild(1).GetComponentsInChildren<PlayerStone>().ToList();
    }

    void RollDice(InputAction.CallbackContext context)
    {
        if (!stateManager.IsPaused())
        {
            // Invoking the button's onClick runs the same listeners as a mouse click, so a key
            // roll and a clicked roll take one path.
            rollDiceButton.onClick.Invoke();
            stateManager.ShowStoneNumbers = true;
        }
    }

    void MoveStone(InputAction.CallbackContext context)
    {
        if (!stateManager.IsPaused())
        {
            stateManager.ShowStoneNumbers = true;
            // For example, an action named "Move3" ends in '3', and '3' - '0' gives 3.
            int stoneNumber = context.action.name[context.action.name.Length - 1] - '0'; // Convert last character of string to an int
            MoveNumberedStone(stoneNumber);
        }
    }

    private void MoveNumberedStone(int n)
    {
        GetPlayerStone(n).InvokeHandleMove();
    }

    public void MoveNumberedStoneCallback(int n)
    {
        GetPlayerStone(n).HandleMove();
    }

    private void OnDisable()
    {
        keybnd.KeyBindings.RollDice.performed -= RollDice;
        keybnd.KeyBindings.Move1.performed -= MoveStone;
        keybnd.KeyBindings.Move2.performed -= MoveStone;
        keybnd.KeyBindings.Move3.performed -= MoveStone;
        keybnd.KeyBindings.Move4.performed -= MoveStone;
        keybnd.KeyBindings.Move5.performed -= MoveStone;
        keybnd.KeyBindings.Move6.performed -= MoveStone;
        keybnd.KeyBindings.Move7.performed -= MoveStone;
        keybnd.KeyBindings.Disable();
    }

    private PlayerStone GetPlayerStone(int n)
    {
        // Stone numbers start at 1, so stone 3 of the current player is element 2 of that player's
        // list.
        return stones[stateManager.GetCurrentPlayerId()][n - 1]; // Get player from stateManager, stone number n
    }
}
