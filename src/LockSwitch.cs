/*
 * Each Trigger flips between locked and unlocked, calling Lock or Unlock on the parent
 * DesktopControl and swapping the material. It starts locked, with the material it had at Start.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LockSwitch : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    public Material activeMaterial;
    private Material startMaterial;

    private bool unlocked;
    private DesktopControl desktopControl;

    public void Trigger()
    {
        if (unlocked)
        {
            desktopControl.Lock();
            meshRenderer.material = startMaterial;
        }
        else
        {
            desktopControl.Unlock();
            meshRenderer.material = activeMaterial;
        }
        // The flag flips after the calls, so each call acts on the state before this Trigger.
        unlocked = !unlocked;
    }

    private void Start()
    {
        desktopControl = GetComponentInParent<DesktopControl>();
        startMaterial = meshRenderer.material;
    }
}
