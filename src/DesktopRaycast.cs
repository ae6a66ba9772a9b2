using UnityEngine;
using uDesktopDuplication;
using Valve.VR;
using Texture = uDesktopDuplication.Texture;

/// <summary>
/// Casts a ray from each tracked controller onto the mirrored monitors, moves the real cursor to
/// the hit point and forwards left clicks.
/// </summary>
public class DesktopRaycast : MonoBehaviour {

    public SteamVR_Behaviour_Pose[] controllers;

    // We only do leftClick right now
    public SteamVR_Action_Boolean leftClickAction;
    
    MultipleMonitorCreator monitorCreator;
    /// <summary>
    /// Index into controllers of the hand holding the mouse button down, or -1 when no button is
    /// held.
    /// </summary>
    int pressedController;

    // Debug rendering functionality.
    LineRenderer line;

    // Use this for initialization
    void Start() {
        monitorCreator = GetComponent<MultipleMonitorCreator>();
        line = GetComponent<LineRenderer>();
        pressedController = -1;
    }

    /// <summary>
    /// Releases a held button when disabled, so the desktop is never left with the mouse stuck
    /// down.
    /// </summary>
    private void OnDisable()
    {
        line.enabled = false;

        if(pressedController != -1)
        {
            SendKey.ReleaseMouseButton(0);
            pressedController = -1;
        }
    }

    // Update is called once per frame
    void Update() {

        // Assume the desktop doesn't do anything until we know that there's a double-click inside it. 
        Texture.RayCastResult result = new Texture.RayCastResult();
        int resultControllerIndex = -1;  // Technically a uint, but Steam doesn't expose it as such. 

        // Do a lock in on the correct controller for desktop purposes.
        if(pressedController != -1)
        {
            // We already have a controller.
            result = DoRaycast(controllers[pressedController].transform);
            if (result.hit)
            {
                resultControllerIndex = pressedController;
            }

        } else
        {
            // We need to find a controller.
            for (int i = 0; i < controllers.Length; i++)
            {
                result = DoRaycast(controllers[i].transform);
                if (result.hit)
                {
                    resultControllerIndex = i;
                    break;
                }
            }
        }

        // I'm using the '&& desktopCoords.x > 0' hack because uDD is occasionally returning (0,0) as valid coordinates next to the updated one 
        //  seriously: My mouse coords will be like (280, 600), then (0,0), then (281, 601). 
        //      Similar logic happens on the console. Other alternate outcome: Hand position indicator pops from top left then back the the correct pos.
        //  ^ Could have been corrected prior to this script running now that I'm using a lower level cursor change script, by running it in update (After VR input update) while this runs in 'LateUpdate()'. 
        if (result.hit && result.desktopCoord.x > 0 && result.desktopCoord.y > 0)
        {
            line.enabled = true;
            line.SetPositions(new Vector3[] { controllers[resultControllerIndex].transform.position, result.position });
            // Usually having the cursor be a frame behind is OK... but in cases where it's double clicking, it can move the cursor slightly away from the icon and not click it. 
            SendKey.SetCursorPos(result.desktopCoord);
            
            //Handle clicks.
            if(leftClickAction.GetStateDown(controllers[resultControllerIndex].inputSource))
            {
                SendKey.PressMouseButton(0);
                pressedController = resultControllerIndex;
            }
        }
        else
        {
            line.enabled = false; //Won't be visible unless I get a result.
        }

        // Action sent outside raycast, because raycast has to be valid in order to send, but we still need to switch off when we NEED to switch off.
        if (pressedController != -1 && leftClickAction.GetStateUp(controllers[pressedController].inputSource))
        {
            SendKey.ReleaseMouseButton(0);
            pressedController = -1;
        }

    }

    /// <summary>
    /// Component-wise reciprocal; a zero component yields infinity.
    /// </summary>
    Vector3 Inverse(Vector3 vector)
    {
        return new Vector3(1 / vector.x, 1 / vector.y, 1 / vector.z);
    }

    // Finds out if the controller is in range to Raycast on a monitor. 
    Texture.RayCastResult DoRaycast(Transform source) {
        // An untracked pose returns a default result whose hit is false.
        if(source.GetComponent<SteamVR_Behaviour_Pose>().GetDeviceIndex() == -1)
        {
            // Hand is untracked. Don't do scene raycast.
            return new Texture.RayCastResult();
        }

        Vector3 position = source.position;
        Vector3 direction = source.forward;

        Debug.DrawRay(position, direction, Color.cyan);

        // Monitors are tried in list order and the first hit is returned, so overlapping monitors
        // resolve to the earlier one.
        for (int i = 0; i < monitorCreator.monitors.Count; i++)
        {
            Texture.RayCastResult result = monitorCreator.monitors[i].uddTexture.RayCast(position, direction);

            if (result.hit)
            {
                return result;
            }
        }

        return new Texture.RayCastResult();
    }

}
