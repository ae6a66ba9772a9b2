using UnityEngine;

/// <summary>
/// Placed on a bone of a bundle avatar; LoadAvatar turns it into a TwistRelaxer with these settings.
/// </summary>
public class IKTwist : MonoBehaviour
{
    public Transform targetBone;
    public float crossfade;
    public float amount;
}
