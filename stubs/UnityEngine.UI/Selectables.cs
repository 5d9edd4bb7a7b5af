// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, InputField): values kept within their ranges, events call their listeners; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }

        Image targetImage;

        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        /// <summary>
        /// All three colors start white in this stub; Unity's default block starts the highlighted
        /// and pressed colors at darker greys.
        /// </summary>
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white };

        // The graphic the control tints: the one given, else the Image on the same object.
        public Image image
        {
            get => targetImage != null ? targetImage : GetComponent<Image>();
            set => targetImage = value;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                if (toggleGroup != null) toggleGroup.toggles.Remove(this);
                toggleGroup = value;
                if (toggleGroup != null)
                {
                    toggleGroup.toggles.Add(this);
                    if (on) toggleGroup.TurnOthersOff(this);
                }
            }
        }

        public bool isOn
        {
            get => on;
            set
            {
                // In a group that allows no switch-off, the last toggle on stays on.
                if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && on && !toggleGroup.AnyOtherOn(this)) return;
                if (on == value) return;
                on = value;
                if (on && toggleGroup != null) toggleGroup.TurnOthersOff(this);
                onValueChanged.Invoke(on);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff;

        internal bool AnyOtherOn(Toggle toggle) => toggles.Exists(t => t != toggle && t.isOn);

        internal void TurnOthersOff(Toggle toggle)
        {
            foreach (var t in toggles.ToArray())
                if (t != toggle && t.isOn) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        float min, max = 1f, current;

        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public float value { get => current; set => current = Mathf.Clamp(value, min, max); }

        public float normalizedValue
        {
            get => Mathf.Approximately(min, max) ? 0f : Mathf.InverseLerp(min, max, current);
            set => this.value = Mathf.Lerp(min, max, value);
        }
    }

    public class Scrollbar : Selectable
    {
        float current, handleSize = 0.2f;
        internal ScrollRect owner;

        public float size { get => handleSize; set => handleSize = Mathf.Clamp01(value); }

        public float value
        {
            get => current;
            set
            {
                current = Mathf.Clamp01(value);
                if (owner != null) owner.FollowScrollbar(this, current);
            }
        }

        internal void Show(float v) => current = Mathf.Clamp01(v);
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber }
        public enum InputType { Standard }
        public class SubmitEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string value = "";
        int limit;

        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnValidateInput onValidateInput { get; set; }

        // 0 means no limit; a text longer than the limit is cut to it.
        public int characterLimit
        {
            get => limit;
            set { limit = Mathf.Max(0, value); text = this.value; }
        }

        public string text
        {
            get => value;
            set
            {
                // Apart from the limit, the text is stored as given: onValidateInput and
                // contentType are not applied here, unlike Unity, where setting text runs each
                // character through the validator.
                var v = value ?? "";
                this.value = limit > 0 && v.Length > limit ? v.Substring(0, limit) : v;
            }
        }
    }
}
