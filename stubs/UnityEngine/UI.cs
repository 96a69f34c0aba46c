// Stand-in for Unity's UI, events, pointer events and Input System, and for the TextMeshPro and
// Easy Performant Outline packages. As in Unity, setting a control's value or text to a different
// value calls its onValueChanged listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke() { foreach (UnityAction call in listeners.ToList()) { call(); } }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) { call(arg0); } }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UIElements
{
    // Only so that `using UnityEngine.UIElements;` compiles; nothing in it is used.
    internal static class Unused { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>Holds a value and tells its listeners when it changes.</summary>
    public class ValueControl<T> : Selectable
    {
        private T current;
        public UnityEvent<T> onValueChanged = new UnityEvent<T>();

        public T value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) { return; }
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// No minValue, maxValue or clamping here; Unity's Slider clamps the value to its range (0 to 1
    /// by default) before telling listeners.
    /// </summary>
    public class Slider : ValueControl<float> { }

    public class Dropdown : ValueControl<int> { }
}

namespace TMPro
{
    using UnityEngine.UI;

    /// <summary>Text sized by a fixed glyph of 10 by 20 units.</summary>
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";

        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }

        private string[] Lines => (text ?? "").Split('\n');

        public float preferredWidth => Lines.Max(l => l.Length) * 10f;

        public float preferredHeight => Lines.Length * 20f;
    }

    public class TMP_Dropdown : ValueControl<int> { }

    public class TMP_InputField : Selectable
    {
        private string current = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get => current;
            set
            {
                if (current == value) { return; }
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace EPOOutline
{
    public class Outlinable : MonoBehaviour
    {
        public class OutlineProperties
        {
            public bool Enabled = true;
            public Color Color = Color.white;
        }

        public OutlineProperties OutlineParameters { get; } = new OutlineProperties();
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>An action bound to key paths such as "&lt;Keyboard&gt;/space"; a press of a bound key performs it while enabled.</summary>
    public class InputAction
    {
        internal readonly List<string> bindings = new List<string>();

        public string name { get; }

        public event Action<CallbackContext> performed;

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null) { bindings.Add(binding); }
        }

        public void AddBinding(string path) => bindings.Add(path);

        public void Enable() { if (!Host.enabledActions.Contains(this)) { Host.enabledActions.Add(this); } }

        public void Disable() => Host.enabledActions.Remove(this);

        internal void Perform() => performed?.Invoke(new CallbackContext(this));

        public struct CallbackContext
        {
            public CallbackContext(InputAction action) { this.action = action; }

            public InputAction action { get; }
        }
    }
}
