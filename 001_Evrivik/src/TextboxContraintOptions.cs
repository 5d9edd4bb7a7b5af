/*
 * Restricts a Unity InputField to hexadecimal characters within a length limit by hooking its
 * per-character validation. Start caches the field, applies the serialized limit and registers
 * CheckCharAdded. If no InputField is found, the component removes itself instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class TextboxContraintOptions : MonoBehaviour
{
    private InputField inputField;
    [SerializeField] private TouchScreenKeyboardType defaultKeyboardType;
    /// <summary>
    /// As a byte this holds only 0 to 255. Start copies it to the field's characterLimit.
    /// </summary>
    [SerializeField] private byte characterNumberLimit = 16;

    private void Start()
    {
        inputField = gameObject.GetComponent<InputField>();

        if (inputField == null)
        {
            Destroy(this);
            Debug.LogError("TextBoxConstraintOptions.cs - No InputField found. Constraints component removed.");
            return;
        }

        inputField.characterLimit = characterNumberLimit;

        inputField.onValidateInput += CheckCharAdded;
    }

    public void OnInputFieldChange()
    {
        if (!IsHex(inputField.text))
        {
        }
    }

    private char CheckCharAdded(string input, int charIndex, char charToValidate)
    {
        // Returning '\0' makes the InputField drop the typed character. Digits, a to f and A to F
        // pass unchanged, so 'G' is dropped.
        if (input.Length > characterNumberLimit) return '\0';
        return IsHex(charToValidate) ? charToValidate : '\0';        
    }

    /// <summary>
    /// An empty sequence returns true, since no character fails the check.
    /// </summary>
    private bool IsHex(IEnumerable<char> chars)
    {
        foreach (var c in chars)
        {
            bool valid = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
            if (!valid)
                return false;
        }
        return true;
    }

    private bool IsHex(char charToValidate)
    {
        return (charToValidate >= '0' && charToValidate <= '9') || (charToValidate >= 'a' && charToValidate <= 'f') || (charToValidate >= 'A' && charToValidate <= 'F');
    }
}
