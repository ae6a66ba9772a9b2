/*
 * Binds a VRIK avatar to the connected trackers. The avatar is held in a T-pose until its animator
 * sets "initialized". At that point each reference point is moved onto the bone that matches its
 * type. Calibrate then runs AssignReferences, either at once or after a countdown.
 * AssignReferences pairs each connected tracker with the nearest free reference point, creates a
 * target object under that device and plugs it into the matching solver slot. It then turns the IK
 * and the DynamicBone and VRMSpringBone components on. ResetCalibration reverses this using the
 * calibrated flag and the models and targetList lists that the assignment filled.
 */
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;
using Valve.VR;
using UnityEngine.UI;
using VRM;

public class Calibrator : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Awake from LoadAvatar.avatarIk, so any value set in the Inspector is
    /// replaced; that static must already hold the avatar when Awake runs.
    /// </summary>
    public VRIK ik;
    public Text countdownText;
    public GameObject referenceRootPrefab;
    public RuntimeAnimatorController TPoseAnimatorController;
    public RuntimeAnimatorController gestureAnimationController;
    public GameObject activableContainer;
    /// <summary>
    /// Found under the instantiated reference prefab; the assigned flag on each point lets
    /// FindNearestReference give a point to at most one tracker per calibration.
    /// </summary>
    ReferencePoint[] references;
    /// <summary>
    /// Every target object AssignReferences creates, including the default bend goals; ResetIK
    /// destroys them all.
    /// </summary>
    List<GameObject> targetList;
    /// <summary>
    /// True from the moment Calibrate is called, even while the countdown is still running.
    /// </summary>
    public bool Calibrated { get { return calibrated; } }

    bool calibrated, refPositioned;
    /// <summary>
    /// Seconds left before a delayed AssignReferences; any value above zero means a calibration is
    /// pending.
    /// </summary>
    float countdown;
    Animator ikAnimator;
    /// <summary>
    /// Render models hidden during assignment, collected here so ResetCalibration can show them
    /// again.
    /// </summary>
    List<GameObject> models;
    GameObject referenceInstance;
    /// <summary>
    /// These bone components stay disabled while the avatar is posed for calibration and are
    /// enabled only after targets are in place.
    /// </summary>
    DynamicBone[] dynamicBones;
    VRMSpringBone[] springBones;

    void Awake()
    {
        ik = LoadAvatar.avatarIk;
        ikAnimator = ik.GetComponent<Animator>();

        if (ikAnimator)
        {
            // Awake runs before Start, so the T-pose controller is already in place when the
            // reference prefab is spawned.
            ikAnimator.runtimeAnimatorController = TPoseAnimatorController;
        }
    }

    void Start()
    {
        // Spawned at the avatar's root pose; the individual points are moved onto bones later by
        // PositionRef.
        referenceInstance = Instantiate(referenceRootPrefab, ik.transform.position, ik.transform.rotation);
        references = referenceInstance.GetComponentsInChildren<ReferencePoint>();
        targetList = new List<GameObject>();
        calibrated = false;
        refPositioned = false;
        models = new List<GameObject>();

        dynamicBones = ik.GetComponentsInChildren<DynamicBone>();
        foreach (var dBone in dynamicBones)
        {
            dBone.enabled = false;
        }

        springBones = ik.GetComponentsInChildren<VRMSpringBone>();
        foreach (var vBone in springBones)
        {
            vBone.enabled = false;
        }
    }

    void Update()
    {
        // Bone positions are only meaningful once the T-pose state has run, which TPoseBehavior
        // signals through the "initialized" parameter; refPositioned makes this happen once.
        if (!refPositioned && ikAnimator != null && ikAnimator.GetBool("initialized"))
        {
            PositionRef();
        }

        // With delay 3 the text shows "3" while 2.0 to 3.0 seconds remain, because CeilToInt
        // rounds 2.4 up to 3. When countdown drops to 0 or below, the text is cleared and
        // AssignReferences runs exactly once, since the outer test then fails.
        if (countdown > 0f)
        {
            countdown -= Time.deltaTime;
            if (countdown > 0f)
            {
                countdownText.text = Mathf.CeilToInt(countdown).ToString();
            }
            else
            {
                countdownText.text = string.Empty;
                AssignReferences();
            }
        }
    }

    /// <summary>
    /// Does nothing unless calibrated; zeroing countdown also cancels a calibration still counting
    /// down.
    /// </summary>
    public void ResetCalibration()
    {
        if (calibrated)
        {
            ResetIK();

            countdownText.text = string.Empty;
            countdown = 0f;

            calibrated = false;

            foreach (GameObject model in models)
            {
                model.SetActive(true);
            }
            // Cleared so the next assignment does not re-show objects twice or keep stale entries.
            models.Clear();

            referenceInstance.SetActive(true);

            activableContainer.SetActive(true);

            foreach (var dBone in dynamicBones)
            {
                dBone.enabled = false;
            }

            foreach (var vBone in springBones)
            {
                vBone.Setup(false);
                vBone.enabled = false;
            }

            if (ikAnimator != null)
            {
                ikAnimator.runtimeAnimatorController = TPoseAnimatorController;
            }
        }
    }

    /// <summary>
    /// Acts as a toggle: a second call, even during a countdown, resets instead. A delay of 0
    /// assigns immediately; any other value is handed to Update as seconds.
    /// </summary>
    public void Calibrate(int delay)
    {
        if (!calibrated)
        {
            if (delay == 0)
            {
                AssignReferences();
            }
            else
            {
                countdown = delay;
            }
            calibrated = true;
        }
        else
        {
            ResetCalibration();
        }
    }

    public void PositionRef()
    {
        if (!refPositioned)
        {
            // Points whose bone is already set are left where they are; the others take the bone
            // for their type and jump onto its position.
            foreach (ReferencePoint refpoint in references)
            {
                if (!refpoint.bone)
                {
                    refpoint.bone = FindBone(refpoint.type);
                    refpoint.transform.position = refpoint.bone.position;
                }
            }
            refPositioned = true;
        }
    }

    void AssignReferences()
    {
        // A tracker that reaches a point first claims it, so with two trackers near the same point
        // the visiting order decides the pairing.
        var trackers = FindObjectsOfType<TrackedPoint>();
        foreach (var tracker in trackers)
        {
            if (!tracker.IsConnected()) continue;

            // Device meshes are hidden both on the tracker and on its scaled copy; they are
            // recorded in models so a reset restores them even when the tracker ends up unpaired.
            var renderModel = tracker.GetComponentInChildren<SteamVR_RenderModel>();
            if (renderModel)
            {
                models.Add(renderModel.gameObject);
                renderModel.gameObject.SetActive(false);

                var scaledRenderModel = tracker.scaledObject.GetComponentInChildren<SteamVR_RenderModel>();
                if (scaledRenderModel)
                {
                    models.Add(scaledRenderModel.gameObject);
                    scaledRenderModel.gameObject.SetActive(false);
                }
            }

            var reference = FindNearestReference(tracker.transform);
            // No free point within range leaves this tracker unused.
            if (!reference) continue;

            // Marked before the bone lookup, so a point whose bone cannot be found is still taken
            // for this calibration.
            reference.assigned = true;

            var target = FindBone(reference.type);
            if (!target) continue;

            // Create the target gameobject
            var targetGO = new GameObject(reference.type.ToString() + "Target");
            targetGO.transform.localScale = Vector3.one * 0.1f;
            // The target starts on the reference point with the bone's rotation; parenting keeps
            // the world pose, so the bone's current offset from the device is preserved as the
            // device moves.
            targetGO.transform.position = reference.transform.position;
            targetGO.transform.rotation = target.rotation;

            // Parent the scaled device object to the target at creation
            // which allows rotating around the chest
            if (reference.type == ReferenceType.LeftHand
                || reference.type == ReferenceType.RightHand
                || reference.type == ReferenceType.LeftElbow
                || reference.type == ReferenceType.RightElbow)
            {

                if (reference.type == ReferenceType.LeftElbow)
                {
                    // World-space offsets of 10 units: the left elbow goal moves to (-10, -10,
                    // +10) from the point and the right one to (+10, -10, +10), which is left or
                    // right, down and forward.
                    targetGO.transform.position -= new Vector3(10f, 10f, -10f);
                }
                else if (reference.type == ReferenceType.RightElbow)
                {
                    targetGO.transform.position -= new Vector3(-10f, 10f, -10f);
                }

                targetGO.transform.parent = tracker.scaledObject.transform;
            }
            // Otherwise, parent the target object to the device
            // which applies the device scale to it
            else
            {
                if (reference.type == ReferenceType.LeftKnee)
                {
                    // Knee bend goals are pushed one unit along world forward.
                    targetGO.transform.position += Vector3.forward;
                }
                else if (reference.type == ReferenceType.RightKnee)
                {
                    targetGO.transform.position += Vector3.forward;
                }

                targetGO.transform.parent = tracker.transform;
            }

            // Assign it to the IK
            SetTargetForType(targetGO.transform, reference.type);
            // Recorded so ResetIK can destroy it.
            targetList.Add(targetGO);
        }

        // Make sure some bits of the body have references
        if (ik.solver.leftArm.bendGoal == null)
        {
            var leftElbowTarget = new GameObject(ReferenceType.LeftElbow.ToString() + "Target");
            leftElbowTarget.transform.parent = ik.references.chest;
            leftElbowTarget.transform.localPosition = Vector3.zero;
            leftElbowTarget.transform.position -= new Vector3(10f, 10f, 10f);
            SetTargetForType(leftElbowTarget.transform, ReferenceType.LeftElbow);
            targetList.Add(leftElbowTarget);
        }

        if (ik.solver.rightArm.bendGoal == null)
        {
            var rightElbowTarget = new GameObject(ReferenceType.RightElbow.ToString() + "Target");
            rightElbowTarget.transform.parent = ik.references.chest;
            rightElbowTarget.transform.localPosition = Vector3.zero;
            rightElbowTarget.transform.position -= new Vector3(-10f, 10f, 10f);
            SetTargetForType(rightElbowTarget.transform, ReferenceType.RightElbow);
            targetList.Add(rightElbowTarget);
        }

        if (ik.solver.leftLeg.bendGoal == null)
        {
            var leftKneeTarget = new GameObject(ReferenceType.LeftKnee.ToString() + "Target");
            // A missing knee goal starts at the pelvis origin and moves one unit along world
            // forward.
            leftKneeTarget.transform.parent = ik.references.pelvis;
            leftKneeTarget.transform.localPosition = Vector3.zero;
            leftKneeTarget.transform.position += Vector3.forward;
            SetTargetForType(leftKneeTarget.transform, ReferenceType.LeftKnee);
            targetList.Add(leftKneeTarget);
        }

        if (ik.solver.rightLeg.bendGoal == null)
        {
            var rightKneeTarget = new GameObject(ReferenceType.RightKnee.ToString() + "Target");
            rightKneeTarget.transform.parent = ik.references.pelvis;
            rightKneeTarget.transform.localPosition = Vector3.zero;
            rightKneeTarget.transform.position += Vector3.forward;
            SetTargetForType(rightKneeTarget.transform, ReferenceType.RightKnee);
            targetList.Add(rightKneeTarget);
        }

        // A root controller is added only when a pelvis target exists or both feet have targets.
        // It receives whichever of those targets are set and is calibrated against them.
        if (ik.solver.spine.pelvisTarget != null || (ik.solver.leftLeg.target != null && ik.solver.rightLeg.target != null))
        {
            VRIKRootController rootController = ik.gameObject.AddComponent<VRIKRootController>();

            rootController.pelvisTarget = ik.solver.spine.pelvisTarget;
            rootController.leftFootTarget = ik.solver.leftLeg.target;
            rootController.rightFootTarget = ik.solver.rightLeg.target;

            rootController.Calibrate();
        }

        if (ikAnimator != null)
        {
            ikAnimator.runtimeAnimatorController = gestureAnimationController;
        }

        // Activate the IK and start updating
        ik.gameObject.SetActive(true);
        // Full IK weight; ResetIK sets it back to 0.
        ik.solver.IKPositionWeight = 1f;

        referenceInstance.SetActive(false);

        activableContainer.SetActive(false);

        foreach (var dBone in dynamicBones)
        {
            dBone.enabled = true;
        }

        foreach (var vBone in springBones)
        {
            vBone.enabled = true;
        }
    }

    /// <summary>
    /// Maps a reference type to a bone of the avatar. Feet prefer the toe bone when one is present,
    /// and None or any unlisted type gives null.
    /// </summary>
    Transform FindBone(ReferenceType type)
    {
        switch (type)
        {
            case ReferenceType.Head:
                return ik.references.head;
            case ReferenceType.Waist:
                return ik.references.pelvis;
            case ReferenceType.LeftElbow:
                return ik.references.leftForearm;
            case ReferenceType.LeftHand:
                return ik.references.leftHand;
            case ReferenceType.RightElbow:
                return ik.references.rightForearm;
            case ReferenceType.RightHand:
                return ik.references.rightHand;
            case ReferenceType.LeftKnee:
                return ik.references.leftCalf;
            case ReferenceType.LeftFoot:
                if (ik.references.leftToes != null) {
                    return ik.references.leftToes;
                } else {
                    return ik.references.leftFoot;
                }
            case ReferenceType.RightKnee:
                return ik.references.rightCalf;
            case ReferenceType.RightFoot:
                if (ik.references.rightToes != null) {
                    return ik.references.rightToes;
                } else {
                    return ik.references.rightFoot;
                }
        }
        return null;
    }

    /// <summary>
    /// Waist and foot targets get full weight and turn off foot planting. Foot targets also turn off
    /// locomotion.
    /// </summary>
    void SetTargetForType(Transform target, ReferenceType type)
    {
        // Head and hand cases only set the target and rely on the solver's existing weights, while
        // elbow and knee goals get bend weight 1.
        switch (type)
        {
            case ReferenceType.Head:
                ik.solver.spine.headTarget = target;
                break;
            case ReferenceType.Waist:
                ik.solver.spine.pelvisTarget = target;
                ik.solver.spine.pelvisPositionWeight = 1f;
                ik.solver.spine.pelvisRotationWeight = 1f;
                ik.solver.plantFeet = false;
                break;
            case ReferenceType.LeftElbow:
                ik.solver.leftArm.bendGoal = target;
                ik.solver.leftArm.bendGoalWeight = 1f;
                break;
            case ReferenceType.LeftHand:
                ik.solver.leftArm.target = target;
                break;
            case ReferenceType.RightElbow:
                ik.solver.rightArm.bendGoal = target;
                ik.solver.rightArm.bendGoalWeight = 1f;
                break;
            case ReferenceType.RightHand:
                ik.solver.rightArm.target = target;
                break;
            case ReferenceType.LeftKnee:
                ik.solver.leftLeg.bendGoal = target;
                ik.solver.leftLeg.bendGoalWeight = 1f;
                break;
            case ReferenceType.LeftFoot:
                ik.solver.leftLeg.target = target;
                ik.solver.leftLeg.positionWeight = 1f;
                ik.solver.leftLeg.rotationWeight = 1f;
                DisableLocomotion();
                break;
            case ReferenceType.RightKnee:
                ik.solver.rightLeg.bendGoal = target;
                ik.solver.rightLeg.bendGoalWeight = 1f;
                break;
            case ReferenceType.RightFoot:
                ik.solver.rightLeg.target = target;
                ik.solver.rightLeg.positionWeight = 1f;
                ik.solver.rightLeg.rotationWeight = 1f;
                DisableLocomotion();
                break;
        }
    }

    /// <summary>
    /// Once a foot is tracked, procedural stepping and foot planting are turned off, the root may
    /// turn the full 180 degrees and the neck has no stiffness; ResetIK restores planting,
    /// locomotion weight and a neck stiffness of 0.2.
    /// </summary>
    void DisableLocomotion()
    {
        ik.solver.plantFeet = false;
        ik.solver.locomotion.weight = 0f;
        ik.solver.spine.maxRootAngle = 180f;
        ik.solver.spine.neckStiffness = 0f;
    }

    /// <summary>
    /// Comparing squared distances against 1.0 keeps only points within one unit and avoids a
    /// square root. A tracker 0.8 away gives 0.64 and qualifies; 1.2 away gives 1.44 and is
    /// ignored. Returns null when no free point qualifies.
    /// </summary>
    ReferencePoint FindNearestReference(Transform tracker)
    {
        float distanceToNearestReference = Mathf.Infinity;
        ReferencePoint nearestReference = null;
        float distanceToReference;
        foreach (ReferencePoint reference in references)
        {
            if (reference.assigned) continue;

            distanceToReference = (reference.transform.position - tracker.transform.position).sqrMagnitude;
            if (distanceToReference < 1.0f && distanceToNearestReference > distanceToReference)
            {
                distanceToNearestReference = distanceToReference;
                nearestReference = reference;
            }
        }

        return nearestReference;
    }

    /// <summary>
    /// Clears every solver slot and weight, then destroys the created targets and the root
    /// controller. It also frees all reference points for the next assignment.
    /// </summary>
    void ResetIK()
    {
        ik.solver.plantFeet = true;
        ik.solver.locomotion.weight = 1f;

        ik.solver.spine.headTarget = null;
        ik.solver.spine.neckStiffness = 0.2f;
        ik.solver.spine.pelvisTarget = null;
        ik.solver.spine.pelvisPositionWeight = 0f;
        ik.solver.spine.pelvisRotationWeight = 0f;

        ik.solver.leftArm.bendGoal = null;
        ik.solver.leftArm.bendGoalWeight = 0f;
        ik.solver.leftArm.target = null;
        ik.solver.rightArm.bendGoal = null;
        ik.solver.rightArm.bendGoalWeight = 0f;
        ik.solver.rightArm.target = null;

        ik.solver.leftLeg.bendGoal = null;
        ik.solver.leftLeg.bendGoalWeight = 0f;
        ik.solver.leftLeg.target = null;
        ik.solver.leftLeg.positionWeight = 0f;
        ik.solver.leftLeg.rotationWeight = 0f;
        ik.solver.rightLeg.bendGoal = null;
        ik.solver.rightLeg.bendGoalWeight = 0f;
        ik.solver.rightLeg.target = null;
        ik.solver.rightLeg.positionWeight = 0f;
        ik.solver.rightLeg.rotationWeight = 0f;

        ik.solver.IKPositionWeight = 0f;

        foreach (var obj in targetList)
        {
            Destroy(obj);
        }
        targetList.Clear();

        // The root controller goes with its targets; the next calibration adds a new one if needed.
        VRIKRootController rootController = ik.GetComponent<VRIKRootController>();
        if (rootController != null)
        {
            Destroy(rootController);
        }

        foreach (var refpoint in references)
        {
            refpoint.assigned = false;
        }

        // The avatar root goes back to the origin with no rotation.
        ik.transform.position = Vector3.zero;
        ik.transform.rotation = Quaternion.identity;
    }

    public Vector3 debugPosition;
}
