// Stand-in for UniVRM's look-at and spring-bone components: plain, they keep what the scripts set
// (nothing is aimed or simulated).
using UnityEngine;

namespace VRM
{
    public enum UpdateType { Update, LateUpdate }

    public class VRMLookAtHead : MonoBehaviour
    {
        public Transform Target;
        public UpdateType UpdateType = UpdateType.Update;

        public override string ToString() => "VRMLookAtHead(target " + (Target != null ? Target.name : "none") + ", " + UpdateType + ")";
    }

    public class VRMSpringBone : MonoBehaviour
    {
        public void Setup(bool force) { }

        public override string ToString() => "VRMSpringBone(enabled " + enabled + ")";
    }
}
