// Stand-in for SteamVR's Interaction System: a Hand driven by the host (hovered object + grip)
// sends the hover/attach/detach messages; LinearMapping's value is set directly (no LinearDrive).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public enum GrabTypes { None, Grip }

    public class EnumFlagsAttribute : Attribute { }

    public class LinearMapping : MonoBehaviour
    {
        public float value;

        public override string ToString() => "LinearMapping(value " + value.ToString(CultureInfo.InvariantCulture) + ")";
    }

    /// <summary>
    /// Each frame: HandHoverUpdate to the hovered object unless it is attached, then
    /// HandAttachedUpdate to every attached object. A grab starts in the frame grip turns on and
    /// ends while grip is off. The host attaches/detaches itself what the object's code did not.
    /// </summary>
    public class Hand : MonoBehaviour
    {
        [Flags]
        public enum AttachmentFlags
        {
            DetachFromOtherHand = 1 << 2, ParentToHand = 1 << 3, TurnOnKinematic = 1 << 5
        }

        struct Attachment
        {
            public GameObject attached;
            public Transform oldParent;
            public bool parented;
        }

        /// <summary>Host: the object the hand hovers, or null.</summary>
        public GameObject hoveringObject;
        /// <summary>Host: whether the grip is held in the coming frame.</summary>
        public bool grip;

        bool wasGripping;
        List<Attachment> attachments = new List<Attachment>();

        void Update()
        {
            if (hoveringObject != null && !ObjectIsAttached(hoveringObject))
                hoveringObject.SendMessage("HandHoverUpdate", this);
            foreach (var a in attachments.ToArray())
                a.attached.SendMessage("HandAttachedUpdate", this);
            wasGripping = grip;
        }

        public GrabTypes GetGrabStarting() => grip && !wasGripping ? GrabTypes.Grip : GrabTypes.None;

        public bool IsGrabEnding(GameObject attachedObject) => !grip && ObjectIsAttached(attachedObject);

        /// <summary>Host: whether the object is attached to this hand.</summary>
        public bool ObjectIsAttached(GameObject obj) => attachments.Any(a => a.attached == obj);

        public void AttachObject(GameObject objectToAttach, GrabTypes grabbedWithType, AttachmentFlags flags)
        {
            if (ObjectIsAttached(objectToAttach)) return;
            bool parent = (flags & AttachmentFlags.ParentToHand) != 0;
            attachments.Add(new Attachment { attached = objectToAttach, oldParent = objectToAttach.transform.parent, parented = parent });
            if (parent) objectToAttach.transform.parent = transform;
            objectToAttach.SendMessage("OnAttachedToHand", this);
        }

        public void DetachObject(GameObject objectToDetach)
        {
            int i = attachments.FindIndex(a => a.attached == objectToDetach);
            if (i < 0) return;
            var attachment = attachments[i];
            attachments.RemoveAt(i);
            if (attachment.parented) objectToDetach.transform.parent = attachment.oldParent;
            objectToDetach.SendMessage("OnDetachedFromHand", this);
        }

        public override string ToString() => "Hand(hovering " + (hoveringObject != null ? hoveringObject.name : "none") + ", grip " + grip +
            ", attached " + string.Join(", ", attachments.Select(a => a.attached.name)) + ")";
    }
}
