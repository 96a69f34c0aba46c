using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EPOOutline;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What Unity's player does for a user: finds objects by name or path, delivers clicks, keys,
/// typing, picks and the pointer, and shows the screen as text.
/// </summary>
public static class Player
{
    /// <summary>An object by name, or by a path of names such as "Player 2 Stones/Stone 1"; active ones first.</summary>
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        bool Matches(GameObject g)
        {
            Transform t = g.transform;
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != names[i]) { return false; }
            }
            return true;
        }
        List<GameObject> found = Host.LiveObjects().Where(Matches).ToList();
        return found.FirstOrDefault(g => g.activeInHierarchy) ?? found.FirstOrDefault()
            ?? throw new ArgumentException("no object named " + path);
    }

    public static bool Click(string name) => Host.Click(Find(name));

    public static void Key(string key) => Host.PressKey(key);

    public static void Hover(string name) => Host.Hover(Find(name));

    /// <summary>Typing into an input field: its text becomes the given text.</summary>
    public static bool Type(string name, string text)
    {
        TMP_InputField field = Find(name).GetComponent<TMP_InputField>();
        if (!field || !Host.CanUse(field)) { return false; }
        field.text = text;
        return true;
    }

    /// <summary>Choosing a dropdown entry or moving a slider.</summary>
    public static bool Pick(string name, string value)
    {
        GameObject g = Find(name);
        Selectable control = g.GetComponent<Selectable>();
        if (!control || !Host.CanUse(control)) { return false; }
        switch (control)
        {
            case Slider s: s.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
            case ValueControl<int> d: d.value = int.Parse(value); break;
            default: return false;
        }
        return true;
    }

    /// <summary>Whether the object would be seen: active, under enabled canvases whose groups are not faded out.</summary>
    public static bool Visible(Component c)
    {
        if (!c.gameObject.activeInHierarchy || (c is Graphic g && !g.enabled)) { return false; }
        for (Transform t = c.transform; t != null; t = t.parent)
        {
            Canvas canvas = t.GetComponent<Canvas>();
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if ((canvas && !canvas.enabled) || (group && group.alpha <= 0f)) { return false; }
        }
        return true;
    }

    /// <summary>The screen as text.</summary>
    public static string Look()
    {
        var screen = new StringBuilder();
        foreach (GameObject g in Host.LiveObjects().Where(g => g.activeInHierarchy))
        {
            foreach (Component c in g.GetComponents<Component>())
            {
                string line = Describe(c);
                if (line != null && Visible(c)) { screen.AppendLine(line); }
            }
        }
        Camera camera = Camera.main;
        if (camera) { screen.AppendLine("camera at " + camera.transform.position); }
        return screen.ToString();
    }

    static string Describe(Component c)
    {
        switch (c)
        {
            case Text t when t.color.a > 0f && !string.IsNullOrEmpty(t.text):
                return "text " + c.name + ": " + t.text + Faded(t.color);
            case TextMeshProUGUI t when t.color.a > 0f && !string.IsNullOrEmpty(t.text):
                return "text " + c.name + ": " + t.text + Faded(t.color);
            case Button b:
                return "button " + c.name + (Host.CanUse(b) ? " (clickable)" : " (not clickable)");
            case Image i when i.color.a > 0f && !c.GetComponent<Button>():
                return "image " + c.name + ": " + (i.sprite ? i.sprite.name : i.color.ToString());
            case Slider s:
                return "slider " + c.name + ": " + s.value;
            case ValueControl<int> d:
                return "dropdown " + c.name + ": " + d.value;
            case TMP_InputField f:
                return "field " + c.name + ": " + f.text + (Host.CanUse(f) ? "" : " (locked)");
            case PlayerStone s:
                return "stone " + c.transform.parent.name + "/" + c.name + ": on " + StoneTile(s) + Outline(s);
            case MeshRenderer r when OnBoard(r) && r.material.color.a > 0.01f:
                return "lit " + c.name;
            case AudioSource a when a.isPlaying:
                return "sound " + c.name + ": " + a.clip.name + " at volume " + a.volume.ToString("F2");
            default:
                return null;
        }
    }

    static string Faded(Color color) => color.a < 0.99f ? " (faded to " + color.a.ToString("F2") + ")" : "";

    static string StoneTile(PlayerStone stone)
    {
        Tile tile = stone.GetCurrentTile() ?? UnityEngine.Object.FindObjectsByType<Tile>(FindObjectsSortMode.None)
            .FirstOrDefault(t => !t.IsTemporary() && t.GetOccupier() == stone);
        return tile ? tile.name : "the way";
    }

    static string Outline(PlayerStone stone)
    {
        Outlinable outline = stone.transform.GetChild(0).GetComponent<Outlinable>();
        if (!outline || !outline.OutlineParameters.Enabled) { return ""; }
        return outline.OutlineParameters.Color == Color.green ? ", outlined green" : ", outlined red";
    }

    static bool OnBoard(MeshRenderer r) => r.transform.parent != null && r.transform.parent.GetComponent<Board>();
}
