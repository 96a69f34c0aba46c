using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One engine world for each test: settings in a temporary folder, no game server unless a test
/// starts one, scenes loaded through the example's registration, frames stepped with a fixed time.
/// </summary>
public abstract class World : IDisposable
{
    protected const float Frame = 1f / 30f;
    private readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected World()
    {
        Host.PrefsFolder = prefs;
        Scenes.Register();
        Scenes.ServerAddress = "http://localhost:1";
        Scenes.Globals.lobbyUsername = "";
        Scenes.Globals.gamesPlayed = 0;
    }

    public virtual void Dispose()
    {
        Host.Quit();
        if (Directory.Exists(prefs)) { Directory.Delete(prefs, true); }
    }

    protected static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += Frame) { Host.Step(Frame); }
    }

    /// <summary>Steps frames until the condition holds; false if it never did within the time.</summary>
    protected static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0f; t < seconds; t += Frame)
        {
            if (condition()) { return true; }
            Host.Step(Frame);
        }
        return condition();
    }

    /// <summary>From the lobby: a name, the computer, a piece colour, Play.</summary>
    protected static void PlayComputerAs(int colour, string name = "Alice")
    {
        Host.LoadScene(Scenes.Board);
        Run(0.5f);
        Player.Type("Username Field", name);
        Player.Click("Computer");
        Player.Pick("Piece Colour Dropdown", colour.ToString());
        Assert.True(Player.Click("Play Button"));
        Run(0.5f);
    }

    protected static T Get<T>(string name) where T : Component => Player.Find(name).GetComponent<T>();

    protected static PlayerStone Stone(int player, int number) => Get<PlayerStone>("Player " + player + " Stones/Stone " + number);

    protected static string TextOf(string name) =>
        Get<UnityEngine.UI.Text>(name)?.text ?? Get<TMPro.TextMeshProUGUI>(name).text;
}
