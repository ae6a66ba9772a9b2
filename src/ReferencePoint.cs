/*
 * Reference types name the body parts a tracker can drive. Each point records one type, the bone
 * it sits on and whether a tracker claimed it.
 */
using UnityEngine;

public enum ReferenceType {None, Head, Waist, LeftElbow, RightElbow, LeftHand, RightHand, LeftKnee, RightKnee, LeftFoot, RightFoot};
public class ReferencePoint : MonoBehaviour
{
    public ReferenceType type;
    public bool assigned;
    public Transform bone;

    void Start()
    {
        assigned = false;
    }

    void Update()
    {
    }
}
