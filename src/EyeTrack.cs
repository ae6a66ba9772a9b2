/*
 * Turns the avatar's left and right eye bones toward a target after animation each frame. Each eye
 * blends from its rest pose toward looking at the target by the weight, adds its own Euler offset,
 * and is then held within maxAngle of its rest local rotation. Without both eye bones the
 * component turns itself off at Start, and disabling it puts the eyes back to their Start
 * rotations.
 */
using UnityEngine;

public class EyeTrack : MonoBehaviour
{
    //Control variables
    public bool active = true;
    /// <summary>
    /// Largest angle in degrees an eye may turn away from its rest local rotation.
    /// </summary>
    [Range(0, 180)] public float maxAngle = 16f;
    /// <summary>
    /// 0 keeps the eyes at rest relative to their parents, and 1 aims them fully at the target.
    /// </summary>
    [Range(0f, 1f)] public float weight = 1f;

    //Local variables
    Transform eye1;
    Transform eye2;

    //Provided from eyeManagement
    public Transform target;

    /// <summary>
    /// World rotations at Start. Multiplied onto the look rotation, so a target straight along
    /// world +Z gives back the Start pose.
    /// </summary>
    Quaternion baseRotation1;
    Quaternion baseRotation2;
    Quaternion baseLocalRotation1;
    Quaternion baseLocalRotation2;

    /// <summary>
    /// Extra Euler rotations in degrees, applied on top of the result before clamping.
    /// </summary>
    public Vector3 leftAltRotation = Vector3.zero; 
    public Vector3 rightAltRotation = Vector3.zero;   

    void Start()
    {
        Animator animator = GetComponent<Animator>();
        if (animator) {
            eye1 = animator.GetBoneTransform(HumanBodyBones.LeftEye);
            eye2 = animator.GetBoneTransform(HumanBodyBones.RightEye);
        }
        // Without both eye bones there is nothing to turn.
        if (eye1 == null || eye2 == null)
        {
            enabled = false;
            return;
        }

        baseRotation1 = eye1.rotation;
        baseRotation2 = eye2.rotation;

        baseLocalRotation1 = eye1.localRotation;
        baseLocalRotation2 = eye2.localRotation;
    }

        void LateUpdate()
    {
        // With no target the animated eye pose is left as it is.
        if (target == null) return;

        Vector3 center = (eye1.position + eye2.position) / 2.0f;
        // Both eyes use one direction measured from the point between them, so they stay parallel
        // instead of converging.
        Vector3 direction = target.position - center;

        Quaternion r = Quaternion.Slerp(eye1.parent.rotation * baseLocalRotation1, Quaternion.LookRotation(direction, Vector3.up) * baseRotation1, weight);
        eye1.rotation = Quaternion.Euler(leftAltRotation) * r;

        r = Quaternion.Slerp(eye2.parent.rotation * baseLocalRotation2, Quaternion.LookRotation(direction, Vector3.up) * baseRotation2, weight);
        eye2.rotation = Quaternion.Euler(rightAltRotation) * r;

        // Clamping is done in local space after the offset is added. Example: with maxAngle 16, an
        // eye 25° from rest is turned back 9° to sit at 16°.
        eye1.localRotation = ClampRotation(eye1.localRotation, baseLocalRotation1);
        eye2.localRotation = ClampRotation(eye2.localRotation, baseLocalRotation2);
    }

    private Quaternion ClampRotation(Quaternion rotation, Quaternion baseRotation)
    {
        float angle = Quaternion.Angle(rotation, baseRotation);

        if (angle > maxAngle)
        {
            return Quaternion.RotateTowards(rotation, baseRotation, angle - maxAngle);
        }
        return rotation;

    }

    void OnDisable()
    {
        // Also runs when Start turns the component off, which is why both eyes are checked for
        // null.
        if (eye1 != null) eye1.rotation = baseRotation1;
        if (eye2 != null) eye2.rotation = baseRotation2;
    }
}
