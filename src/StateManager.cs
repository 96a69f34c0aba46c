/*
 * Runs the turn cycle of a two-player board game, tracking a roll phase, a move phase and the
 * handoff to the next or the same player in the turnPhase enum. Dice, stones and network code call
 * the public callbacks RollPhaseStarted, RollPhaseComplete, ClickPhaseComplete and
 * MovePhaseComplete in that order, and each one checks the expected phase, so a call that arrives
 * out of order does nothing. Handoffs run as coroutines that wait for the pause to clear and for
 * the on-screen messages to go idle, then reset the dice state and switch currentPlayerId. Update
 * starts an AI coroutine for any seat that has an AI controller, and when every stone of one
 * player is safe the game ends and the scene reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class StateManager : MonoBehaviour
{
    string[] playerName = { "One", "Two" };


    /// <summary>
    /// Sizes the playerAI and AI arrays and is the modulus used to wrap player ids in
    /// SelectNextPlayer and GetOpposingPlayerId.
    /// </summary>
    int numberOfPlayers = 2;

    private const string ALL_STONES_TAG = "All Stones";

    /// <summary>
    /// Update copies this into Time.timeScale on every frame, and RelativeDuration divides
    /// durations by it, so a value of 2 plays everything twice as fast.
    /// </summary>
    [SerializeField]
    private float gameSpeed = 1f;

    /// <summary>
    /// Set once in Start by ConfigureNumberOfPieces, and compared against a player's safe-stone
    /// count in RegisterSafe to detect a win.
    /// </summary>
    int numberOfPieces;
    int defaultNumOfPieces = 7;

    [HeaderAttribute("General Configuration")]
    [SerializeField] bool highSpeed;
    /// <summary>
    /// When set, each new turn rolls the dice at once instead of waiting for input.
    /// </summary>
    [SerializeField] bool autoRoll;
    /// <summary>
    /// Sends good and bad news to annotationMessage instead of gameMessage, and turns on the board
    /// annotation fades in UpdateAnnotations.
    /// </summary>
    [SerializeField] bool tutorialMode;
    [SerializeField] bool showVisualHints;
    bool showStoneNumbers;
    /// <summary>
    /// The normal cycle is WAITING_FOR_ROLL, WAITING_FOR_ROLL_TO_FINISH, WAITING_FOR_MOVE,
    /// WAITING_FOR_MOVE_TO_FINISH. The handoff coroutines set BLOCKING and PAUSED, and a win or a
    /// forfeit sets GAME_OVER.
    /// </summary>
    enum TurnPhase { WAITING_FOR_ROLL, WAITING_FOR_ROLL_TO_FINISH, WAITING_FOR_MOVE, WAITING_FOR_MOVE_TO_FINISH, GAME_OVER, PAUSED, BLOCKING }

    // AI or online opponents
    AIPlayer_Basic[] playerAI;
    /// <summary>
    /// playerAI holds the controller that acts for each seat, where null means the seat is played
    /// by a person. AI keeps the two controllers built in Awake, and they are copied into playerAI
    /// as the seat flags change.
    /// </summary>
    AIPlayer_Basic[] AI;

    [SerializeField]
    private bool player2_is_AI = true;

    [SerializeField]
    public float[] AI_pause_MinMax =  { 0.75f, 2.0f };



    [HeaderAttribute("Online Setings")]

    [SerializeField]
    private bool[] player_is_remoteOnline = new bool[2];



    [HeaderAttribute("AI Settings")]

    [SerializeField]
    private bool player1_is_AI = false;



    const string NO_VALID_MOVE = "No Valid Move";
    const string ROLLED_ZERO = "Rolled a Zero";
    const string ROLL_AGAIN = "Roll Again";

    /// <summary>
    /// Seconds that the win, loss or forfeit message stays visible, and the wait before the scene
    /// reloads.
    /// </summary>
    float WinningMessageDuration = 4.0f;
    float EndOfGameDuration = 6.0f;

    [HeaderAttribute("Connections")]
    

    [SerializeField] PlayerMessage annotationMessage;
    [SerializeField] PlayerMessage gameMessage;
    [SerializeField] RollPrompt rollPrompt;
    [SerializeField] DiceRoller diceRoller;
    [SerializeField] GlobalValues globals;
    [SerializeField] LobbyManager lobbyManager;
    [SerializeField] NetworkManager networkManager;
    [SerializeField] PlayerDisplay[] playerDisplays;
    StoneSpawner stoneSpawnObject;
    MeshRenderer[] annotations;

    [HeaderAttribute("Status")]
    
    [SerializeField] bool paused;
    [SerializeField] int currentPlayerId;
    [SerializeField] TurnPhase turnPhase;
    int diceTotal = -1; //diceTotal of -1 means rolled dice has not finished spinning. This allows Rolling phase to be highlighted until value is determined.
    /// <summary>
    /// The rolls the current player has made during this turn, joined with commas. A roll of 2 that
    /// lands on a rosette, followed by a 3, gives "2, 3". SamePlayerTurn keeps it and
    /// NextPlayerTurn clears it.
    /// </summary>
    string previousRoll = "";
    /// <summary>
    /// Stones that have been clicked and have not yet finished moving. RegisterAsActive stops the
    /// same stone being added twice.
    /// </summary>
    [SerializeField]
    private List<PlayerStone> activeStones = new List<PlayerStone>();


    /// <summary>
    /// Static, so it keeps its value when RestartGame reloads the scene; only the first board load
    /// resets the lobby username and gamesPlayed.
    /// </summary>
    static bool firstInvocation = true;

    public bool ShowStoneNumbers { get => showStoneNumbers; set => showStoneNumbers = value; }

    /// <summary>
    /// Builds one controller per seat and applies the stored preferences for view, player types and
    /// visual hints before any Start runs.
    /// </summary>
    private void Awake()
    {
        currentPlayerId = 0;
        playerAI = new AIPlayer_Basic[numberOfPlayers];

        AI = new AIPlayer_Basic[numberOfPlayers];
        AI[0] = new AIPlayer_Utility(0);
        AI[1] = new AIPlayer_Utility(1);
        ApplyPreferredView();

        UpdatePlayer1Type(PrefsController.GetDefaultPlayer1Type());
        UpdatePlayer2Type(PrefsController.GetDefaultPlayer2Type());

        showVisualHints = PrefsController.GetVisualHints() == 1 ? true : false;

        //Only run once, we don't want this to run when the board scene restarts
        if (firstInvocation)
        {
            StoreLobbyUsername("");
            globals.gamesPlayed = 0;
            firstInvocation = false;
        }

        // A stored type of 0 leaves the seat without an AI controller, and any other value assigns
        // one. Update then recomputes both seats from player1_is_AI and player2_is_AI on the first
        // frame.
        if (PrefsController.GetDefaultPlayer1Type() == 0)
        {
            playerAI[0] = null;
        }
        else
        {
            playerAI[0] = AI[0];
        }

        if (PrefsController.GetDefaultPlayer2Type() == 0)
        {
            playerAI[1] = null;
        }
        else
        {
            playerAI[1] = AI[1];
        }

        // The prompt only restarts in WAITING_FOR_ROLL, which is the enum's first value and so the
        // default for turnPhase.
        RestartRollPromptTimer();



    }

    // Start is called before the first frame update
    void Start()
    {
       
        // Runs in Start, so the stones placed in the scene can be counted.
        ConfigureNumberOfPieces();

    }

    // Update is called once per frame
    void Update()
    {
        Time.timeScale = gameSpeed;
        // Recomputed every frame, so changes made by UpdatePlayer1Type or UpdatePlayer2Type take
        // effect on the next frame.
        playerAI[0] =  player1_is_AI ? AI[0] : null;
        playerAI[1] =  player2_is_AI ? AI[1] : null;


        if (!paused && turnPhase != TurnPhase.BLOCKING)
        {
            if (playerAI[currentPlayerId] != null)
            {
                // A new coroutine starts on every frame that qualifies, so several can be pending
                // at once. Each one calls Play for whichever seat is current when its wait ends.
                StartCoroutine(Let_AI_Play());
            }
        }
    }

    /// <summary>
    /// Uses InitializeToView for the first game (gamesPlayed 0) and WarpToView after a restart. It
    /// does nothing if the scene has no ViewSwitcher.
    /// </summary>
    private void ApplyPreferredView()
    {
        ViewSwitcher switcher = FindFirstObjectByType<ViewSwitcher>();
        if (switcher != null)
        {
            if (globals.gamesPlayed == 0)
            {
                switcher.InitializeToView(PrefsController.GetView());
            }
            else
            {
                switcher.WarpToView(PrefsController.GetView());
            }
        }
    }

    /// <summary>
    /// Counts the stones that belong to player 0 and uses that count as the number of pieces per
    /// player. Finding 5 gives 5, while finding 0 or 9 falls back to defaultNumOfPieces, which is
    /// 7.
    /// </summary>
    private void ConfigureNumberOfPieces()
    {
        int activePieces = 0;
        PlayerStone[] staticPieces = FindObjectsByType<PlayerStone>(FindObjectsSortMode.None);

        foreach (PlayerStone piece in staticPieces)
        {
            activePieces += piece.GetPlayerId() == 0 ? 1 : 0;
        }

        numberOfPieces = (0 < activePieces && activePieces <= defaultNumOfPieces) ? activePieces : defaultNumOfPieces;
    }

    /// <summary>
    /// The prompt timer only runs for a local person whose turn it is, while hints are on and a
    /// roll is awaited.
    /// </summary>
    private void RestartRollPromptTimer()
    {
        //The quick check on the IsWaitingForRoll() might not be necessary
        if (!CurrentPlayerIsAI() && !CurrentPlayerIsRemoteOnline() && showVisualHints && IsWaitingForRoll() && MyTurn())
        { 
            rollPrompt.RestartTimer(currentPlayerId); 
        }
    }

    /// <summary>
    /// When both seats are AI it waits a single frame; otherwise it waits a random delay unless
    /// high speed is on. It then checks the seat again, because the current player may have changed
    /// during the wait.
    /// </summary>
    IEnumerator Let_AI_Play()
    {
        if (playerAI[0] != null && playerAI[1] != null)
        {
            yield return null;
        }
        else if (!IsHighSpeed())
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(AI_pause_MinMax[0], AI_pause_MinMax[1]));
        }

        if (playerAI[currentPlayerId] != null)
        {
            playerAI[currentPlayerId].Play();
        }



        yield return null;
    }

    public void SelectNextPlayer()
    {
        // Increments and wraps, so 0 becomes 1 and 1 becomes 0.
        currentPlayerId = ++currentPlayerId % numberOfPlayers;
    }

    public void SetNextPlayer(int playerID)
    {
        currentPlayerId = playerID;
    }

    private void ShowBadNews(string message)
    {
        if (tutorialMode)
        {
            annotationMessage.DisplayBadNews(message);
        }
        else
        {
            gameMessage.DisplayBadNews(message);
        }
    }

    void ShowGoodNews(string message)
    {
        if (tutorialMode)
        {
            annotationMessage.DisplayGoodNews(message);
        }
        else
        {
            gameMessage.DisplayGoodNews(message);
        }
    }
    /// <summary>
    /// Fades the first two MeshRenderer materials under the Board, one per player, from their
    /// current colour to a target colour. Only forPlayerId's renderer becomes visible, and only
    /// when showAnnotation is true; the other goes to alpha 0. The renderers are looked up once and
    /// then cached.
    /// </summary>
    IEnumerator UpdateAnnotations(int forPlayerId, bool showAnnotation)
    {
        if (tutorialMode == false)
        {
            yield break;
        }

        // Index 0 is the light colour for player 0 and index 1 the dark colour for player 1.
        // Visible uses alpha 0.85 and hidden uses alpha 0.
        Color[] enabledColor = { new Color(0.9f, 0.9f, 0.9f, 0.85f), new Color(0.1f, 0.1f, 0.1f, 0.85f) };
        Color[] disabledColor = { new Color(0.9f, 0.9f, 0.9f, 0.0f), new Color(0.1f, 0.1f, 0.1f, 0.0f) };




        Color[,] playerColor = new Color[2, 2];
        if (annotations == null)
        {
            Transform boardTransform = FindFirstObjectByType<Board>().transform;
            annotations = boardTransform.GetComponentsInChildren<MeshRenderer>();
        }

        if (annotations.Length >= numberOfPlayers)
        {
            for (int playerNumber = 0; playerNumber < numberOfPlayers; playerNumber++)
            {
                playerColor[playerNumber, 0] = annotations[playerNumber].material.color;
                playerColor[playerNumber, 1] = (playerNumber == forPlayerId && showAnnotation) ? enabledColor[playerNumber] : disabledColor[playerNumber];
            }

            float duration = 0.5f;
            // Time.deltaTime is scaled by timeScale, so with gameSpeed 2 the fade ends after 0.25
            // s of scaled time.
            for (float elapsed = 0.0f; elapsed < RelativeDuration(duration); elapsed += Time.deltaTime)
            {
                for (int playerNumber = 0; playerNumber < numberOfPlayers; playerNumber++)
                {
                    annotations[playerNumber].material.color = Color.Lerp(playerColor[playerNumber, 0], playerColor[playerNumber, 1], elapsed / RelativeDuration(duration));
                }
                yield return null;
            }
            // Sets the final colour exactly, because the loop can stop before the lerp factor
            // reaches 1.
            for (int playerNumber = 0; playerNumber < numberOfPlayers; playerNumber++)
            {
                annotations[playerNumber].material.color = playerColor[playerNumber, 1];
            }
            yield return null;
        }
    }

    /// <summary>
    /// Waits out any pause, then sets BLOCKING so Update stops starting AI moves. Unless high speed
    /// is on, it waits for both message panels to be fully idle before handing the turn over.
    /// </summary>
    IEnumerator PauseThenNextPlayerTurn()
    {
        if (paused)
        {
            turnPhase = TurnPhase.PAUSED;
            yield return new WaitUntil(() => !paused);
        }
        turnPhase = TurnPhase.BLOCKING;
        if (!IsHighSpeed())
        {
            yield return new WaitUntil(() => annotationMessage.IsReallyIdle() && gameMessage.IsReallyIdle());
        }
        NextPlayerTurn();
    }

    /// <summary>
    /// Waits only for the pause to clear; it does not set BLOCKING or wait for messages.
    /// </summary>
    IEnumerator PauseThenSamePlayerTurn()
    {
        if (paused)
        {
            turnPhase = TurnPhase.PAUSED;
            yield return new WaitUntil(() => !paused);
        }
        SamePlayerTurn();
    }

    /// <summary>
    /// Used after a rosette landing. It blocks AI moves and waits for the messages to go idle, then
    /// lets the same player roll again.
    /// </summary>
    IEnumerator WaitForIdleThenSamePlayerTurn()
    {
        turnPhase = TurnPhase.BLOCKING;
        if (!IsHighSpeed())
        {
            yield return new WaitUntil(() => annotationMessage.IsIdle() && gameMessage.IsIdle());
        }
        SamePlayerTurn();
    }
    


    /// <summary>
    /// Scans every stone in the scene on each call and stops at the first one the current player
    /// can move.
    /// </summary>
    private bool PlayerHasLegalMove()
    {
        PlayerStone[] allPieces = FindObjectsByType<PlayerStone>(FindObjectsSortMode.None);

        foreach (PlayerStone piece in allPieces)
        {
            if (piece.GetPlayerId() == currentPlayerId)
            {
                if (piece.HasLegalMove() == true)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only runs when hints are on and it is this client's turn. Each stone is highlighted or not
    /// according to its own HasLegalMove.
    /// </summary>
    private void HighlightMoveableStones()
    {
        if ((showVisualHints) && (MyTurn()))
        {
            PlayerStone[] allPieces = FindObjectsByType<PlayerStone>(FindObjectsSortMode.None);
            foreach (PlayerStone piece in allPieces)
            {
                if (piece.HasLegalMove() == true)
                {
                    piece.Highlight(true);
                }
                else
                {
                    piece.Highlight(false);
                }
            }
        }
    }

    private void UnhighlightAllStones()
    {
        PlayerStone[] allPieces = FindObjectsByType<PlayerStone>(FindObjectsSortMode.None);
        foreach (PlayerStone piece in allPieces)
        {
            piece.Unhighlight();
        }
    }

    private void NextPlayerTurn()
    {
        ResetForNextTurn(); // Future events rely on current player ID, so don't update it until after ...

        SelectNextPlayer();  // ... this is done.

        // Cleared here, after ResetForNextTurn has already shown the outgoing player's rolls in
        // their display.
        previousRoll = "";
        // In online play the other client's turn starts in WAITING_FOR_MOVE, waiting for its move
        // to arrive.
        if (PlayOnline() && !MyTurn())
        {
            turnPhase = TurnPhase.WAITING_FOR_MOVE; //Wait for other player to make their move.
        }
        else
        {
            turnPhase = TurnPhase.WAITING_FOR_ROLL;
        }

        RestartRollPromptTimer();

        
        if (autoRoll)
        {
            // Rolls through the first DiceRoller found in the scene.
            FindFirstObjectByType<DiceRoller>().RollDice();
        }
    }

    /// <summary>
    /// Keeps currentPlayerId and previousRoll, so the player's display builds up the rolls made
    /// across repeated turns.
    /// </summary>
    private void SamePlayerTurn()
    {
        ResetForNextTurn();

        // A seat that is neither this client nor AI waits for a move from elsewhere; this test
        // differs from the PlayOnline check in NextPlayerTurn.
        if (!MyTurn() && !CurrentPlayerIsAI())
        {
            turnPhase = TurnPhase.WAITING_FOR_MOVE; //Wait for other player to make their move.
        }
        else
        {
            turnPhase = TurnPhase.WAITING_FOR_ROLL;
        }

        RestartRollPromptTimer();

        if (autoRoll)
        {
            FindFirstObjectByType<DiceRoller>().RollDice();
        }
        
    }

    /// <summary>
    /// If a roll has finished (diceTotal of 0 or more), appends it to previousRoll: "" and 4 give
    /// "4", then "4" and 2 give "4, 2". It then hides the annotation and sets diceTotal back to -1
    /// for the next roll.
    /// </summary>
    private void ResetForNextTurn()
    {
        if (diceTotal >= 0)
        {
            previousRoll = (previousRoll == "") ?
                                diceTotal.ToString() :
                                String.Format("{0}, {1}", previousRoll, diceTotal.ToString());

            PlayerDisplay display = playerDisplays[currentPlayerId];

            display.ShowPreviousRoll(previousRoll);
        }

        StartCoroutine(UpdateAnnotations(currentPlayerId, false));

        SetDiceValue(-1);
    }


    /// <summary>
    /// Returns the name of the current phase, or "unknown" for a value that is not one of the
    /// listed phases.
    /// </summary>
    public string GetCurrentPhase()
    {
        string phaseName = "";

        switch (turnPhase)
        {
            case TurnPhase.WAITING_FOR_ROLL:
                phaseName = "WAITING_FOR_ROLL";
                break;
            case TurnPhase.WAITING_FOR_ROLL_TO_FINISH:
                phaseName = "WAITING_FOR_ROLL_TO_FINISH";
                break;
            case TurnPhase.WAITING_FOR_MOVE:
                phaseName = "WAITING_FOR_MOVE";
                break;
            case TurnPhase.WAITING_FOR_MOVE_TO_FINISH:
                phaseName = "WAITING_FOR_MOVE_TO_FINISH";
                break;
            case TurnPhase.BLOCKING:
                phaseName = "BLOCKING";
                break;
            case TurnPhase.PAUSED:
                phaseName = "PAUSED";
                break;
            case TurnPhase.GAME_OVER:
                phaseName = "GAME_OVER";
                break;
            default:
                phaseName = "unknown";
                break;
        }

        return phaseName;
    }

    /// <summary>
    /// Called by StoneSpawner as the stones arrive. It sets the first phase without starting
    /// prompts or annotations.
    /// </summary>
    public void InitializeTurnPhase()
    {
        if (!MyTurn() && !CurrentPlayerIsAI())
        {
            turnPhase = TurnPhase.WAITING_FOR_MOVE;
        }
        else
        {
            turnPhase = TurnPhase.WAITING_FOR_ROLL;
        }

    }

    public bool IsWaitingForRoll() {

        return turnPhase == TurnPhase.WAITING_FOR_ROLL;
    }
    public bool IsWaitingForRollToFinish()
    {
        return turnPhase == TurnPhase.WAITING_FOR_ROLL_TO_FINISH;
    }
    public bool IsWaitingForMove()
    {
        return turnPhase == TurnPhase.WAITING_FOR_MOVE;
    }
    public bool IsWaitingForMoveToFinish()
    {
        return turnPhase == TurnPhase.WAITING_FOR_MOVE_TO_FINISH;
    }
    public bool IsBlocking()
    {
        return turnPhase == TurnPhase.BLOCKING;
    }
    public bool IsHighSpeed()
    {
        return highSpeed;
    }

    public bool IsGameOver()
    {
        return turnPhase == TurnPhase.GAME_OVER;
    }

    public bool CurrentPlayerIsAI()
    {
        return playerAI[currentPlayerId] != null;
    }

    public bool CurrentPlayerIsLocal()
    {
        // A seat without an AI controller is either local or remote online, depending on
        // player_is_remoteOnline.
        return (playerAI[currentPlayerId] == null && !player_is_remoteOnline[currentPlayerId]);
    }

    public bool CurrentPlayerIsRemoteOnline()
    {
        return (playerAI[currentPlayerId] == null && player_is_remoteOnline[currentPlayerId]);
    }

    /// <summary>
    /// Moves to WAITING_FOR_ROLL_TO_FINISH, so diceTotal stays at -1 until the dice settle, and
    /// hides the roll prompt.
    /// </summary>
    public void RollPhaseStarted()
    {
        turnPhase = TurnPhase.WAITING_FOR_ROLL_TO_FINISH;
        rollPrompt.Deactivate();
    }

    public void RollPhaseComplete()
    {
        // Also accepted from WAITING_FOR_MOVE in online play, where the other client's roll
        // arrives while this client is waiting.
        if (IsWaitingForRollToFinish() || (PlayOnline() && IsWaitingForMove()))
        {
            //Ready for the next phase - selecting a piece
            turnPhase = TurnPhase.WAITING_FOR_MOVE;
            // A positive roll with a legal move highlights stones (for a person only) and shows
            // the annotation. A roll with no legal move, or any value that is not positive, shows
            // bad news and passes the turn.
            if (GetDiceValue() > 0)
            {
                if (PlayerHasLegalMove())
                {
                    if (playerAI[currentPlayerId] == null)
                    {
                        HighlightMoveableStones();
                    }
                    StartCoroutine(UpdateAnnotations(currentPlayerId, true));
                }
                else
                {
                    ShowBadNews(NO_VALID_MOVE);
                    StartCoroutine(PauseThenNextPlayerTurn());
                }
            }
            else
            {
                ShowBadNews(ROLLED_ZERO);
                StartCoroutine(PauseThenNextPlayerTurn());
            }
        }
    }

    /// <summary>
    /// Only accepted in WAITING_FOR_MOVE, so later clicks are ignored until the move finishes.
    /// </summary>
    public void ClickPhaseComplete(PlayerStone stone)
    {
        if (IsWaitingForMove())
        {
            UnhighlightAllStones();
            RegisterAsActive(stone);
            turnPhase = TurnPhase.WAITING_FOR_MOVE_TO_FINISH;
        }
    } 

    public void RegisterAsActive(PlayerStone stone)
    {
        if (!IsAnActiveStone(stone))
        {
            activeStones.Add(stone);
        }
    }

    public void UnRegisterAsActive(PlayerStone stone)
    {
        // Removing a stone that is not in the list does nothing.
        if (activeStones.Count > 0)
        {
            activeStones.Remove(stone);
        }
    }

    /// <summary>
    /// A stone that ends on a rosette triggers RollAgain. RollAgain's phase check passes because
    /// the phase is still WAITING_FOR_MOVE_TO_FINISH; any other landing passes the turn.
    /// </summary>
    public void MovePhaseComplete(PlayerStone stone)
    {
        if (IsWaitingForMoveToFinish())
        {
            UnRegisterAsActive(stone);

            Tile stonesCurrentTile = stone.GetCurrentTile();

            // The null check covers a stone that has no current tile after its move.
            if ((stonesCurrentTile) && stonesCurrentTile.IsRosette())
            {
                RollAgain();
            }
            else
            {
                StartCoroutine(PauseThenNextPlayerTurn());
            }
        }
    }

    public void RollAgain()
    {
        if (IsWaitingForMoveToFinish())
        {
            ShowGoodNews(ROLL_AGAIN);
            StartCoroutine(WaitForIdleThenSamePlayerTurn());
        }
    }
    public bool IsAnActiveStone(PlayerStone stone)
    {
        return  activeStones.Contains(stone);
    }

    public int GetNumberOfPiecesPerPlayer()
    {
        return numberOfPieces;
    }

    /// <summary>
    /// During play a duration shrinks with speed: 1 s at gameSpeed 2 becomes 0.5 s. After game over
    /// it grows instead, becoming 2 s. A speed of 0 returns 0 rather than dividing by zero.
    /// </summary>
    public float RelativeDuration(float normalDuration)
    {
        //This method is necessary to ensure the winner's movements can be at normal speed while the loser's movements can be at a higher speed.
        if (IsGameOver())
        {
            return normalDuration * gameSpeed;
        }
        else 
        {
            return gameSpeed == 0f ? 0f : normalDuration / gameSpeed;
        }
        
    }
    /// <summary>
    /// Counts the safe stones of the given stone's owner and ends the game when the count equals
    /// the number of pieces per player, for example when the seventh of 7 becomes safe.
    /// </summary>
    public void RegisterSafe(PlayerStone stone)
    {
        PlayerStone[] allPieces = FindObjectsByType<PlayerStone>(FindObjectsSortMode.None);

        int safePieces = 0;
        foreach (PlayerStone piece in allPieces)
        {
            if ((piece.GetPlayerId() == stone.GetPlayerId()) && piece.IsSafe())
            {
                safePieces++;
            }
        }
        if (safePieces == GetNumberOfPiecesPerPlayer())
        {
            // The message is worded from this client's point of view: a win shows this client's
            // username, and a loss shows this client's username with "Lost!".
            bool isPlayerWinner = (stone.GetPlayerId() == GetMyPlayerID());
            const string winner = "Wins!";
            string winnerName = isPlayerWinner ? networkManager.GetUsername() : lobbyManager.GetOpponentname();
            string loser = "Lost!";
            string loserName = isPlayerWinner ? lobbyManager.GetOpponentname() : networkManager.GetUsername();

            turnPhase = TurnPhase.GAME_OVER;
            if (isPlayerWinner)
            {
                annotationMessage.DisplayGoodNews(winnerName + " " + winner, WinningMessageDuration);
            }
            else
            {
                annotationMessage.DisplayBadNews(loserName + " " + loser, WinningMessageDuration);
            }
            StartCoroutine(RestartGame());
        }
    }

    /// <summary>
    /// Ends the game and shows the name it is given with "Forfeits!", whichever player that is.
    /// </summary>
    public void GameForfeited(string playerName)
    {
        turnPhase = TurnPhase.GAME_OVER;
        annotationMessage.DisplayGoodNews(playerName+" Forfeits!", WinningMessageDuration);
            StartCoroutine(RestartGame());

    }

    public int GetCurrentPlayerId()
    {
        return currentPlayerId;
    }

    public int GetOpposingPlayerId()
    {
        return (currentPlayerId + 1) % numberOfPlayers;
    }

    public int GetMyPlayerID()
    {
        return lobbyManager.GetPlayerID();
    }

    /// <summary>
    /// Compares the current seat with the player id the lobby holds for this client.
    /// </summary>
    public bool MyTurn()
    {
        return currentPlayerId == GetMyPlayerID();
    }

    public int GetDiceValue()
    {
        return diceTotal;
    }
    public void SetDiceValue(int total)
    {
        diceTotal = total;
    }

    /// <summary>
    /// Finds the stone container by its tag and slides the stones off the board. After
    /// EndOfGameDuration seconds of scaled time it counts the game in globals and reloads the
    /// current scene.
    /// </summary>
    public IEnumerator RestartGame()
    {
        stoneSpawnObject = GameObject.FindWithTag(ALL_STONES_TAG).GetComponent<StoneSpawner>();

        stoneSpawnObject.ResetGame();

        yield return new WaitForSeconds(EndOfGameDuration);
        globals.gamesPlayed++;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

    }

    /// <summary>
    /// Type 0 clears both flags for the seat, 1 sets the AI flag and 2 sets the remote-online flag.
    /// Any other value leaves the flags unchanged but still passes the type to the display.
    /// </summary>
    public void UpdatePlayer1Type(int type)
    {
        if (type == 0)
        {
            player1_is_AI = false;
            player_is_remoteOnline[0] = false;
        }
        else if (type == 1)
        {
            player1_is_AI = true;
            player_is_remoteOnline[0] = false;
        }
        else if (type == 2)
        {
            player1_is_AI = false;
            player_is_remoteOnline[0] = true;
        }
            playerDisplays[0].UpdatePlayerType(type);
    }

    public void UpdatePlayer2Type(int type)
    {
        if (type == 0)
        {
            player2_is_AI = false;
            player_is_remoteOnline[1] = false;
        }
        else if (type == 1)
        {
            player2_is_AI = true;
            player_is_remoteOnline[1] = false;
        }
        else if (type == 2)
        {
            player2_is_AI = false;
            player_is_remoteOnline[1] = true;
        }
            playerDisplays[1].UpdatePlayerType(type);

    }

    public void UpdatePlayer1Name(string name)
    {
        playerDisplays[0].UpdatePlayerName(name);
    }

    public void UpdatePlayer2Name(string name)
    {
        playerDisplays[1].UpdatePlayerName(name);
    }

    /// <summary>
    /// Values other than 0 and 1 are ignored. The change does not reach the screen until
    /// RefreshVisualHints is called.
    /// </summary>
    public void UpdateVisualHints(int value)
    {
        if ((value ==0) || (value == 1))
        {
            showVisualHints = value == 0 ? false : true;
        }
        
    }

    /// <summary>
    /// With hints on, it shows the roll prompt or highlights the movable stones, depending on the
    /// phase. With hints off, it clears both.
    /// </summary>
    public void RefreshVisualHints()
    {
        if (showVisualHints)
        {
            if (IsWaitingForRoll())
            {
                rollPrompt.Activate((currentPlayerId));
            }
            else if (IsWaitingForMove())
            {
                HighlightMoveableStones();
            }
        }
        else
        {
            rollPrompt.Deactivate();
            UnhighlightAllStones();
        }
    }

    /// <summary>
    /// With firecoroutine set, a coroutine waits for UnpauseGame and then restarts the same
    /// player's turn, resetting the dice value.
    /// </summary>
    public void PauseGame(bool firecoroutine = false)
    {
        paused = true;
        if (firecoroutine == true)
        {
            StartCoroutine(PauseThenSamePlayerTurn());
        }
    }

    public void UnpauseGame()
    {
        paused = false;
    }

    public bool IsPaused()
    {
        // Also true while a handoff coroutine is parked in the PAUSED phase.
        return paused || (turnPhase == TurnPhase.PAUSED);
    }

    public bool PlayOnline()
    {
        // True whenever neither AI flag is set; player_is_remoteOnline is not checked.
        return !player1_is_AI && !player2_is_AI;
    }

    public void SendPotentialMoveToServer(PlayerStone stone)
    {
        if (PlayOnline())
        {
            networkManager.SendPotentialMove(stone);
        }
    }

    public void SyncCurrentBoardState()
    {
        if (PlayOnline())
        {
            networkManager.SendCurrentBoardState();
        }
    }

    /// <summary>
    /// Stored in globals, so the value outlives the current StateManager.
    /// </summary>
    public void StoreLobbyUsername(string username)
    {
        globals.lobbyUsername = username;
    }

    public string RetrieveLobbyUsername()
    {
        return globals.lobbyUsername;
    }
}
