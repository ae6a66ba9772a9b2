/*
 * Holds a device index, with -1 meaning none. Its scaled object is shown only while the component
 * is enabled and the index is valid, and Calibrator uses IsConnected to pick usable devices.
 */
using UnityEngine;

public class TrackedPoint : MonoBehaviour
{
    public GameObject scaledObject;
    public int index = -1;

    public bool IsConnected()
    {
        // Any index of 0 or more counts as connected, but only while the component is enabled.
        return this.enabled && !(index < 0);
    }

    private void SetDeviceIndex(int index)
    {
        this.index = index;
        if (scaledObject != null)
        {
            scaledObject.SetActive(index != -1);
        }
    }

    private void OnEnable()
    {
        if (scaledObject != null)
        {
            scaledObject.SetActive(index != -1);
        }
    }

    private void OnDisable()
    {
        if (scaledObject != null)
        {
            scaledObject.SetActive(false);
        }
    }
}
