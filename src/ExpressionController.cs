/*
 * Binds one slider to one VRM blend shape clip on the loaded avatar. The label shows the key, the
 * slider follows the proxy's value each frame, and slider changes write back through the proxy.
 */
using UnityEngine;
using UnityEngine.UI;
using VRM;

public class ExpressionController : MonoBehaviour
{
    public BlendShapeKey bsKey;

    VRMBlendShapeProxy blendShapeProxy;
    Slider slider;

    void Start() {
        blendShapeProxy = LoadAvatar.avatarIk.GetComponent<VRMBlendShapeProxy>();
        slider = GetComponentInChildren<Slider>();
        Text expressionName = GetComponentInChildren<Text>();
        expressionName.text = bsKey.ToString();
    }

    void Update() {
        slider.value = blendShapeProxy.GetValue(bsKey);
    }

    public void SetSliderToValue(float value) {
        slider.value = value;
        ChangeValue(value);
    }

    public void ChangeValue(float value) {
        blendShapeProxy.SetValue(bsKey, value);
    }

    public float GetValue() {
        return slider.value;
    }
}
