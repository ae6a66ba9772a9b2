/*
 * Every frame, if the avatar's Animator has more than one layer, sets the LeftGesture and
 * RightGesture integer parameters from CheckController. CheckController returns 0 in every case.
 */
using UnityEngine;
using Valve.VR;

public class GestureInputManager : MonoBehaviour {
    public SteamVR_TrackedObject leftController;
    public SteamVR_TrackedObject rightController;

    Animator animator;

    // Use this for initialization
    void Start () {
        animator = LoadAvatar.avatarIk.GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
        // With a single layer, no gesture parameters are written. When there are more, the
        // controller needs both integer parameters.
        if(animator.layerCount > 1)
        {
            animator.SetInteger("LeftGesture", CheckController(leftController));
            animator.SetInteger("RightGesture", CheckController(rightController));
        }
	}


    int CheckController(SteamVR_TrackedObject controller)
    {
        // Tracked or not, the result below is the same.
        if (controller.index != SteamVR_TrackedObject.EIndex.None)
        {
        }
        return 0;
    }
}
