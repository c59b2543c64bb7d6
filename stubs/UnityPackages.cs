// Stand-in for the Unity packages the scripts import: UnityEngine.UI, UnityEngine.EventSystems, the Input System
// (UnityEngine.InputSystem) and TextMeshPro (TMPro). Nothing is drawn or read from a device: the host delivers the
// pointer, the clicks and the key presses. Only the members that the scripts and the start call.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new();
        public bool interactable { get; set; } = true;
    }

    public class Toggle : Behaviour
    {
        private bool on;

        public UnityEvent<bool> onValueChanged { get; } = new();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    /// <summary>A slider from 0 to 1.</summary>
    public class Slider : Behaviour
    {
        private float current;

        public UnityEvent<float> onValueChanged { get; } = new();

        public float value
        {
            get => current;
            set
            {
                value = Mathf.Clamp01(value);
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetValueWithoutNotify(float value) => current = Mathf.Clamp01(value);
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing is laid out here.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerClick }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>The UI object under the pointer, which the host sets; null over the scene itself.</summary>
        public GameObject pointerOver { get; set; }

        public bool IsPointerOverGameObject() => pointerOver != null;

        private void OnEnable() => current = this;
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new();
        }

        public List<Entry> triggers { get; } = new();

        /// <summary>Delivers a pointer event, as the event system does.</summary>
        public void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToList())
                if (entry.eventID == id) entry.callback.Invoke(eventData);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        private static readonly List<ButtonControl> pressed = new();

        public bool wasPressedThisFrame { get; private set; }

        /// <summary>The host presses the control for the coming frame.</summary>
        public void Press()
        {
            wasPressedThisFrame = true;
            pressed.Add(this);
        }

        internal static void ClearPresses()
        {
            foreach (var control in pressed) control.wasPressedThisFrame = false;
            pressed.Clear();
        }
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new();
        public ButtonControl escapeKey { get; } = new();
        public ButtonControl tabKey { get; } = new();
        public ButtonControl pKey { get; } = new();
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new();
        public ButtonControl leftButton { get; } = new();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }
}
