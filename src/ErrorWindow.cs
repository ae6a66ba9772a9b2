/*
 * Shows an error message in a popup window. The most recently enabled instance is reachable
 * through the static instance property.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorWindow : MonoBehaviour {
    private static ErrorWindow singleton;
    public GameObject window;
    Text text;

    public static ErrorWindow instance {
        get { return singleton; }
    }

    private void OnEnable() {
        singleton = this;
    }

    void Start() {
        text = window.GetComponentInChildren<Text>();
    }

    public void DisplayErrorWindow(string errorMessage) {
        text.text = errorMessage;
        window.SetActive(true);
    }
}
