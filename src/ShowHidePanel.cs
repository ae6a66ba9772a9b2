using UnityEngine;

/// <summary>
/// Marks a panel that ConfigPanel hides together with itself.
/// </summary>
public class ShowHidePanel : MonoBehaviour
{
}
