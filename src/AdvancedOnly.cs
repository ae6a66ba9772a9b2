/*
 * Deactivates its own GameObject on Awake, so it starts hidden.
 */
using UnityEngine;

public class AdvancedOnly : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
