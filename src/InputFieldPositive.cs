/*
 * Resets the attached InputField to "0" whenever Validate gets text that is not an
 * invariant-culture float, or is negative.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class InputFieldPositive : MonoBehaviour
{
    private InputField field;

    // Use this for initialization
    void Start()
    {
        field = GetComponent<InputField>();
    }

    public void Validate(string value)
    {
        float val = 0;
        if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out val) || val < 0)
            field.text = "0";
    }
}
