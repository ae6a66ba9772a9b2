using UnityEngine;

/// <summary>
/// The expression name for each of the 15 visemes of a bundle avatar; an empty slot has none.
/// </summary>
public class LipSyncInfo : MonoBehaviour
{
    public string[] blendshapeExpression = new string[15];
}
