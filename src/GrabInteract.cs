using UnityEngine;
using Valve.VR.InteractionSystem;
using Valve.VR;

public class GrabInteract : MonoBehaviour
{
    /// <summary>
    /// By default a grab detaches from the other hand, parents to this hand and makes the body
    /// kinematic.
    /// </summary>
    [EnumFlags]
    public Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.DetachFromOtherHand | Hand.AttachmentFlags.ParentToHand | Hand.AttachmentFlags.TurnOnKinematic; 
    public bool enforceScale = false; 

    protected virtual void HandHoverUpdate(Hand hand)
    {
        GrabTypes startingGrabType = hand.GetGrabStarting();

        if (startingGrabType != GrabTypes.None)
        {
            hand.AttachObject(gameObject, startingGrabType, attachmentFlags);
        }
    }

    // Trigger release case
    protected virtual void HandAttachedUpdate(Hand hand)
    {
        // Undoes the scale the hand hierarchy adds, keeping the object's world size at 1. The lossy
        // scale includes the object's own, so dividing its local scale by it leaves that out.
        if (enforceScale)
        {
            transform.localScale = transform.localScale / SteamVR_Utils.GetLossyScale(transform);
        }

        if (hand.IsGrabEnding(this.gameObject))
        {
            hand.DetachObject(gameObject);
        }
    }
}
