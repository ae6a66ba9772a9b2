/*
 * Clicking asks the linked GestureEdit form to load the selected gesture on its next Update.
 */
using UnityEngine;

public class GestureButton : MonoBehaviour {
    public GestureEdit gestureEdit;

    public void OnClick() {
        gestureEdit.TriggerUpdate();
    }
}
