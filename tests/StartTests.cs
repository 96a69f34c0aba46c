/*
 * Checks the splash timeline and its scene changes, lobby name and opponent rules, background
 * music across scenes, and hover tips on the board. Each test loads a scene and advances time with
 * Run or RunUntil, then reads component state by object name.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The splash, the lobby, the music and the hover tips.</summary>
public class StartTests : World
{
    [Fact]
    public void SplashFadesTheTitleWhileTheCameraGlidesThenLoadsTheBoard()
    {
        Host.LoadScene(Scenes.Splash);
        TextMeshProUGUI title = Get<TextMeshProUGUI>("Title");
        Image background = Get<Image>("Background");
        // Timeline checked: title invisible at 0.5 s, half faded in near 2 s, opaque at 3.5 s
        // while the camera is between heights 15 and 23.64, then fading out with the background
        // before the board loads.
        Run(0.5f);
        Assert.Equal(0f, title.color.a);
        Run(1.5f);
        Assert.InRange(title.color.a, 0.3f, 0.7f);
        Run(1.5f);
        Assert.Equal(1f, title.color.a);
        Assert.InRange(Camera.main.transform.position.y, 15f, 23.64f);
        Run(1.5f);
        Assert.InRange(title.color.a, 0.3f, 0.7f);
        Assert.Equal(background.color.a, title.color.a, 0.05f);
        Assert.True(RunUntil(() => background.color.a == 0f, 2f));
        Assert.Equal(0f, title.color.a);
        Assert.Equal(Scenes.Splash, SceneManager.GetActiveScene().buildIndex);
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.Board, 2f));
        Assert.NotNull(Object.FindFirstObjectByType<LobbyManager>());
        // Going back to the splash leaves no LobbyManager behind.
        Object.FindFirstObjectByType<LevelLoader>().LoadPreviousScene();
        Run(0.1f);
        Assert.Equal(Scenes.Splash, SceneManager.GetActiveScene().buildIndex);
        Assert.Null(Object.FindFirstObjectByType<LobbyManager>());
    }

    [Fact]
    public void LobbyListsTheNameAndAllowsPlayOnlyWithAValidNameAndAnOpponent()
    {
        Host.LoadScene(Scenes.Board);
        Run(2f);
        Assert.Equal(1f, Get<CanvasGroup>("Lobby Canvas").alpha);
        Assert.Equal("Version 1.0", TextOf("Lobby Version"));
        Assert.True(Player.Find("Computer").activeInHierarchy);
        Button play = Get<Button>("Play Button");

        Assert.True(Player.Type("Username Field", "Alice"));
        Run(0.5f);
        Assert.Equal("Alice", TextOf("Player Slot 1 Name"));
        // The player's own slot is tinted (0.8, 0.9, 1).
        Assert.Equal(new Color(0.8f, 0.9f, 1f), Get<Image>("Player Slot 1").color);
        Assert.False(play.enabled);
        // Play stays disabled until an opponent is picked; the disabled label shows at alpha 0.2.
        Assert.Equal(0.2f, Get<TextMeshProUGUI>("Play Button Label").alpha);

        Assert.True(Player.Click("Computer"));
        Assert.True(play.enabled);
        Assert.Equal(1f, Get<TextMeshProUGUI>("Play Button Label").alpha);
        Assert.True(Player.Pick("Piece Colour Dropdown", "1"));
        // Picking colour option 1 sets the lobby's player ID to 1.
        Assert.Equal(1, Object.FindFirstObjectByType<LobbyManager>().GetPlayerID());
    }

    [Fact]
    public void LobbyRefusesShortOrReservedNamesYourOwnEntryAndASecondClick()
    {
        Host.LoadScene(Scenes.Board);
        Run(2f);
        Button play = Get<Button>("Play Button");
        OpponentDisplay computer = Get<OpponentDisplay>("Computer");
        // A single letter is too short: the computer is selected but Play stays off; the name
        // "Computer" is also refused, while the two-letter "Bo" is accepted.
        Player.Type("Username Field", "A");
        Player.Click("Computer");
        Assert.True(computer.isSelected);
        Assert.False(play.enabled);
        Player.Type("Username Field", "Computer");
        Assert.False(play.enabled);
        Player.Type("Username Field", "Bo");
        Assert.True(play.enabled);

        // A second click on the selected entry deselects it.
        Player.Click("Computer");
        Assert.False(computer.isSelected);
        Assert.False(play.enabled);
        Player.Click("Computer");
        Run(0.5f);
        // Clicking the player's own slot does not select it, and the computer is not selected
        // afterwards either.
        Player.Click("Player Slot 1");
        Assert.False(Get<OpponentDisplay>("Player Slot 1").isSelected);
        Assert.False(computer.isSelected);
        Assert.False(play.enabled);
        Assert.False(Player.Click("Play Button"));
    }

    [Fact]
    public void MusicPlaysTracksInTurnAtTheSavedVolumeWithOnePlayerAcrossScenes()
    {
        PrefsController.SetMasterVolume(0.5f);
        Host.LoadScene(Scenes.Splash);
        Run(0.1f);
        AudioSource music = Get<AudioSource>("Music");
        Assert.True(music.isPlaying);
        Assert.Equal(0.5f, music.volume);
        AudioClip first = music.clip;
        // After the first clip's length plus 0.5 s a different clip is playing.
        Run(first.length + 0.5f);
        Assert.NotEqual(first, music.clip);
        Assert.True(music.isPlaying);

        Host.LoadScene(Scenes.Board);
        Run(0.5f);
        // Loading the board leaves one music manager and one prefs controller, and the original
        // music source is still alive and playing.
        Assert.Single(Object.FindObjectsByType<MusicManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<PrefsController>(FindObjectsSortMode.None));
        Assert.True(music && music.isPlaying);

        // Without looping, a skip still plays the next track, once.
        MusicManager manager = Object.FindFirstObjectByType<MusicManager>();
        // loopMusic is private, so it is turned off by reflection.
        typeof(MusicManager).GetField("loopMusic", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, false);
        AudioClip before = music.clip;
        manager.SkipToNextTrack();
        Assert.NotEqual(before, music.clip);
        Run(music.clip.length + 0.5f);
        // With looping off, nothing follows the skipped-to track once it ends.
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void HoverTipsShowAfterHalfASecondBesideThePointerAndHideOnLeaving()
    {
        Host.LoadScene(Scenes.Board);
        Run(0.5f);
        GameObject window = Player.Find("Tip Window");
        Player.Hover("Network Status");
        // The tip is still hidden at 0.3 s and shown by 0.6 s.
        Run(0.3f);
        Assert.False(window.activeSelf);
        Run(0.3f);
        Assert.True(window.activeSelf);
        // No server is running here, so the status reads offline.
        Assert.Equal("Server Offline", TextOf("Tip Text"));
        RectTransform rect = (RectTransform)window.transform;
        Assert.Equal(140f, rect.sizeDelta.x);
        // The window's x is 1880 − 140 / 1.5 ≈ 1786.667, checked to three decimals.
        Assert.Equal(1880f - 140f / 1.5f, rect.position.x, 3);

        Player.Hover("Options Button");
        // Moving to another element hides the tip at once, before the new one appears.
        Assert.False(window.activeSelf);
        Run(0.6f);
        Assert.Equal("Options and settings", TextOf("Tip Text"));
        Player.Hover("Roll Button");
        Assert.False(window.activeSelf);
    }
}
