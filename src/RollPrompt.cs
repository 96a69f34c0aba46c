using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Tints the prompt in the current player's colour once a human has waited promptDelay seconds
/// without rolling.
/// </summary>
public class RollPrompt : MonoBehaviour
{
    [SerializeField] private Color[] playerColors;
    private float promptDelay = 3f;
    private Image image;
    private StateManager stateManager;
    private Coroutine activeCR;

    private void Start() 
    {
        //set the cr to be null so we can check if something is going on
        activeCR = null;
        image = GetComponent<Image>();
        stateManager = FindFirstObjectByType<StateManager>();
        Deactivate();
    }

    private void Update() 
    {
        // if CR is not null
        if (activeCR != null) 
        {
            // someone took control, or it is now the other players turn
            if (!stateManager || !stateManager.IsWaitingForRoll() || stateManager.CurrentPlayerIsAI()) { Deactivate(); }
        }
    }

    // kill the coroutine when we de-activate the screen
    private void OnDisable() 
    {
        StopAllCoroutines();
        activeCR = null;
    }

    public void RestartTimer(int playerID) 
    {
        // if a previous coroutine was going, stop it.
        Deactivate();
        activeCR = StartCoroutine(ActivateIfNeeded(playerID));
    }

    public IEnumerator ActivateIfNeeded(int playerId) 
    {
        // The condition is checked again after the delay, because the turn may have moved on while
        // waiting.
        yield return new WaitForSeconds(promptDelay);

        // turn on the alert if the game is still running, waiting for a dice roll, and the current player is still playing
        if (stateManager && stateManager.IsWaitingForRoll() && stateManager.GetCurrentPlayerId() == playerId) 
        {
            Activate(playerId);
        }
        // then clear the coroutine reference so that additional highlighting requests can override the
        // behavior
        else {
            activeCR = null;
        }
    }

    public void Activate(int playerID) 
    {
        if (image) {
            // A player ID with no colour is ignored, and the prompt stays clear.
            if (playerID >= 0 && playerID < playerColors.Length) {
                image.color = playerColors[playerID];
            }
        }
        else {
            // When no Image has been cached yet, this call only caches it and does not show the
            // prompt.
            image = GetComponent<Image>();
        }
    }

    public void Deactivate()
    {
        if (image) { image.color = Color.clear; }
        if (activeCR != null) { 
            StopCoroutine(activeCR); 
            activeCR = null;
        }
    }
}
