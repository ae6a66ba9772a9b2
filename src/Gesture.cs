/*
 * Serializable named muscle pose. Equality and hashing use only the name, so gestures with the
 * same name count as equal.
 */
using UnityEngine;

[System.Serializable]
public class Gesture {
    public string name;
    public float[] muscles;

    public override bool Equals(object obj) {
        Gesture g = obj as Gesture;
        return g != null && name == g.name;
    }
    public override int GetHashCode() {
        return 363513814 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(name);
    }
}
