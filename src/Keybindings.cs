using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as the Input System generates them from the input actions asset: one
/// action map, KeyBindings, with RollDice (Space or Return) and Move1 to Move7 (keys 1 to 7).
/// </summary>
public class Keybindings
{
    public KeyBindingsActions KeyBindings { get; } = new KeyBindingsActions();

    public class KeyBindingsActions
    {
        public InputAction RollDice { get; } = new InputAction("RollDice", binding: "<Keyboard>/space");
        public InputAction Move1 { get; } = new InputAction("Move1", binding: "<Keyboard>/1");
        public InputAction Move2 { get; } = new InputAction("Move2", binding: "<Keyboard>/2");
        public InputAction Move3 { get; } = new InputAction("Move3", binding: "<Keyboard>/3");
        public InputAction Move4 { get; } = new InputAction("Move4", binding: "<Keyboard>/4");
        public InputAction Move5 { get; } = new InputAction("Move5", binding: "<Keyboard>/5");
        public InputAction Move6 { get; } = new InputAction("Move6", binding: "<Keyboard>/6");
        public InputAction Move7 { get; } = new InputAction("Move7", binding: "<Keyboard>/7");

        public KeyBindingsActions()
        {
            RollDice.AddBinding("<Keyboard>/enter");
        }

        private InputAction[] All => new[] { RollDice, Move1, Move2, Move3, Move4, Move5, Move6, Move7 };

        public void Enable()
        {
            foreach (InputAction action in All) { action.Enable(); }
        }

        public void Disable()
        {
            foreach (InputAction action in All) { action.Disable(); }
        }
    }
}
