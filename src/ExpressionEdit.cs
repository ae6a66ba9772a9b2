/*
 * Form for creating, editing and deleting saved expressions, each holding a name, a hotkey, a time
 * and the blend shape weights of every avatar mesh. A list of toggles mirrors ExpressionManager's
 * expressions in order, so a toggle's sibling index is the expression's index. Clicking a toggle
 * only sets a flag; the next Update loads that expression into the form and onto the meshes. Add
 * and Replace snapshot the BlendshapePanel sliders through BuildExpression. Add, Replace and
 * Delete each update both the manager and the toggles, then clear the form.
 */
using System.Collections.Generic;
using System.Globalization;
using Tracking;
using UnityEngine;
using UnityEngine.UI;

public class ExpressionEdit : MonoBehaviour {
    ExpressionManager manager;

    public InputField nameField;
    public InputField timeField;
    public Text keyButtonText;
    public GameObject replaceButton;
    public GameObject deleteButton;
    public GameObject expressionPrefab;
    public ToggleGroup container;

    KeyCode key;
    bool keyBinding;
    /// <summary>
    /// Manager index of the expression shown in the form, or -1 when nothing is loaded.
    /// </summary>
    int currentlyEditedExpression;
    BlendshapePanel bsPanel;
    bool doUpdate;

    /// <summary>
    /// Times are read and printed with en-US rules, so the decimal separator is a dot; 1.5 is shown
    /// as "1.50".
    /// </summary>
    CultureInfo enCulture = new CultureInfo("en-US");

    void Start () {
        manager = FindObjectOfType<ExpressionManager>();
        currentlyEditedExpression = -1;
        bsPanel = FindObjectOfType<BlendshapePanel>();
        Expression[] expressions = manager.GetAllExpressions();
        foreach (Expression e in expressions) {
            GameObject newGo = Instantiate(expressionPrefab, container.transform);
            newGo.GetComponent<Toggle>().group = container;
            newGo.GetComponent<ExpressionButton>().editForm = this;
            newGo.GetComponentInChildren<Text>().text = e.name;
        }
    }

    /// <summary>
    /// Key capture runs in OnGUI, where key events arrive through Event.current.
    /// </summary>
    void OnGUI() {
        if (keyBinding) {
            Event e = Event.current;
            if (e != null && e.isKey && e.type == EventType.KeyDown) {
                // Escape cancels binding and keeps the previous key.
                if (e.keyCode != KeyCode.Escape) {
                    key = e.keyCode;
                }
                keyBinding = false;
                keyButtonText.text = key.ToString();
            }
        }
    }

    void Update() {
        if (doUpdate) {
            // Only the first active toggle is read. If none is active, the selection was cleared
            // and the form is emptied.
            var activeToggles = container.ActiveToggles().GetEnumerator();
            if (!activeToggles.MoveNext()) {
                // Empty form
                ResetForm();
            } else {
                Toggle active = activeToggles.Current;
                // Works only while toggle order matches manager order.
                currentlyEditedExpression = active.transform.GetSiblingIndex();
                Expression e = manager.GetExpression(currentlyEditedExpression);
                nameField.text = e.name;
                key = e.key;
                keyButtonText.text = key.ToString();
                timeField.text = e.time.ToString("0.00", enCulture);
                replaceButton.SetActive(true);
                deleteButton.SetActive(true);
                // Stored weights go straight onto each renderer by shape index. The
                // BlendshapeController sliders pick them up on their next Update, so a later
                // BuildExpression sees them.
                for (int i = 0; i < e.morphArray.Length; i++) {
                    for (int j = 0; j < e.morphArray[i].morphValues.Length; j++) {
                        e.morphArray[i].meshRenderer.SetBlendShapeWeight(j, e.morphArray[i].morphValues[j]);
                    }
                }
            }
            doUpdate = false;
        }
    }

    public void TriggerUpdate() {
        doUpdate = true;
    }

    /// <summary>
    /// The button shows "Press" until OnGUI receives a key.
    /// </summary>
    public void BindKey() {
        keyBinding = true;
        keyButtonText.text = "Press";
    }

    /// <summary>
    /// Groups controller values by renderer. A new MorphArray starts whenever the renderer differs
    /// from the previous controller's, so each renderer's controllers must be listed together. Any
    /// shape without a controller stays at 0.
    /// </summary>
    Expression BuildExpression() {
        Expression expression = new Expression();
        expression.name = nameField.text;
        expression.key = key;
        // An empty or non-numeric time field throws FormatException here, before anything is
        // saved.
        expression.time = float.Parse(timeField.text, enCulture);

        SkinnedMeshRenderer smrenderer = null;
        float[] morphValues = null;
        List<Expression.MorphArray> morphArray = new List<Expression.MorphArray>();
        foreach (BlendshapeController bsCont in bsPanel.GetAllControllers()) {
            if (smrenderer != bsCont.meshRenderer) {
                if (morphValues != null) {
                    Expression.MorphArray morphs = new Expression.MorphArray();
                    morphs.meshRenderer = smrenderer;
                    morphs.rendererName = smrenderer.gameObject.name;
                    morphs.morphValues = morphValues;
                    morphArray.Add(morphs);
                }
                smrenderer = bsCont.meshRenderer;
                morphValues = new float[smrenderer.sharedMesh.blendShapeCount];
            }
            morphValues[bsCont.shapeIndex] = bsCont.GetValue();
        }
        // Flushes the last renderer's values, which the loop never adds. With no controllers this
        // is skipped and the array is empty.
        if (smrenderer != null) {
            Expression.MorphArray morphs = new Expression.MorphArray();
            morphs.meshRenderer = smrenderer;
            morphs.rendererName = smrenderer.gameObject.name;
            morphs.morphValues = morphValues;
            morphArray.Add(morphs);
        }
        expression.morphArray = morphArray.ToArray();

        return expression;
    }

    public void Add() {
        Expression expression = BuildExpression();
        manager.AddExpression(expression);

        // The new toggle becomes the last child, and sibling indices must keep matching manager
        // indices for later selections.
        GameObject newGo = Instantiate(expressionPrefab, container.transform);
        newGo.GetComponent<Toggle>().group = container;
        newGo.GetComponent<ExpressionButton>().editForm = this;
        newGo.GetComponentInChildren<Text>().text = expression.name;
        ResetForm();
    }

    public void Replace() {
        Expression expression = BuildExpression();

        // Only the selected toggle's label changes; its position, and so its index, stays the
        // same.
        var activeToggle = container.ActiveToggles().GetEnumerator();
        activeToggle.MoveNext();
        activeToggle.Current.GetComponentInChildren<Text>().text = expression.name;

        manager.ReplaceExpression(expression, currentlyEditedExpression);
        ResetForm();
    }

    public void Delete() {
        var activeToggle = container.ActiveToggles().GetEnumerator();
        activeToggle.MoveNext();
        // Once destroyed, the toggles after this one move up one sibling index.
        Destroy(activeToggle.Current.gameObject);
        manager.DeleteExpression(currentlyEditedExpression);
        ResetForm();
    }

    public void ResetForm() {
        nameField.text = string.Empty;
        timeField.text = "0";
        key = KeyCode.None;
        keyButtonText.text = "None";
        currentlyEditedExpression = -1;
        replaceButton.SetActive(false);
        deleteButton.SetActive(false);
        // Zeroes every blend shape weight on the avatar through the sliders.
        bsPanel.ResetSliders();
        // Clears the selection so the next click on any toggle reloads it.
        container.SetAllTogglesOff();
    }

    /// <summary>
    /// Leaving the panel clears the form and zeroes the avatar's blend shapes.
    /// </summary>
    void OnDisable() {
        ResetForm();
    }
}
