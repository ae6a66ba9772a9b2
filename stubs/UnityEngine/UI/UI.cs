// Stand-in for Unity's UI package (UnityEngine.UI): the controls keep their values and fire their
// events as Unity's do when a value changes; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        protected string State => interactable ? "" : ", not interactable";
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public override string ToString() => interactable ? "Button(interactable)" : "Button(not interactable)";
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        public FontStyle fontStyle;

        public override string ToString() => "Text(\"" + text + "\"" + (fontStyle == FontStyle.Normal ? "" : ", " + fontStyle)
            + (color == Color.white ? "" : ", " + color) + ")";
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;

        public override string ToString() => "Image(" + color + ")";
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// Plain fields here, so changing minValue or maxValue leaves the current value as it was,
        /// unlike Unity, whose setters clamp it again and may fire onValueChanged.
        /// </summary>
        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float current;

        /// <summary>Clamped to minValue..maxValue; a change fires onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                // Only clamps, unlike Unity's Slider, which also rounds the value when
                // wholeNumbers is set and has a field for it.
                value = Mathf.Clamp(value, minValue, maxValue);
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(current);
            }
        }

        public override string ToString() => "Slider(value " + current.ToString(CultureInfo.InvariantCulture) + State + ")";
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool on;
        [SerializeField] ToggleGroup toggleGroup;

        /// <summary>A change fires onValueChanged; turning on turns the rest of the group off.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (value == on) return;
                if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && toggleGroup.ActiveToggles().All(t => t == this)) return;
                on = value;
                if (on && toggleGroup != null) toggleGroup.NotifyToggleOn(this);
                onValueChanged.Invoke(on);
            }
        }

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                if (isActiveAndEnabled) Register();
            }
        }

        void Register()
        {
            if (toggleGroup == null || toggleGroup.toggles.Contains(this)) return;
            toggleGroup.toggles.Add(this);
            if (on) toggleGroup.NotifyToggleOn(this);
        }

        void OnEnable() => Register();
        void OnDisable() => toggleGroup?.toggles.Remove(this);

        public override string ToString() => "Toggle(" + (on ? "on" : "off") + State + ")";
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        [NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();

        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);

        public void SetAllTogglesOff()
        {
            bool keep = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in toggles.ToArray()) t.isOn = false;
            allowSwitchOff = keep;
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in toggles.ToArray()) if (t != toggle) t.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField] string current = "";

        /// <summary>A change fires onValueChanged.</summary>
        public string text
        {
            get => current;
            set
            {
                // Null becomes empty as in Unity, but this stub does not apply the characterLimit
                // cut or the content-type validation that Unity's setter does.
                value ??= "";
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(current);
            }
        }

        public override string ToString() => "InputField(\"" + current + "\"" + State + ")";
    }
}
