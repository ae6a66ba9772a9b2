/*
 * Eye control settings panel. It ticks the toggle for the current mode, with toggles indexed by
 * enum value, shows the eye point when opened in Point mode and hides it on close.
 */
using UnityEngine;
using UnityEngine.UI;

public class EyePanel : MonoBehaviour
{
    public GameObject eyePoint;

    public EyeManagement eyeManagement;
    public Toggle [] toggles;

    void Start () {
        toggles[(int)eyeManagement.eyeControl].isOn = true;
    }

    private void OnEnable() {
        if (eyeManagement.eyeControl == EyeManagement.EyeControlType.Point) {
            eyePoint.SetActive(true);
        }
    }

    private void OnDisable() {
        if (eyePoint != null) {
            eyePoint.SetActive(false);
        }
    }
}
