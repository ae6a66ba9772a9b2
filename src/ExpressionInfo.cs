using UnityEngine;

/// <summary>
/// The expressions a bundle avatar carries; LoadAvatar turns each into a blend shape clip.
/// </summary>
public class ExpressionInfo : MonoBehaviour
{
    public BlendExpression[] expressions;
}
