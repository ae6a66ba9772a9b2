// Stand-in for Unity's animation system: the Animator keeps its parameters and runs OnStateIK of its
// controller's StateMachineBehaviours each frame; a humanoid Avatar maps human bones to transform
// names; HumanPoseHandler keeps one muscle pose per avatar root (no retargeting onto the bones).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    public class Avatar : Object
    {
        internal Dictionary<HumanBodyBones, string> boneNames = new Dictionary<HumanBodyBones, string>();
        public bool isHuman => boneNames.Count > 0;
    }

    public struct HumanBone
    {
        public string boneName;
        public string humanName;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
    }

    public static class AvatarBuilder
    {
        /// <summary>Human names are HumanBodyBones names, spaces ignored; bone names are transform names under go.</summary>
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription description)
        {
            var avatar = new Avatar { name = go.name + "Avatar" };
            foreach (var bone in description.human)
                if (Enum.TryParse(bone.humanName.Replace(" ", ""), true, out HumanBodyBones b)) avatar.boneNames[b] = bone.boneName;
            return avatar;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public int layerCount = 1;
    }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        public Avatar avatar;
        RuntimeAnimatorController controller;
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set { controller = value; parameters = new Dictionary<string, object>(); }
        }

        public bool isHuman => avatar != null && avatar.isHuman;
        public int layerCount => controller == null ? 0 : controller.layerCount;

        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            if (avatar == null || !avatar.boneNames.TryGetValue(bone, out var boneName)) return null;
            return Engine.Subtree(transform).FirstOrDefault(t => t.name == boneName);
        }

        /// <summary>
        /// Any name is stored here, even one the controller lacks, whereas Unity warns that the
        /// parameter does not exist.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;

        internal void RunStateIK()
        {
            if (controller == null) return;
            // Each behaviour runs once with layer 0 and an empty state info, whatever layerCount
            // is; Unity calls OnStateIK only for layers whose IK pass is on.
            foreach (var b in controller.behaviours.ToArray())
            {
                try { b.OnStateIK(this, new AnimatorStateInfo(), 0); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Also lists the non-zero muscles of the avatar's human pose.</summary>
        public override string ToString() => "Animator(controller " + controller?.name + ", " +
            string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) +
            (HumanPoseHandler.poses.TryGetValue(transform, out var pose) ? ", muscles " + string.Join(" ", pose.muscles
                .Select((m, i) => (m, i)).Where(p => p.m != 0).Select(p => p.i + "=" + p.m.ToString(System.Globalization.CultureInfo.InvariantCulture))) : "") + ")";
    }

    public struct HumanPose
    {
        public Vector3 bodyPosition;
        public Quaternion bodyRotation;
        public float[] muscles;
    }

    public class HumanPoseHandler
    {
        internal static readonly Dictionary<Transform, HumanPose> poses = new Dictionary<Transform, HumanPose>();
        readonly Transform root;

        public HumanPoseHandler(Avatar avatar, Transform root) { this.root = root; }

        public void GetHumanPose(ref HumanPose humanPose)
        {
            // Before any SetHumanPose for this root, the pose is all-zero muscles at the identity
            // rotation, whereas Unity reads it from the current bones.
            if (!poses.TryGetValue(root, out var stored))
                stored = new HumanPose { bodyRotation = Quaternion.identity, muscles = new float[HumanTrait.MuscleCount] };
            humanPose.bodyPosition = stored.bodyPosition;
            humanPose.bodyRotation = stored.bodyRotation;
            humanPose.muscles = (float[])stored.muscles.Clone();
        }

        public void SetHumanPose(ref HumanPose humanPose)
        {
            var muscles = new float[HumanTrait.MuscleCount];
            if (humanPose.muscles != null) Array.Copy(humanPose.muscles, muscles, Math.Min(muscles.Length, humanPose.muscles.Length));
            poses[root] = new HumanPose { bodyPosition = humanPose.bodyPosition, bodyRotation = humanPose.bodyRotation, muscles = muscles };
        }
    }

    public static class HumanTrait
    {
        public const int MuscleCount = 95;

        /// <summary>Finger muscles only: 55-74 left, 75-94 right, per finger 1 Stretched, Spread, 2 Stretched, 3 Stretched.</summary>
        public static int MuscleFromBone(int i, int dofIndex)
        {
            int first = (int)HumanBodyBones.LeftThumbProximal;
            if (i < first || i > (int)HumanBodyBones.RightLittleDistal) return -1;
            int n = i - first, finger = n / 3, segment = n % 3;
            int b = 55 + finger * 4;
            if (segment == 0) return dofIndex == 2 ? b : dofIndex == 1 ? b + 1 : -1;
            return dofIndex == 2 ? b + segment + 1 : -1;
        }
    }

    public class AnimationCurve { }
}
