/*
 * Sets the "initialized" parameter on every IK pass of its state, which Calibrator waits for
 * before placing reference points.
 */
using UnityEngine;

public class TPoseBehavior : StateMachineBehaviour
{
    override public void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("initialized", true);
    }
}
