/*
 * Form for creating, editing and deleting the hand gestures held by HandPoseManager, each a name
 * and 20 muscle values. A working gesture, editedGesture, holds the values being edited and is
 * applied to both hands every frame as a live preview. Toggle buttons list the manager's gestures
 * in the same order, so a toggle's sibling index is the gesture's index; the default gesture's
 * label is bold. Clicking a toggle only sets a flag, and the next Update copies that gesture into
 * the working gesture.
 */
using UnityEngine;
using UnityEngine.UI;

public class GestureEdit : MonoBehaviour {
    public ToggleGroup container;
    public GameObject buttonPrefab;
    public InputField nameField;
    public GameObject gizmoContainer;
    public Toggle defaultToggle;
    public GameObject editingButtons;

    HandPoseManager handPoseManager;
    [SerializeField] Gesture editedGesture;
    bool doUpdate;
    /// <summary>
    /// Manager index of the loaded gesture, or -1 when the form holds a new one.
    /// </summary>
    int currentlyEditedGesture;

    void Awake() {
        handPoseManager = FindObjectOfType<HandPoseManager>();
        // Created in Awake because OnEnable calls ResetForm, which clears this array before Start
        // runs.
        editedGesture = new Gesture();
        editedGesture.name = "~Edited gesture~";
        editedGesture.muscles = new float[20];
    }

    void Start () {
        // Buttons follow the manager's enumeration order, which must match GetGesture indices for
        // selection to load the right gesture.
        foreach (Gesture g in handPoseManager) {
            AddGestureButton(g);
        }
        UpdateButtons();
    }

    void OnEnable() {
        ResetForm();
        gizmoContainer.SetActive(true);
    }

    void OnDisable() {
        gizmoContainer.SetActive(false);
    }

    /// <summary>
    /// Muscle indices run from 0 to 19; others throw IndexOutOfRangeException.
    /// </summary>
    public void SetGestureMuscle(int muscle, float value) {
        editedGesture.muscles[muscle] = value;
    }

    public float GetGestureMuscle(int muscle) {
        return editedGesture.muscles[muscle];
    }

    void Update () {
        if (doUpdate) {
            var activeToggles = container.ActiveToggles().GetEnumerator();
            if (!activeToggles.MoveNext()) {
                // Empty gesture form
                ResetForm();
            } else {
                Toggle active = activeToggles.Current;
                currentlyEditedGesture = active.transform.GetSiblingIndex();
                Gesture g = handPoseManager.GetGesture(currentlyEditedGesture);
                nameField.text = g.name;
                // Copies the values instead of sharing the array, so edits leave the stored
                // gesture alone until ReplaceGesture.
                System.Array.Copy(g.muscles, editedGesture.muscles, 20);
                // The Default toggle reflects whether the loaded gesture is the manager's default.
                defaultToggle.isOn = (currentlyEditedGesture == handPoseManager.DefaultGestureIndex);
                editingButtons.SetActive(true);
            }
            doUpdate = false;
        }
        // Applied at full weight to both hands every frame, so changes show at once, even while
        // nothing is selected.
        handPoseManager.ApplyGesture(HandPoseManager.HandSide.Left, editedGesture, 1f);
        handPoseManager.ApplyGesture(HandPoseManager.HandSide.Right, editedGesture, 1f);
    }

    public void TriggerUpdate() {
        doUpdate = true;
    }

    public void ResetForm() {
        editedGesture.name = string.Empty;
        nameField.text = string.Empty;
        for (int i = 0; i < editedGesture.muscles.Length; i++) {
            editedGesture.muscles[i] = 0;
        }
        currentlyEditedGesture = -1;
        container.SetAllTogglesOff();
        editingButtons.SetActive(false);
        // Restyles the labels in case the default gesture changed.
        UpdateButtons();
        defaultToggle.isOn = false;
    }

    /// <summary>
    /// Sets a fixed pose: the twelve listed muscle indices go to 0.75 and the other eight to 0.
    /// </summary>
    public void ResetFlat() {
        for (int i = 0; i < editedGesture.muscles.Length; i++) {
            if (i == 4 ||
                i == 6 ||
                i == 7 ||
                i == 8 ||
                i == 10 ||
                i == 11 ||
                i == 12 ||
                i == 14 ||
                i == 15 ||
                i == 16 ||
                i == 18 ||
                i == 19) {
                editedGesture.muscles[i] = 0.75f;
            } else {
                editedGesture.muscles[i] = 0f;
            }
        }
    }

    void AddGestureButton(Gesture gesture) {
        GameObject newButton = Instantiate(buttonPrefab, container.transform);
        Text t = newButton.GetComponentInChildren<Text>();
        t.text = gesture.name;
        newButton.GetComponent<GestureButton>().gestureEdit = this;
        newButton.GetComponentInChildren<Toggle>().group = container;
    }

    public void AddGesture() {
        // Names must be unique; a duplicate adds nothing and leaves the form as it is.
        if (handPoseManager.ContainsGesture(nameField.text)) {
            return;
        }

        Gesture g = new Gesture();
        g.name = nameField.text;
        g.muscles = new float[20];
        System.Array.Copy(editedGesture.muscles, g.muscles, 20);

        handPoseManager.AddGesture(g, defaultToggle.isOn);
        AddGestureButton(g);
        ResetForm();
    }

    public void ReplaceGesture() {
        Gesture g = handPoseManager.GetGesture(currentlyEditedGesture);
        g.name = nameField.text;
        // A fresh array keeps the working gesture separate from the stored one.
        g.muscles = new float[20];
        System.Array.Copy(editedGesture.muscles, g.muscles, 20);
        handPoseManager.ReplaceGesture(g, currentlyEditedGesture, defaultToggle.isOn);
        // The button at the same sibling index gets the new name.
        container.transform.GetChild(currentlyEditedGesture).GetComponentInChildren<Text>().text = g.name;
        ResetForm();
    }

    public void DeleteGesture() {
        var activeToggle = container.ActiveToggles().GetEnumerator();
        activeToggle.MoveNext();
        // Detached first: Destroy waits for the frame's end, and UpdateButtons counts the children now.
        activeToggle.Current.transform.parent = null;
        Destroy(activeToggle.Current.gameObject);
        handPoseManager.DeleteGesture(currentlyEditedGesture);
        ResetForm();
    }

    /// <summary>
    /// Bolds the label whose sibling index equals DefaultGestureIndex and sets all others to
    /// normal.
    /// </summary>
    void UpdateButtons() {
        for (int i = 0; i < container.transform.childCount; i++) {
            Text t = container.transform.GetChild(i).GetComponentInChildren<Text>();
            if (i == handPoseManager.DefaultGestureIndex) {
                t.fontStyle = FontStyle.Bold;
            } else {
                t.fontStyle = FontStyle.Normal;
            }
        }
    }
}
