/*
 * Drives games against the computer through the simulated lobby, keys and clicks, and checks the
 * board, messages, sounds, camera and settings they produce. Each test begins with
 * StartAgainstComputer, which keeps the scene's StateManager in the state field; the other helpers
 * and every assertion on turn, phase or stones go through it. Roll stands in for landed dice by
 * calling the three StateManager roll steps in order. Place sets up positions by rewriting a
 * stone's private tile fields instead of walking there. Tests that need a second game call
 * Host.Quit and start again, which fetches state afresh.
 */
using System.Linq;
using System.Reflection;
using EPOOutline;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A game against the computer, the rules it rests on, and the other computer players.</summary>
public class GameTests : World
{
    /// <summary>
    /// Set by StartAgainstComputer; a test that keeps the old reference, as the whole-game test
    /// does, can tell that the scene was reloaded when FindFirstObjectByType returns a different
    /// one.
    /// </summary>
    StateManager state;

    /// <summary>Lobby: name, Computer, piece colour, Play; then the stones settle.</summary>
    void StartAgainstComputer(string name = "Alice", int colour = 0)
    {
        PlayComputerAs(colour, name);
        // Three seconds let the stones settle before any roll. The lobby shortens the name: the
        // first test passes twelve letters and expects the first ten on screen.
        Run(3f);
        state = Object.FindFirstObjectByType<StateManager>();
    }

    /// <summary>What DiceRoller does once its dice have landed on the given total.</summary>
    void Roll(int total)
    {
        // The order matters: the phase starts, the total is set, then the roll completes, so the
        // rules see a finished roll of that total. A total of 0, or one with no legal move, passes
        // the turn.
        state.RollPhaseStarted();
        state.SetDiceValue(total);
        state.RollPhaseComplete();
    }


    /// <summary>Puts a stone on a tile, as if it had walked there.</summary>
    static void Place(PlayerStone stone, string tile)
    {
        Tile target = Get<Tile>(tile);
        // Reads the private currentTile, falling back to stagingTile for a stone still off the
        // board, so that the tile it leaves is freed.
        FieldInfo current = typeof(PlayerStone).GetField("currentTile", BindingFlags.Instance | BindingFlags.NonPublic);
        Tile from = (Tile)current.GetValue(stone) ?? (Tile)typeof(PlayerStone).GetField("stagingTile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stone);
        // Vacates only when the old tile still names this stone as occupier, so another stone
        // standing there keeps its tile.
        if (from && from.GetOccupier() == stone) { from.Vacate(); }
        // Writes the field, marks the target taken and copies its world position, with no walk,
        // sound or turn change.
        current.SetValue(stone, target);
        target.Occupy(stone);
        stone.transform.position = target.transform.position;
    }

    /// <summary>
    /// Looks at the Good News text and then the Bad News text of a message and returns the text of
    /// the first one whose alpha is above zero, or null when both are faded out.
    /// </summary>
    static string Shown(string message) => new[] { " Good News", " Bad News" }.Select(k => Get<TextMeshProUGUI>(message + k)).Where(t => t.color.a > 0f).Select(t => t.text).FirstOrDefault();

    [Fact]
    public void PlayAgainstTheComputerAsPlayerTwo()
    {
        // Colour 1 puts the human on the second seat, so the computer is player 1 (id 0) and moves
        // first.
        StartAgainstComputer("Alexandrinas", 1);
        Assert.Equal(0f, Get<CanvasGroup>("Lobby Canvas").alpha);
        Assert.Equal("Computer", TextOf("Player 1 Name"));
        Assert.Equal("Alexandrin", TextOf("Player 2 Name"));
        Assert.Equal("computer", Get<Image>("Player 1 Icon").sprite.name);
        Assert.Equal("human", Get<Image>("Player 2 Icon").sprite.name);
        Assert.Equal(new Vector2(1f, 0f), ((RectTransform)Player.Find("Player 1 Status").transform).anchorMin);
        Assert.Equal(new Vector2(0f, 0f), ((RectTransform)Player.Find("Player 2 Status").transform).anchorMin);
        Assert.Equal(new Color(1f, 0f, 0f), Get<Image>("Network Status").color);
        // The turn reaches id 1 only after the computer has rolled, so its last-roll text must be
        // set by then.
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 1, 15f));
        Assert.StartsWith("Last Rolled: ", TextOf("Player 1 Last Roll"));
        // The camera ends looking straight down and turned 180 degrees about its view axis.
        Assert.True(RunUntil(() => Camera.main.transform.rotation == Quaternion.Euler(90f, 0f, 180f), 15f));
    }

    [Fact]
    public void RollingShowsFacesSoundsTotalAndHistory()
    {
        // A fixed seed makes the dice repeat from run to run.
        Random.InitState(4);
        StartAgainstComputer();
        Assert.Equal("_", TextOf("Dice Value Text"));
        Player.Key("space");
        Assert.True(state.IsWaitingForRollToFinish());
        Assert.False(Get<Button>("Roll Button").interactable);
        Run(0.1f);
        // At least one of the four dice sounds within the first 0.1 seconds.
        Assert.Contains(Enumerable.Range(1, 4), i => Get<AudioSource>("Die " + i).isPlaying);
        Assert.True(RunUntil(() => !state.IsWaitingForRollToFinish(), 2f));
        Run(0.1f);
        // Each die counts 1 when it shows the die-one face and 0 otherwise, so the total runs from
        // 0 to 4; two such faces must show "2".
        int total = Enumerable.Range(1, 4).Count(i => Get<Image>("Die " + i).sprite.name == "die-one");
        Assert.Equal(total.ToString(), TextOf("Dice Value Text"));
        // Enter after a finished roll must not start another one.
        Player.Key("enter");
        Assert.False(state.IsWaitingForRollToFinish());
        // Key 1 picks a stone only when a move is possible; a zero or blocked roll passes the turn
        // without one.
        if (state.IsWaitingForMove()) { Player.Key("1"); }
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 1, 8f));
        Assert.Equal("Last Rolled: " + total, TextOf("Player 1 Last Roll"));
    }

    [Fact]
    public void ZeroAndBlockedRollsPassTheTurn()
    {
        StartAgainstComputer();
        string[] wall = { "Player 1 - 1", "Player 1 - 2", "Player 1 - 3", "Player 1 - 4", "Middle 1", "Middle 2", "Middle 3" };
        // All seven stones fill Player 1 - 1 to 4 and Middle 1 to 3, and an enemy stands on Middle
        // 4, which the move-rule test shows cannot be captured. With a roll of 1, each target is a
        // tile held by an own stone or that enemy; Middle 3 + 1 lands on Middle 4.
        for (int n = 1; n <= 7; n++) { Place(Stone(1, n), wall[n - 1]); }
        Place(Stone(2, 1), "Middle 4");
        Roll(1);
        Assert.Equal("No Valid Move", TextOf("Game Message Bad News"));
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 1, 4f));
        // Waits out the computer's whole turn before the zero roll.
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 0 && state.IsWaitingForRoll(), 20f));
        Roll(0);
        Assert.Equal("Rolled a Zero", TextOf("Game Message Bad News"));
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 1, 4f));
    }

    [Fact]
    public void MovingByKeyOrClickWithRosetteAndNumbers()
    {
        StartAgainstComputer();
        Roll(2);
        // From the start, a roll of 2 takes stone 1 over Player 1 - 1 onto Player 1 - 2.
        Player.Key("1");
        Run(0.2f);
        Assert.Equal("1", TextOf("Stone 1 Number"));
        AudioSource sfx = Camera.main.GetComponent<AudioSource>();
        // Tap and then Slide must play, in that order, on the main camera's AudioSource.
        Assert.True(RunUntil(() => sfx.isPlaying && sfx.clip.name == "Tap", 1f));
        Assert.True(RunUntil(() => sfx.isPlaying && sfx.clip.name == "Slide", 1f));
        Assert.True(RunUntil(() => Stone(1, 1).GetCurrentTile()?.name == "Player 1 - 2", 3f));
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 0 && state.IsWaitingForRoll(), 20f));

        Roll(2);
        // The second move is made by clicking, and takes the stone from Player 1 - 2 on to Player
        // 1 - 4.
        Assert.True(Player.Click("Player 1 Stones/Stone 1"));
        Run(0.1f);
        Assert.Equal("", TextOf("Stone 1 Number"));
        // Landing on Player 1 - 4 grants another roll, so player id 0 keeps the turn.
        Assert.True(RunUntil(() => Shown("Game Message") == "Roll Again", 4f));
        Assert.Equal("Player 1 - 4", Stone(1, 1).GetCurrentTile().name);
        Assert.True(RunUntil(() => state.IsWaitingForRoll(), 4f));
        Assert.Equal(0, state.GetCurrentPlayerId());
    }

    [Fact]
    public void MoveRulesBearingOffForkAndCapture()
    {
        StartAgainstComputer();
        PlayerStone mine = Stone(1, 1), other = Stone(1, 2), enemy = Stone(2, 1);
        Place(mine, "Player 1 - 14");
        // From Player 1 - 14, a roll of 2 overshoots and has no move, while an exact 1 bears off
        // onto Player 1 End 1.
        Roll(2);
        Assert.False(mine.HasLegalMove());
        state.SetDiceValue(1);
        Assert.True(mine.HasLegalMove());
        Assert.Equal("Player 1 End 1", mine.GetTargetTile().name);

        Place(other, "Middle 8");
        Assert.Equal("Player 1 - 13", other.GetTargetTile().name);
        // SetNextPlayer switches the current player, so player two's stone is checked against its
        // own path out of the middle.
        state.SetNextPlayer(1);
        Place(Stone(2, 5), "Middle 7");
        state.SetDiceValue(2);
        Assert.Equal("Player 2 - 13", Stone(2, 5).GetTargetTile().name);
        state.SetNextPlayer(0);
        Place(other, "Middle 1");
        Place(enemy, "Middle 2");
        // With the dice still at 2, Middle 1 reaches Middle 3, passing over the enemy on Middle 2.
        Assert.True(other.HasLegalMove());
        Place(Stone(1, 3), "Player 1 - 4");
        Place(Stone(1, 4), "Player 1 - 3");
        state.SetDiceValue(1);
        // Player 1 - 3 + 1 lands on an own stone on Player 1 - 4, which is no move.
        Assert.False(Stone(1, 4).HasLegalMove());
        Place(enemy, "Middle 4");
        state.SetDiceValue(3);
        // Middle 1 + 3 lands on the enemy on Middle 4, which is not allowed either.
        Assert.False(other.HasLegalMove());

        Place(enemy, "Middle 3");
        state.SetDiceValue(2);
        // Middle 1 + 2 lands on the enemy on Middle 3, which captures it. The enemy goes back to
        // Player 2 Start 1 and is no longer active, and the turn passes.
        other.HandleMove();
        Assert.True(RunUntil(() => enemy.GetCurrentTile() == null && !state.IsAnActiveStone(enemy), 6f));
        Assert.Equal(enemy, Get<Tile>("Player 2 Start 1").GetOccupier());
        Assert.Equal(other, Get<Tile>("Middle 3").GetOccupier());
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 1, 4f));
    }

    [Fact]
    public void WholeGameEndsWithTheWinnerAndTheLobbyAgain()
    {
        Random.InitState(11);
        // This view setting decides the camera position checked at the end, after the return to
        // the lobby.
        PrefsController.SetView(1);
        StartAgainstComputer();
        // Plays up to 1200 simulated seconds, one frame per step, pressing space whenever it is
        // this player's turn to roll.
        for (float t = 0f; t < 1200f && !state.IsGameOver(); t += Frame)
        {
            if (state.MyTurn() && state.IsWaitingForRoll()) { Player.Key("space"); }
            // Tries keys 1 to 7 in order, stopping as soon as one ends the wait for a move.
            for (int n = 1; n <= 7 && state.MyTurn() && state.IsWaitingForMove(); n++) { Player.Key(n.ToString()); }
            Host.Step(Frame);
        }
        Assert.True(state.IsGameOver());
        // Whoever won has all seven stones safe.
        Assert.Contains(new[] { 0, 1 }, p => Object.FindObjectsByType<PlayerStone>(FindObjectsSortMode.None).Count(s => s.GetPlayerId() == p && s.IsSafe()) == 7);
        Assert.True(RunUntil(() => Shown("Annotation Message") != null, 1f));
        Assert.Matches("^(Alice Wins!|Alice Lost!)$", Shown("Annotation Message"));
        // After the win, the stones slide away past x = 20, then the scene reloads with a new
        // StateManager.
        Assert.True(RunUntil(() => Player.Find("Stones").transform.position.x > 20f, 4f));
        Assert.True(RunUntil(() => Object.FindFirstObjectByType<StateManager>() != state, 6f));
        Run(2f);
        // The finished game is counted once, and the lobby comes back showing the stored name.
        Assert.Equal(1, Scenes.Globals.gamesPlayed);
        Assert.Equal("Alice", Get<TMP_InputField>("Username Field").text);
        Assert.Equal(1f, Get<CanvasGroup>("Lobby Canvas").alpha);
        Assert.Equal(new Vector3(0f, 13.6f, -17.7f).ToString(), Camera.main.transform.position.ToString());
    }

    [Fact]
    public void HintsPromptAndOutlineOnlyWhenOn()
    {
        StartAgainstComputer();
        Assert.True(RunUntil(() => Get<Image>("Roll Prompt").color.a > 0f, 3.5f));
        // The roll prompt fades in at light grey with half alpha.
        Assert.Equal(new Color(0.9f, 0.9f, 0.9f, 0.5f), Get<Image>("Roll Prompt").color);
        Place(Stone(1, 2), "Player 1 - 3");
        Roll(3);
        // Stone 2 on Player 1 - 3 + 3 can move, so its outline is green. Stone 1 from the start +
        // 3 would land on stone 2, so its outline is red.
        Outlinable outline(int n) => Player.Find("Player 1 Stones/Stone " + n + "/Model").GetComponent<Outlinable>();
        Assert.True(outline(2).OutlineParameters.Enabled);
        Assert.Equal(Color.green, outline(2).OutlineParameters.Color);
        Assert.True(outline(1).OutlineParameters.Enabled);
        Assert.Equal(Color.red, outline(1).OutlineParameters.Color);

        Host.Quit();
        // With visual hints off, the second game shows no prompt and no outline.
        PrefsController.SetVisualHints(0);
        StartAgainstComputer();
        Run(3.5f);
        Assert.Equal(0f, Get<Image>("Roll Prompt").color.a);
        Roll(2);
        Assert.False(outline(1).OutlineParameters.Enabled);
    }

    [Fact]
    public void OtherComputerPlayersAndWeightsForCallers()
    {
        StartAgainstComputer();
        // One Play by the basic computer player starts a roll; if the roll leaves a move, a second
        // Play starts that move.
        new AIPlayer_Basic(0).Play();
        Assert.True(state.IsWaitingForRollToFinish());
        Assert.True(RunUntil(() => state.IsWaitingForMove() || state.GetCurrentPlayerId() == 1, 3f));
        if (state.IsWaitingForMove())
        {
            new AIPlayer_Basic(0).Play();
            Assert.True(state.IsWaitingForMoveToFinish());
        }
        Assert.True(RunUntil(() => state.GetCurrentPlayerId() == 0 && state.IsWaitingForRoll(), 20f));

        Roll(1);
        // OneStone is expected to choose the first stone, in FindObjectsByType order, that has a
        // legal move.
        PlayerStone first = Object.FindObjectsByType<PlayerStone>(FindObjectsSortMode.None).First(s => s.GetPlayerId() == 0 && s.HasLegalMove());
        new AIPlayer_OneStone(0).Play();
        Assert.True(state.IsAnActiveStone(first));
    }

    [Fact]
    public void UtilityComputerChoosesByItsWeightsAndShowsThem()
    {
        StartAgainstComputer();
        AIPlayer_Config config = Get<AIPlayer_Config>("AI Player 1");
        config.showWeightValues = true;
        // Stone 1 on Middle 2 with a roll of 1 can capture the enemy on Middle 3. showWeightValues
        // puts the danger of each tile and the weight of each stone on screen.
        Place(Stone(1, 1), "Middle 2");
        Place(Stone(2, 1), "Middle 3");
        Place(Stone(2, 2), "Player 2 - 4");
        Roll(1);
        new AIPlayer_Utility(0).Play();
        Assert.True(state.IsAnActiveStone(Stone(1, 1)));
        Assert.Equal("0.30", TextOf("Middle 1 Danger"));
        Assert.Equal("0.50", TextOf("Middle 2 Danger"));
        Assert.Matches(@"^0\.(6[5-9]|7[0-5])$", TextOf("Stone 1 Weight"));
        Assert.Matches(@"^0\.\d\d$", TextOf("Stone 2 Weight"));

        Host.Quit();
        StartAgainstComputer();
        // A negative weight for a tile occupied by an enemy makes the utility player leave the
        // capture alone, yet it still starts a move.
        Get<AIPlayer_Config>("AI Player 1").OccupiedByEnemy = -1f;
        Place(Stone(1, 1), "Middle 2");
        Place(Stone(2, 1), "Middle 3");
        Roll(1);
        new AIPlayer_Utility(0).Play();
        Assert.False(state.IsAnActiveStone(Stone(1, 1)));
        Assert.True(state.IsWaitingForMoveToFinish());
    }
}
