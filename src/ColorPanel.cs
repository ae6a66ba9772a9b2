using UnityEngine;

public class ColorPanel : MonoBehaviour {
    public BackgroundChange backgroundChange;

    Color currentColor;
    Camera mainCamera;

    void Start () {
        currentColor = backgroundChange.bgColor;
        var sliders = GetComponentsInChildren<ColorComponent>();
        int id = 0;
        foreach (var slider in sliders) {
            slider.onValueChanged.AddListener(ComponentChanged);
            // Editors are matched to channels by child order, so the first gets red; 0.5 shows as
            // 128 (0.5 * 255 = 127.5, rounded to 128).
            slider.slider.value = Mathf.Round(currentColor[id] * 255);
            slider.field.text = ((int)slider.slider.value).ToString();
            id++;
        }
        mainCamera = Camera.main;
    }
    
    public void ComponentChanged(ColorComponent.CComponent component, int value) {
        // The enum value doubles as the Color index, from Red 0 to Alpha 3; 255 becomes 1.0.
        currentColor[(int)component] = value / 255f;
        backgroundChange.bgColor = currentColor;
    }
}
