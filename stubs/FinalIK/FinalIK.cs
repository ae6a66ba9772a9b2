// Stand-in for FinalIK's VRIK, VRIKRootController and TwistRelaxer: references are detected from the
// humanoid Animator; the solver only keeps its settings and targets (no IK is solved).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolverVR
    {
        public class Spine
        {
            public Transform headTarget, pelvisTarget;
            public float pelvisPositionWeight, pelvisRotationWeight;
            public float minHeadHeight, maxRootAngle;
            public float neckStiffness = 0.2f;
        }

        public class Arm
        {
            public Transform target, bendGoal;
            public float bendGoalWeight;
            public AnimationCurve stretchCurve;
        }

        public class Leg
        {
            public Transform target, bendGoal;
            public float bendGoalWeight, positionWeight, rotationWeight;
        }

        public class Locomotion
        {
            public float weight = 1f;
            public float footDistance, stepThreshold, stepSpeed;
        }

        public float IKPositionWeight = 1f;
        public bool plantFeet = true;
        public Spine spine = new Spine();
        public Arm leftArm = new Arm(), rightArm = new Arm();
        public Leg leftLeg = new Leg(), rightLeg = new Leg();
        public Locomotion locomotion = new Locomotion();

        /// <summary>Gives the arms a stretch curve where they have none.</summary>
        public void DefaultAnimationCurves()
        {
            if (leftArm.stretchCurve == null) leftArm.stretchCurve = new AnimationCurve();
            if (rightArm.stretchCurve == null) rightArm.stretchCurve = new AnimationCurve();
        }
    }

    public class VRIK : MonoBehaviour
    {
        public class References
        {
            public Transform root, pelvis, chest, head;
            public Transform leftForearm, leftHand;
            public Transform rightForearm, rightHand;
            public Transform leftCalf, leftFoot, leftToes;
            public Transform rightCalf, rightFoot, rightToes;
        }

        public References references = new References();
        public IKSolverVR solver = new IKSolverVR();

        /// <summary>Root is this transform; the bones come from the humanoid Animator on this object.</summary>
        public void AutoDetectReferences()
        {
            references = new References { root = transform };
            var animator = GetComponent<Animator>();
            if (animator == null) return;
            Transform Bone(HumanBodyBones b) => animator.GetBoneTransform(b);
            references.pelvis = Bone(HumanBodyBones.Hips);
            references.chest = Bone(HumanBodyBones.Chest);
            references.head = Bone(HumanBodyBones.Head);
            references.leftForearm = Bone(HumanBodyBones.LeftLowerArm);
            references.leftHand = Bone(HumanBodyBones.LeftHand);
            references.rightForearm = Bone(HumanBodyBones.RightLowerArm);
            references.rightHand = Bone(HumanBodyBones.RightHand);
            references.leftCalf = Bone(HumanBodyBones.LeftLowerLeg);
            references.leftFoot = Bone(HumanBodyBones.LeftFoot);
            references.leftToes = Bone(HumanBodyBones.LeftToes);
            references.rightCalf = Bone(HumanBodyBones.RightLowerLeg);
            references.rightFoot = Bone(HumanBodyBones.RightFoot);
            references.rightToes = Bone(HumanBodyBones.RightToes);
        }

        public override string ToString()
        {
            var targets = new List<string>();
            void Add(string label, Transform t) { if (t != null) targets.Add(label + " " + t.name); }
            Add("head", solver.spine.headTarget);
            Add("pelvis", solver.spine.pelvisTarget);
            Add("leftHand", solver.leftArm.target);
            Add("leftElbow", solver.leftArm.bendGoal);
            Add("rightHand", solver.rightArm.target);
            Add("rightElbow", solver.rightArm.bendGoal);
            Add("leftFoot", solver.leftLeg.target);
            Add("leftKnee", solver.leftLeg.bendGoal);
            Add("rightFoot", solver.rightLeg.target);
            Add("rightKnee", solver.rightLeg.bendGoal);
            return "VRIK(weight " + solver.IKPositionWeight.ToString(CultureInfo.InvariantCulture) + ", targets: " + string.Join(", ", targets) + ")";
        }
    }

    public class VRIKRootController : MonoBehaviour
    {
        public Transform pelvisTarget, leftFootTarget, rightFootTarget;

        /// <summary>
        /// Calibrate does nothing in this stub, whereas FinalIK's records the current offsets of
        /// the pelvis and feet relative to the root.
        /// </summary>
        public void Calibrate() { }
    }

    public class TwistRelaxer : MonoBehaviour
    {
        public VRIK ik;
        public Transform fixedChild;
        public float parentChildCrossfade, weight;
    }
}
