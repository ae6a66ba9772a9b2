/*
 * Clicking asks the linked ExpressionEdit form to load the selected toggle on its next Update.
 */
using UnityEngine;

public class ExpressionButton : MonoBehaviour {
    public ExpressionEdit editForm;

    public void OnClick() {
        editForm.TriggerUpdate();
    }
}
