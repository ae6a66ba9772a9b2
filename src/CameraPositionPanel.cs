/*
 * Creates ten CameraPositionButton children indexed 0 to 9 and switches all of them into or out of
 * save mode together.
 */
using UnityEngine;

public class CameraPositionPanel : MonoBehaviour {
    public GameObject buttonPrefab;

    bool saveMode;
    CameraPositionButton[] cameraButtons;

    // Start is called before the first frame update
    void Start () {
        cameraButtons = new CameraPositionButton[10];
        for (int i = 0; i < 10; i++) {
            GameObject button = Instantiate(buttonPrefab, transform);
            cameraButtons[i] = button.GetComponent<CameraPositionButton>();
            // The index is set right after Instantiate, before the button's Start reads it for
            // IsSet and its label.
            cameraButtons[i].index = i;
        }
    }

    public void ToggleSaveMode() {
        foreach (CameraPositionButton button in cameraButtons) {
            button.ToggleSaveMode();
        }
        saveMode = !saveMode;
    }

    // Update is called once per frame
    void Update () {
        
    }
}
