/*
 * Treats a short grab of this object as a toggle. A hold under half a second turns the monitor
 * container and lock switch on or off together and swaps the mesh material. Lock and Unlock turn
 * the container's DesktopRaycast off or on. Start must run first, since it finds the child
 * LockSwitch and stores the material to restore.
 */
using UnityEngine;

public class DesktopControl : MonoBehaviour {
    public MeshRenderer meshRenderer;
    public Material activeMaterial;
    private Material startMaterial; 

    float grabTime;

    LockSwitch lockSwitch; 
    public GameObject monitorContainer;



    void OnAttachedToHand(Valve.VR.InteractionSystem.Hand hand) {
        grabTime = Time.unscaledTime;
    }

    void OnDetachedFromHand(Valve.VR.InteractionSystem.Hand hand) {
        // Uses unscaled time, so the time scale does not affect the limit. Example: grab at 10.0
        // and release at 10.3 gives 0.3 and toggles; release at 10.6 does nothing.
        if (Time.unscaledTime - grabTime < .5f) {
            if (monitorContainer.activeSelf) {
                monitorContainer.SetActive(false);
                lockSwitch.gameObject.SetActive(false);
                meshRenderer.material = startMaterial;
            }
            else {
                monitorContainer.SetActive(true);
                lockSwitch.gameObject.SetActive(true);
                meshRenderer.material = activeMaterial;
            }
        }
    }

    public void Lock() {
        monitorContainer.GetComponent<DesktopRaycast>().enabled = false;
    }
    public void Unlock() {
        monitorContainer.GetComponent<DesktopRaycast>().enabled = true;
    }

	// Use this for initialization
	void Start () {
        lockSwitch = GetComponentInChildren<LockSwitch>();
        lockSwitch.gameObject.SetActive(false);
        startMaterial = meshRenderer.material; 
	}
}
