/*
 * Binds one UI slider to one blend shape of a skinned mesh: the label shows the shape's name, the
 * slider follows the mesh weight every frame, and slider changes write the weight back.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlendshapeController : MonoBehaviour
{
    public Text shapeName;
    public SkinnedMeshRenderer meshRenderer;
    public int shapeIndex;

    Slider slider;

    void Start () {
        shapeName.text = meshRenderer.sharedMesh.GetBlendShapeName(shapeIndex);
        slider = GetComponentInChildren<Slider>();
    }

    void Update() {
        // Because this overwrites the slider each frame, GetValue reports the mesh weight as of
        // the last Update.
        slider.value = meshRenderer.GetBlendShapeWeight(shapeIndex);
    }

    public void SetSliderToValue(float value) {
        slider.value = value;
        ChangeValue(value);
    }

    public void ChangeValue(float value) {
        meshRenderer.SetBlendShapeWeight(shapeIndex, value);
    }

    public float GetValue() {
        return slider.value;
    }
}
