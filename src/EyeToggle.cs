/*
 * Switches the eye control mode to this toggle's type when it turns on; turning off does nothing.
 */
using UnityEngine;

public class EyeToggle : MonoBehaviour
{
    public EyeManagement.EyeControlType typeToSet;
    public EyeManagement eyeManagement;

    public void ValueChanged(bool value) {
        if (value) {
            eyeManagement.eyeControl = typeToSet;
        }
    }
}
