/*
 * Collects expression requests during a frame, keeping the strongest influence per key, then
 * applies them all to the avatar's blend-shape proxy in LateUpdate and clears them for the next
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using VRM;

public class BlendShapeManager : MonoBehaviour
{
    private VRMBlendShapeProxy blendShapeProxy;
    private Dictionary<BlendShapeKey, float> expressionInfluences;

    private void Awake()
    {
        blendShapeProxy = LoadAvatar.avatarIk.GetComponent<VRMBlendShapeProxy>();
        expressionInfluences = new Dictionary<BlendShapeKey, float>();
    }

    public void ApplyExpression(BlendShapeKey expression, float influence)
    {
        // A zero request is dropped when that shape is already at or below zero.
        if (influence == 0 && blendShapeProxy.GetValue(expression) <= 0) return;

        if (!expressionInfluences.ContainsKey(expression) || expressionInfluences[expression] < influence)
            expressionInfluences[expression] = influence;
    }

    private void LateUpdate()
    {
        blendShapeProxy.SetValues(expressionInfluences);
        expressionInfluences.Clear();
    }
}
