// Stand-in for the DynamicBone asset's component: no physics, only switched on and off.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public void ResetPosition() { }
}
