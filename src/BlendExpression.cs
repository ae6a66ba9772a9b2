/// <summary>
/// One named expression of a bundle avatar: morph values per renderer path.
/// </summary>
[System.Serializable]
public class BlendExpression
{
    public string name;
    public MotionManager.BlendshapeData[] morphArrays;
}
