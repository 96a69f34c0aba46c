/*
 * Checks the options screen and its saved settings, camera views, the tutorial steps, the outline
 * component, the dropdown sample and the preference validators. The board tests first call
 * PlayComputerAs with a seat index, then drive the UI through Player helpers and advance time with
 * Run. The outline, dropdown and preference tests build their objects directly or call
 * PrefsController, and check stored values through PlayerPrefs.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Options, camera views, the tutorial, the outline control and the dropdown sample.</summary>
public class OptionsViewsTutorialTests : World
{
    /// <summary>
    /// An overlay counts as lit when its material alpha is above zero, so a fully transparent
    /// overlay is off.
    /// </summary>
    static bool Lit(string overlay) => Get<MeshRenderer>(overlay).material.color.a > 0f;

    [Fact]
    public void OptionsPauseTakeEffectAreSavedAcrossARestartAndClosingUnpauses()
    {
        PlayComputerAs(0);
        StateManager state = Object.FindFirstObjectByType<StateManager>();
        Image prompt = Get<Image>("Roll Prompt");
        Run(3f);
        // After 3 s a prompt to roll has appeared.
        Assert.NotEqual(Color.clear, prompt.color); // hints are on by default
        Assert.True(Player.Click("Options Button"));
        // Opening options pauses the game and swaps the gameplay canvas for the options canvas.
        Assert.True(state.IsPaused());
        Assert.False(Get<Canvas>("Gameplay Canvas").enabled);
        Assert.True(Get<Canvas>("Options Canvas").enabled);
        Assert.True(Player.Pick("Music Volume Slider", "0.5"));
        // The slider's value reaches the music source at once.
        Assert.Equal(0.5f, Get<AudioSource>("Music").volume);
        // Value 0 turns visual hints off, and the next pick turns sound effects off.
        Assert.True(Player.Pick("Visual Hints Dropdown", "0"));
        Assert.True(Player.Pick("Sound Effects Dropdown", "0"));

        Assert.True(Player.Click("Options Close Button"));
        Assert.False(state.IsPaused());
        Assert.True(Get<Canvas>("Gameplay Canvas").enabled);
        Assert.False(Get<Canvas>("Options Canvas").enabled);
        // With hints off the prompt is cleared on closing and stays clear through 4 more seconds.
        Assert.Equal(Color.clear, prompt.color);
        Run(4f);
        Assert.Equal(Color.clear, prompt.color);
        Assert.True(Player.Click("Roll Button"));
        Run(0.1f);
        // Sound effects are off, so rolling plays no die sound.
        Assert.False(Get<AudioSource>("Die 1").isPlaying);

        Host.Quit();
        Host.PrefsFolder = Host.PrefsFolder; // a new run reads the settings file afresh
        Host.LoadScene(Scenes.Board);
        Run(0.5f);
        // All three settings survive the restart.
        Assert.Equal(0.5f, Get<AudioSource>("Music").volume);
        Assert.Equal(0.5f, Get<Slider>("Music Volume Slider").value);
        Assert.Equal(0, Get<TMP_Dropdown>("Visual Hints Dropdown").value);
        Assert.Equal(0, Get<TMP_Dropdown>("Sound Effects Dropdown").value);
    }

    [Fact]
    public void DefaultsResetsOnlyChangedSettingsNextTrackSkipsAndNukeErasesThem()
    {
        PlayComputerAs(0);
        // View 2 is chosen before options open; the Nuke step below checks it.
        Assert.True(Player.Pick("View Dropdown", "2"));
        Player.Click("Options Button");
        Run(0.1f);
        // Nothing differs from the defaults yet, so the button does not accept the click.
        Assert.False(Player.Click("Defaults Button"));
        Player.Pick("Visual Hints Dropdown", "0");
        Player.Pick("Music Volume Slider", "0.9");
        Run(0.1f);
        Assert.True(Player.Click("Defaults Button"));
        Assert.Equal(1, Get<TMP_Dropdown>("Visual Hints Dropdown").value);
        // Defaults are hints 1 and music volume 0.2, and the reset is saved, not only shown.
        Assert.Equal(0.2f, Get<AudioSource>("Music").volume);
        Assert.Equal(1, PrefsController.GetVisualHints());
        Run(0.1f);
        // Needs a frame after the reset before the button becomes non-interactable again.
        Assert.False(Get<Button>("Defaults Button").interactable);

        AudioSource music = Get<AudioSource>("Music");
        // The last character of "Track n" gives n; the next track is n % 3 + 1, so Track 3 is
        // followed by Track 1 and Track 1 by Track 2.
        int track = music.clip.name[^1] - '0';
        Assert.True(Player.Click("Next Track Button"));
        Assert.Equal("Track " + (track % 3 + 1), music.clip.name);
        Assert.True(music.isPlaying);

        Assert.Equal(2, PrefsController.GetView());
        Assert.True(Player.Click("Nuke Button"));
        // Nuke erases stored keys, so view reads back as 0 and the raw getters return their -1
        // fallbacks.
        Assert.Equal(0, PrefsController.GetView());
        Assert.Equal(-1, PlayerPrefs.GetInt("Player 1", -1));
        Assert.Equal(-1f, PlayerPrefs.GetFloat("Master Volume", -1f));
        Run(0.1f);
        Assert.True(Get<Button>("Defaults Button").interactable);
    }

    [Fact]
    public void ViewDropdownMovesTheCameraForYourSideIsSavedForTheNextLoadAndTurnsStoneNumbers()
    {
        PlayComputerAs(1);
        Transform number = Player.Find("Player 1 Stones/Stone 1").transform.GetChild(1).GetChild(1);
        // Playing as seat 1 leaves the stone's number label turned 180° about z.
        Assert.Equal(Quaternion.Euler(0f, 0f, 180f), number.localRotation);
        Transform camera = Camera.main.transform;
        Vector3 side3D = new Vector3(0f, 13.6f, 17.7f);
        float before = Vector3.Distance(camera.position, side3D);
        Assert.True(Player.Pick("View Dropdown", "1"));
        Run(1f);
        // After 1 s the camera is at least 1 unit nearer the seat's side preset but not yet there;
        // after 10 more seconds it has arrived.
        Assert.InRange(Vector3.Distance(camera.position, side3D), 0.1f, before - 1f);
        Run(10f);
        Assert.InRange(Vector3.Distance(camera.position, side3D), 0f, 0.01f);
        Assert.Equal(1, PrefsController.GetView());

        Host.LoadScene(Scenes.Board);
        Run(11f);
        Assert.Equal(1, Get<Dropdown>("View Dropdown").value);
        // After the reload, with no seat chosen, the camera settles at the preset with z of -17.7.
        Assert.InRange(Vector3.Distance(Camera.main.transform.position, new Vector3(0f, 13.6f, -17.7f)), 0f, 0.01f);

        // Player 2's panel layout holds however often it is set, and a warp stays on the preset of
        // the player on turn after a switch made for the other player.
        ViewSwitcher switcher = Camera.main.GetComponent<ViewSwitcher>();
        switcher.SwitchToViewForPlayer(1);
        switcher.SwitchToViewForPlayer(1);
        // Player 2's layout anchors the status panel at (1, 0), and a second identical call leaves
        // it there.
        Assert.Equal(new Vector2(1f, 0f), ((RectTransform)Player.Find("Player 1 Status").transform).anchorMin);
        switcher.WarpToView(1);
        Run(1f);
        Assert.InRange(Vector3.Distance(Camera.main.transform.position, new Vector3(0f, 13.6f, -17.7f)), 0f, 0.01f);
    }

    [Fact]
    public void TutorialShowsTheStepsLightingPathsDiceAndRosettesThenGivesGameplayBack()
    {
        PlayComputerAs(0);
        Assert.True(Player.Click("Tutorial Button"));
        Assert.False(Get<Canvas>("Gameplay Canvas").enabled);
        GameObject dice = Player.Find("Dice Roller Annotation"), next = Player.Find("Next Button");
        // Run(0.6f) after each step lets fades finish. The expected row per step: player 1 path
        // lit only at step 3, player 2 path only at 4, dice annotation at 5 to 7, rosettes at 12
        // to 15, and Next shown on every step before 20.
        for (int s = 1; s <= 20; s++)
        {
            if (s > 1) { Assert.True(Player.Click("Next Button")); }
            Run(0.6f);
            // Both sides are formatted as strings prefixed with the step, so a failure names the
            // step that differs.
            Assert.Equal($"{s}: {s == 3} {s == 4} {s >= 5 && s <= 7} {s >= 12 && s <= 15} {s < 20}",
                $"{s}: {Lit("Player 1 Path")} {Lit("Player 2 Path")} {dice.activeInHierarchy} {Lit("Rosettes")} {next.activeInHierarchy}");
        }
        Assert.StartsWith("Clicking on any piece", TextOf("Instructions"));
        Assert.True(Player.Click("Tutorial Close Button"));
        Assert.True(Get<Canvas>("Gameplay Canvas").enabled);
        Assert.False(Get<Canvas>("Tutorial Canvas").enabled);
    }

    [Fact]
    public void ClosingTheTutorialPartwayClearsItsAnnotationsAndNextAfterTheLastStepEndsIt()
    {
        PlayComputerAs(0);
        GameObject dice = Player.Find("Dice Roller Annotation");
        // Steps 4, 6 and 13 each show one annotation; the inner loop clicks Next step minus 1
        // times to reach that step.
        foreach (int step in new[] { 4, 6, 13 })
        {
            Player.Click("Tutorial Button");
            for (int s = 1; s < step; s++) { Player.Click("Next Button"); }
            Run(0.6f);
            Assert.True(Lit("Player 2 Path") || dice.activeSelf || Lit("Rosettes"));
            Assert.True(Player.Click("Tutorial Close Button"));
            Run(0.6f);
            Assert.False(Lit("Player 1 Path") || Lit("Player 2 Path") || dice.activeSelf || Lit("Rosettes"));
            Assert.True(Get<Canvas>("Gameplay Canvas").enabled);
        }

        Tutorial tutorial = Get<Tutorial>("Tutorial Canvas");
        Player.Click("Tutorial Button");
        Assert.StartsWith("Welcome", TextOf("Instructions"));
        // Nineteen calls reach step 20, the last, where Next is hidden; one more call ends the
        // tutorial, clearing the text and restoring gameplay.
        for (int s = 1; s < 20; s++) { tutorial.NextInstruction(); }
        Assert.False(Player.Find("Next Button").activeSelf);
        tutorial.NextInstruction();
        Assert.Equal("", TextOf("Instructions"));
        Assert.False(Get<Canvas>("Tutorial Canvas").enabled);
        Assert.True(Get<Canvas>("Gameplay Canvas").enabled);
    }

    [Fact]
    public void OutlineControlSetsColourWidthAndCornersRevertsAndFollowsEditMode()
    {
        GameObject piece = new GameObject("Piece", typeof(MeshRenderer));
        MeshRenderer renderer = piece.GetComponent<MeshRenderer>();
        // Two materials, so every setting is checked on each of them.
        renderer.sharedMaterials = new[] { new Material(), new Material() };
        OutlineControl outline = piece.AddComponent<OutlineControl>();
        outline._outlineColorGood = Color.green;
        outline._outlineColorBad = Color.red;
        outline._outlineWidth = 0.3f;
        outline._corners = 1.5f;
        Host.Step(Frame);

        foreach (string choice in new[] { "good", "bad", "neither" })
        {
            outline.SelectColor(choice);
            outline.UpdateMat();
            foreach (Material m in renderer.materials)
            {
                // "neither" selects the same colour as "bad".
                Assert.Equal(choice == "good" ? Color.green : Color.red, m.GetColor("g_vOutlineColor"));
                Assert.Equal(0.3f, m.GetFloat("g_flOutlineWidth"));
                Assert.Equal(1.5f, m.GetFloat("g_flCornerAdjust"));
            }
        }
        outline.RevertMat();
        Assert.All(renderer.materials, m => Assert.Equal((0f, Color.clear), (m.GetFloat("g_flOutlineWidth"), m.GetColor("g_vOutlineColor"))));

        // Outside edit mode a changed width is not applied on the next frame; once _editMode is
        // set, the next frame pushes width 0.1 and the last chosen colour, red, to all materials.
        outline._outlineWidth = 0.1f;
        Host.Step(Frame);
        Assert.Equal(0f, renderer.materials[1].GetFloat("g_flOutlineWidth"));
        outline._editMode = true;
        Host.Step(Frame);
        Assert.All(renderer.materials, m => Assert.Equal((0.1f, Color.red), (m.GetFloat("g_flOutlineWidth"), m.GetColor("g_vOutlineColor"))));
    }

    [Fact]
    public void DropdownSampleWritesBothValuesOrAsksForASelection()
    {
        DropdownSample sample = new GameObject("Sample").AddComponent<DropdownSample>();
        TextMeshProUGUI text = new GameObject("Result").AddComponent<TextMeshProUGUI>();
        TMP_Dropdown plain = new GameObject("Plain").AddComponent<TMP_Dropdown>();
        TMP_Dropdown placeholder = new GameObject("Placeholder").AddComponent<TMP_Dropdown>();
        foreach (var (field, value) in new (string, object)[] { ("text", text), ("dropdownWithoutPlaceholder", plain), ("dropdownWithPlaceholder", placeholder) })
        {
            // The three fields are private, so they are set by reflection.
            typeof(DropdownSample).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sample, value);
        }
        plain.value = 2;
        placeholder.value = 1;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 1", text.text);
        // A value of -1 means the placeholder dropdown has no selection, which produces the error
        // text.
        placeholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }

    [Fact]
    public void PrefsRefuseOutOfRangeValuesAndReadInvalidStoredOnesAsDefaults()
    {
        // The first four calls store valid values; the later out-of-range calls are refused, so
        // those values remain, and Player 2, never set, reads as the -9 fallback.
        PrefsController.SetMasterVolume(0.7f);
        PrefsController.SetVisualHints(0);
        PrefsController.SetSoundEffects(0);
        PrefsController.SetPlayer1Type(1);
        PrefsController.SetMasterVolume(1.1f);
        PrefsController.SetMasterVolume(-0.1f);
        PrefsController.SetVisualHints(2);
        PrefsController.SetSoundEffects(-1);
        PrefsController.SetPlayer1Type(2);
        PrefsController.SetPlayer2Type(-1);
        Assert.Equal((0.7f, 0, 0, 1, -9), (PrefsController.GetMasterVolume(), PrefsController.GetVisualHints(),
            PrefsController.GetSoundEffects(), PlayerPrefs.GetInt("Player 1", -9), PlayerPrefs.GetInt("Player 2", -9)));

        // Invalid raw values written straight to PlayerPrefs read back as defaults: volume 0.2,
        // hints 1, effects 1.
        PlayerPrefs.SetFloat("Master Volume", 3f);
        PlayerPrefs.SetInt("Visual Hints:", 5);
        PlayerPrefs.SetInt("Sound FX", 7);
        Assert.Equal((0.2f, 1, 1, true), (PrefsController.GetMasterVolume(), PrefsController.GetVisualHints(),
            PrefsController.GetSoundEffects(), PrefsController.PlaySoundEffects()));

        PrefsController.SetView(2);
        PrefsController.ResetPreferences();
        // Reset stores Player 1 as 0 and Player 2 as 1 but leaves the saved view at 2.
        Assert.Equal((0, 1, 2), (PlayerPrefs.GetInt("Player 1", -9), PlayerPrefs.GetInt("Player 2", -9), PrefsController.GetView()));
    }
}
