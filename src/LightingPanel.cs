/*
 * Seeds four sliders with the current sun yaw, pitch and intensity and the ambient intensity, in
 * that array order.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightingPanel : MonoBehaviour {
    public Slider [] sliders;
    public LightingControl lightingControl;

    void Start () {
        sliders[0].value = lightingControl.GetSunYaw();
        sliders[1].value = lightingControl.GetSunPitch();
        sliders[2].value = lightingControl.GetSunIntensity();
        sliders[3].value = lightingControl.GetAmbientIntensity();
    }
}
