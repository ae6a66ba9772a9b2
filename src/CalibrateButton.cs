/*
 * Keeps a button label in step with the Calibrator's state, showing resetText when calibrated and
 * calibrateText otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalibrateButton : MonoBehaviour {
    public string calibrateText;
    public string resetText;

    Text uiText;
    Calibrator calibrator;
    bool calibrated;

    void Awake() {
        uiText = GetComponentInChildren<Text>();
        calibrator = FindObjectOfType<Calibrator>();
    }

    void OnEnable() {
        calibrated = calibrator.Calibrated;
        if (calibrator.Calibrated) {
            uiText.text = resetText;
        } else {
            uiText.text = calibrateText;
        }
    }

    void Update() {
        // Polls each frame and reruns OnEnable only when the state flips, so the label is
        // rewritten once per change.
        if (calibrator.Calibrated != calibrated) {
            OnEnable();
        }
    }
}
