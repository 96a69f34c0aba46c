// Stand-in for Unity's services: time, logging, settings, scenes, attributes, and the silent audio,
// rendering and physics components (nothing is drawn or heard; their state is kept for `look`).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class Application
    {
        /// <summary>
        /// Always 1.0 here; Unity returns the version set in the Player Settings.
        /// </summary>
        public static string version => "1.0";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    /// <summary>Settings kept in a small text file (one line a setting: its key, a tab, its value) in PrefsFolder.</summary>
    public static class PlayerPrefs
    {
        internal static string folder;
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(folder, "playerprefs.txt");

        internal static void Open(string path)
        {
            folder = path;
            values = null;
        }

        private static Dictionary<string, string> Values()
        {
            if (values == null)
            {
                folder ??= Environment.GetEnvironmentVariable("PREFS_DIR") ??
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "board-game");
                values = File.Exists(FilePath)
                    ? File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
                    : new Dictionary<string, string>();
            }
            return values;
        }

        private static void Save()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value));
        }

        private static void Set(string key, string value)
        {
            Values()[key] = value;
            // Writes the file on every change; Unity keeps changes in memory until
            // PlayerPrefs.Save or quitting.
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static int GetInt(string key, int defaultValue) =>
            Values().TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue) =>
            Values().TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static void DeleteAll()
        {
            Values().Clear();
            Save();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public static class AudioSettings
    {
        /// <summary>Unscaled seconds since the start.</summary>
        public static double dspTime => Host.realtime;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        private float level = 1f;
        private double startsAt = double.NegativeInfinity;

        public float volume { get => level; set => level = Mathf.Clamp01(value); }

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time) => startsAt = time;

        /// <summary>True from the call until the scheduled start plus the clip's length.</summary>
        public bool isPlaying => clip != null && AudioSettings.dspTime < startsAt + clip.length;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Host.FindAll<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material() { }

        public Material(Material source) => CopyPropertiesFromMaterial(source);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var pair in source.properties) { properties[pair.Key] = pair.Value; }
        }

        public void SetColor(string property, Color value) => properties[property] = value;

        public void SetFloat(string property, float value) => properties[property] = value;

        public Color GetColor(string property) => properties.TryGetValue(property, out object v) ? (Color)v : Color.white;

        public float GetFloat(string property) => properties.TryGetValue(property, out object v) ? (float)v : 0f;
    }

    /// <summary>material and materials hand out this renderer's own copies of its shared materials.</summary>
    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] private Material[] own;

        public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }

        public Material[] materials => own ??= sharedMaterials.Select(m => m == null ? new Material() : new Material(m) { name = m.name }).ToArray();

        public Material material
        {
            get
            {
                if (materials.Length == 0) { own = new[] { new Material() }; }
                return own[0];
            }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A sphere around its object's position.</summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public class Sprite : Object { }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Host.RequestScene(sceneBuildIndex);

        public static Scene GetActiveScene() => new Scene { buildIndex = Host.activeScene };
    }
}
