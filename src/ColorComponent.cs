/*
 * Edits one color channel through a slider paired with a text field. It keeps the two in sync and
 * raises onValueChanged with the channel and its integer value, whichever side changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorComponent : MonoBehaviour {
    public enum CComponent {
        Red,
        Green,
        Blue,
        Alpha
    };

    [System.Serializable]
    public class ValueChanged : UnityEngine.Events.UnityEvent<CComponent, int> { }

    public CComponent component;
    public InputField field;
    public Slider slider;
    public ValueChanged onValueChanged;

    void Awake() {
        // Created in Awake, so it exists before ColorPanel.Start adds its listener; any listeners
        // set in the Inspector are replaced.
        onValueChanged = new ValueChanged();
    }

    public void ChangeSlider(float value) {
        // Slider values are floored, so 127.9 becomes 127.
        int rounded = Mathf.FloorToInt(value);
        field.text = rounded.ToString();
        onValueChanged.Invoke(component, rounded);
    }

    /// <summary>
    /// An empty, non-numeric or negative field is read as 0 and values over 255 clamp to 255, e.g.
    /// 300 shows 255.
    /// </summary>
    public void ChangeField(string value) {
        int intValue;
        if (value == string.Empty || !int.TryParse(value, out intValue) || intValue < 0) {
            field.text = "0";
            intValue = 0;
        }
        if (intValue > 255) {
            intValue = 255;
            field.text = "255";
        }
        slider.value = intValue;
        onValueChanged.Invoke(component, intValue);
    }
}
