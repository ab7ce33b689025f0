/*
 * Pairs an input field with a stored default value that can be displayed and loaded back into the
 * field.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigValue : MonoBehaviour
{
    public InputField input;
    public Button defaultButton;
    public Text defaultValueText;
    private float defaultValue;

    public void SetDefaultValue(float defaultValue)
    {
        this.defaultValue = defaultValue;
        defaultValueText.text = defaultValue.ToString();
    }

    public void LoadDefaultValue()
    {
        input.text = defaultValue.ToString();
    }

    public float GetValue()
    {
        // float.Parse throws FormatException on empty or non-numeric text.
        return float.Parse(input.text);
    }

    public void LoadValue(float value)
    {
        input.text = value.ToString();
    }
}
