// Stand-in for Unity's object model: Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, ScriptableObject. Only the members the scripts, the scenes and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        private static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) { return IsNull(a) && IsNull(b); }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Gives just the name; Unity's Object.ToString adds the type in parentheses after it.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj) => Host.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            go.transform.root.gameObject.sceneIndex = Host.DontDestroyScene;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Instantiate(original, parent);

        public static T FindFirstObjectByType<T>() where T : Object => Host.FindAll<T>().FirstOrDefault();

        /// <summary>
        /// The sort mode is ignored here, so InstanceID gives no sorted order, unlike Unity.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Host.FindAll<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal int sceneIndex;
        public string tag = "Untagged";

        public Transform transform { get; }

        public GameObject gameObject => this;

        /// <summary>A Transform comes first; RectTransform among the types makes it a UI object.</summary>
        public GameObject(string name = "New Game Object", params Type[] types)
        {
            this.name = name;
            Type transformType = types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            transform = (Transform)Host.Attach(this, transformType);
            Host.Register(this);
            foreach (Type t in types.Where(t => t != transformType)) { AddComponent(t); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = Host.Attach(this, type);
            Host.AwakeIfLive(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            transform.SelfAndDescendants().Where(t => t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components.Where(c => !c.destroyed).OfType<T>()).ToArray();

        public bool activeSelf => selfActive;

        public bool activeInHierarchy => selfActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => Host.SetActive(this, value);

        /// <summary>
        /// Compares the whole name only; Unity's GameObject.Find also takes a path with slashes
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Host.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Host.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    /// <summary>World position is the parent's world position plus localPosition; parents' rotation and scale are not applied.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Transform parent
        {
            get => parentTransform;
            // Keeps localPosition, so the world position moves with the new parent; assigning
            // parent in Unity keeps the world position instead.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Searches direct children by name only, while Unity's Transform.Find also follows paths
        /// with slashes.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal IEnumerable<Transform> SelfAndDescendants() => new[] { this }.Concat(children.ToList().SelectMany(c => c.SelfAndDescendants()));
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f), sizeDelta;
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) { return; }
                enabledFlag = value;
                if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy) { Host.Send(m, value ? "OnEnable" : "OnDisable"); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.stopped = true; } }

        public void StopAllCoroutines() => Host.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object; Unity's CreateInstance also sends Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    /// <summary>A running coroutine: a stack of enumerators, the innermost on top, and what it waits for.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool stopped, done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> done;
        public WaitUntil(Func<bool> predicate) { done = predicate; }
    }

    public sealed class WaitWhile : YieldInstruction
    {
        internal readonly Func<bool> done;
        public WaitWhile(Func<bool> predicate) { done = () => !predicate(); }
    }
}
