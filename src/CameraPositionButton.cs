/*
 * One numbered slot button for saved camera positions. Normally it loads its slot and is clickable
 * only if that slot is set; in save mode it turns green, can always be clicked, and saves to its
 * slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraPositionButton : MonoBehaviour {
    public int index;

    CameraPositionManager manager;
    Button button;
    bool saveMode;
    CameraPositionPanel panel;

    void Start () {
        button = GetComponent<Button>();
        manager = FindObjectOfType<CameraPositionManager>();
        panel = GetComponentInParent<CameraPositionPanel>();
        button.interactable = manager.IsSet(index);
        // Labels are one-based, so index 0 reads "1".
        GetComponentInChildren<Text>().text = (index + 1).ToString();
    }

    public void ToggleSaveMode() {
        if (!saveMode) {
            GetComponent<Image>().color = Color.green;
            button.interactable = true;
        } else {
            GetComponent<Image>().color = Color.white;
            button.interactable = manager.IsSet(index);
        }
        saveMode = !saveMode;
    }

    public void TriggerPosition() {
        if (saveMode) {
            manager.SavePosition(index);
            // Saving ends save mode for the whole panel, which toggles every button back, this one
            // included.
            panel.ToggleSaveMode();
        } else {
            manager.LoadPosition(index);
        }
    }
}
