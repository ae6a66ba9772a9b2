/*
 * Sets interactable on every Selectable under this object from one flag, at Start and whenever
 * Interactable is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractPanel : MonoBehaviour {
    [SerializeField]
    bool interactable;

    public bool Interactable {
        get { return interactable; }
        set { interactable = value; ChangeInteractableState(); }
    }

    void Start() {
        ChangeInteractableState();
    }

    void ChangeInteractableState() {
        // Inactive children are skipped, and children added later change only on the next
        // assignment.
        var selectables = GetComponentsInChildren<Selectable>();
        foreach (Selectable s in selectables) {
            s.interactable = interactable;
        }
    }
}
