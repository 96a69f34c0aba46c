// Stand-in for the Unity player loop: the one world of objects, messages, coroutines, trigger
// overlaps, scene loading and input delivery. Public members here are the host's side: what Unity's
// player and event system do, called by the start (example/) and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Simulates the Unity player loop as one static world. Scenes are built by registered actions
    /// and then awoken in build order. Each Step sends Start to new behaviours, checks trigger
    /// overlaps, sends Update, advances coroutines, and at the end of the frame runs the deferred
    /// destructions and any requested scene load. The host's input methods hand key presses, clicks
    /// and pointer hovers straight to the objects.
    /// </summary>
    public static class Host
    {
        internal const int DontDestroyScene = -1;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        private static int building, frame, sceneToLoad = -1;
        private static GameObject hovered;

        internal static int activeScene = -1;
        internal static float time, realtime;

        /// <summary>Registers the code that builds a scene, under its build index.</summary>
        public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        /// <summary>Unloads the scene objects, builds the scene whole, then awakes each active object in build order.</summary>
        public static void LoadScene(int buildIndex)
        {
            List<GameObject> old = objects.Where(g => g.transform.root.gameObject.sceneIndex != DontDestroyScene).ToList();
            Unload(old);
            activeScene = buildIndex;
            int first = objects.Count;
            building++;
            try { scenes[buildIndex](); }
            finally { building--; }
            AwakeTree(objects.Skip(first).ToList());
        }

        /// <summary>Runs one frame: Starts, trigger overlaps, Updates, coroutines, then the end of the frame.</summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime * Time.timeScale;
            time += Time.deltaTime;
            realtime += deltaTime;
            List<MonoBehaviour> live = Behaviours().ToList();
            foreach (MonoBehaviour m in live.Where(m => !m.started && Runs(m)))
            {
                m.started = true;
                Send(m, "Start");
            }
            // Unlike Unity, no Rigidbody is needed, and no OnTriggerStay or OnTriggerExit is ever
            // sent. Only OnTriggerEnter goes out, once, when a pair first comes within reach.
            Triggers();
            foreach (MonoBehaviour m in live.Where(m => m.started)) { if (Runs(m)) { Send(m, "Update"); } }
            foreach (Coroutine c in coroutines.ToList()) { if (!Finished(c) && Ready(c)) { Advance(c); } }
            coroutines.RemoveAll(Finished);
            EndOfFrame();
        }

        /// <summary>Ends the program: every object gets OnDisable, then OnDestroy.</summary>
        public static void Quit()
        {
            // Unity sends OnApplicationQuit to behaviours before the final OnDisable and
            // OnDestroy. This stub sends no OnApplicationQuit.
            Unload(objects.ToList());
            enabledActions.Clear();
            hovered = null;
            sceneToLoad = -1;
        }

        public static string PrefsFolder { get => PlayerPrefs.folder; set => PlayerPrefs.Open(value); }

        /// <summary>A key press through the Input System: `performed` on each enabled action bound to the key.</summary>
        public static void PressKey(string key)
        {
            foreach (InputAction action in enabledActions.Where(a => a.bindings.Contains("<Keyboard>/" + key)).ToList())
            {
                Guard(() => action.Perform(), action.name);
            }
        }

        /// <summary>
        /// A click: a Button's onClick when it can be used; an object with a Collider gets OnMouseUp.
        /// Returns false when nothing took the click.
        /// </summary>
        public static bool Click(GameObject target)
        {
            Button button = target.GetComponent<Button>();
            if (button && CanUse(button))
            {
                Guard(() => button.onClick.Invoke(), target.name);
                return true;
            }
            if (target.activeInHierarchy && target.GetComponent<Collider>())
            {
                // Unity sends OnMouseUp only after a press that began over the collider. Here the
                // message goes out with no press at all.
                foreach (MonoBehaviour m in target.components.OfType<MonoBehaviour>().ToList()) { Send(m, "OnMouseUp"); }
                return true;
            }
            return false;
        }

        /// <summary>The pointer rests on target: pointer exit on the one before, enter on this one.</summary>
        public static void Hover(GameObject target)
        {
            if (hovered) { foreach (var h in hovered.components.OfType<IPointerExitHandler>().ToList()) { Guard(() => h.OnPointerExit(new PointerEventData()), hovered.name); } }
            hovered = target;
            Input.mousePosition = target.transform.position;
            foreach (var h in target.components.OfType<IPointerEnterHandler>().ToList()) { Guard(() => h.OnPointerEnter(new PointerEventData()), target.name); }
        }

        /// <summary>A control takes input when active, enabled, interactable, under no disabled Canvas or non-interactable CanvasGroup.</summary>
        public static bool CanUse(Selectable control)
        {
            if (!control.enabled || !control.interactable || !control.gameObject.activeInHierarchy) { return false; }
            for (Transform t = control.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if ((canvas && !canvas.enabled) || (group && !group.interactable)) { return false; }
            }
            return true;
        }

        /// <summary>Every live object, in creation order.</summary>
        public static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed).ToList();

        internal static IEnumerable<T> FindAll<T>() =>
            LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.Where(c => !c.destroyed).OfType<T>());

        internal static void Register(GameObject g)
        {
            g.sceneIndex = activeScene;
            objects.Add(g);
        }

        internal static Component Attach(GameObject g, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = g;
            g.components.Add(c);
            return c;
        }

        /// <summary>Outside scene building, a component added to an active object is awoken at once.</summary>
        internal static void AwakeIfLive(Component c)
        {
            if (building == 0 && c is MonoBehaviour m && c.gameObject.activeInHierarchy) { AwakeOne(m); }
        }

        private static void AwakeOne(MonoBehaviour m)
        {
            if (m.awoken || m.destroyed) { return; }
            m.awoken = true;
            Send(m, "Awake");
            if (m.enabled && m.gameObject.activeInHierarchy && !m.destroyed) { Send(m, "OnEnable"); }
        }

        private static void AwakeTree(IEnumerable<GameObject> built)
        {
            foreach (GameObject g in built)
            {
                foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (g.activeInHierarchy) { AwakeOne(m); }
                }
            }
        }

        internal static void SetActive(GameObject g, bool value)
        {
            if (g.selfActive == value) { return; }
            bool was = g.activeInHierarchy;
            List<MonoBehaviour> affected = g.transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToList();
            List<bool> before = affected.Select(m => m.gameObject.activeInHierarchy).ToList();
            g.selfActive = value;
            if (was == g.activeInHierarchy) { return; }
            for (int i = 0; i < affected.Count; i++)
            {
                MonoBehaviour m = affected[i];
                if (!before[i] && m.gameObject.activeInHierarchy)
                {
                    if (!m.awoken) { AwakeOne(m); }
                    else if (m.enabled) { Send(m, "OnEnable"); }
                }
                else if (before[i] && !m.gameObject.activeInHierarchy)
                {
                    StopCoroutines(m);
                    if (m.enabled && m.awoken) { Send(m, "OnDisable"); }
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj && !toDestroy.Contains(obj)) { toDestroy.Add(obj); }
        }

        private static void EndOfFrame()
        {
            List<Object> doomed = toDestroy.ToList();
            toDestroy.Clear();
            foreach (Object obj in doomed.Where(o => o))
            {
                if (obj is GameObject g) { Unload(new List<GameObject> { g }); }
                else if (obj is Component c)
                {
                    if (c is MonoBehaviour m) { Retire(new List<MonoBehaviour> { m }); }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else { obj.destroyed = true; }
            }
            if (sceneToLoad >= 0)
            {
                int index = sceneToLoad;
                sceneToLoad = -1;
                LoadScene(index);
            }
        }

        internal static void RequestScene(int buildIndex) => sceneToLoad = buildIndex;

        /// <summary>Destroys the given objects with their children: OnDisable for all, then OnDestroy.</summary>
        private static void Unload(List<GameObject> roots)
        {
            List<GameObject> all = roots.SelectMany(r => r.transform.SelfAndDescendants()).Select(t => t.gameObject).Distinct().ToList();
            Retire(all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList());
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components) { c.destroyed = true; }
                g.destroyed = true;
                objects.Remove(g);
                if (roots.Contains(g)) { g.transform.parent = null; }
            }
        }

        private static void Retire(List<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour m in behaviours)
            {
                StopCoroutines(m);
                if (m.awoken && m.enabled && m.gameObject.activeInHierarchy) { Send(m, "OnDisable"); }
            }
            foreach (MonoBehaviour m in behaviours) { if (m.awoken) { Send(m, "OnDestroy"); } }
        }

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            building++;
            GameObject copy;
            try { copy = CloneTree(source, parent, map); }
            finally { building--; }
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            AwakeTree(copy.transform.SelfAndDescendants().Select(t => t.gameObject).ToList());
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            List<Transform> children = source.transform.children.ToList();
            GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.tag = source.tag;
            copy.selfActive = source.selfActive;
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = Attach(copy, c.GetType());
            }
            foreach (Transform child in children) { CloneTree(child.gameObject, copy.transform, map); }
            return copy;
        }

        private static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        /// <summary>Copies the serialized fields, pointing references inside the cloned tree at the clones.</summary>
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); !engineBases.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Any field declared in a type from this stub's own assembly is copied,
                    // private and unmarked ones included. Unity copies only public or
                    // SerializeField fields.
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Host).Assembly;
                    if (serialized && !f.IsNotSerialized) { f.SetValue(to, Remap(f.GetValue(from), map)); }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    Array arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) { arr.SetValue(Remap(arr.GetValue(i), map), i); }
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) { copy.Add(Remap(item, map)); }
                    return copy;
                // Any other reference, such as a plain class instance or a dictionary, is shared
                // between original and clone. Unity gives the clone its own copy of a field
                // holding a Serializable class.
                default:
                    return value;
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.SelectMany(g => g.components).OfType<MonoBehaviour>();

        private static bool Runs(MonoBehaviour m) => !m.destroyed && m.awoken && m.enabled && m.gameObject.activeInHierarchy;

        /// <summary>Calls a message by name, private ones too, as Unity does; an exception is logged, not thrown.</summary>
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[(type, message)] = method;
            }
            if (method != null) { Guard(() => method.Invoke(target, args), type.Name + "." + message); }
        }

        private static void Guard(Action action, string where)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Debug.LogError(inner.GetType().Name + " in " + where + ": " + inner.Message + "\n" + inner.StackTrace);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => ReferenceEquals(c.owner, owner))) { c.stopped = true; }
        }

        private static bool Finished(Coroutine c) => c.done || c.stopped || c.owner.destroyed;

        private static bool Ready(Coroutine c)
        {
            if (c.yieldFrame == frame) { return false; }
            switch (c.waitingFor)
            {
                case WaitForSeconds _: return time >= c.resumeAt;
                case WaitForSecondsRealtime _: return realtime >= c.resumeAt;
                case WaitUntil w: return Check(w.done);
                case WaitWhile w: return Check(w.done);
                case Coroutine inner: return Finished(inner);
                default: return true;
            }
        }

        private static bool Check(Func<bool> condition)
        {
            bool result = false;
            Guard(() => result = condition(), "a wait condition");
            return result;
        }

        /// <summary>Runs the coroutine to its next yield; a nested enumerator runs to its end first.</summary>
        private static void Advance(Coroutine c)
        {
            while (!Finished(c))
            {
                IEnumerator top = c.stack.Peek();
                bool more = false;
                Guard(() => more = top.MoveNext(), c.owner.GetType().Name + " coroutine");
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                c.waitingFor = current;
                c.yieldFrame = frame;
                switch (current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        c.resumeAt = time + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        c.resumeAt = realtime + w.seconds;
                        return;
                    case WaitUntil w when Check(w.done):
                        continue;
                    case WaitWhile w when Check(w.done):
                        continue;
                    default:
                        return;
                }
            }
        }

        /// <summary>A collider is a sphere of radius 0.5; objects whose colliders begin to overlap get OnTriggerEnter.</summary>
        private static void Triggers()
        {
            List<Collider> colliders = FindAll<Collider>().ToList();
            overlaps.RemoveWhere(p => !colliders.Contains(p.Item1) || !colliders.Contains(p.Item2));
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // A collider is always treated as a sphere around its object's position,
                    // whatever shape Unity would give it.
                    bool touching = Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius;
                    if (!touching) { overlaps.Remove((a, b)); }
                    else if (overlaps.Add((a, b)))
                    {
                        foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList()) { if (!m.destroyed) { Send(m, "OnTriggerEnter", b); } }
                        foreach (MonoBehaviour m in b.gameObject.components.OfType<MonoBehaviour>().ToList()) { if (!m.destroyed) { Send(m, "OnTriggerEnter", a); } }
                    }
                }
            }
        }
    }
}
