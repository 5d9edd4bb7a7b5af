using UnityEngine;
using UnityEngine.UI;

public class PositiveIntegersInputField : MonoBehaviour
{
    InputField inputField;

    void Start()
    {
        inputField = GetComponent<InputField>();

        // These are pretty self-explanatory, and can be set in inspector as well, which would eliminate the need for these 3 lines
        inputField.contentType = InputField.ContentType.IntegerNumber;
        // Standard input shows the typed text. NumberPad sets only the touch keyboard layout, so
        // hardware keyboards still rely on the validation below.
        inputField.inputType = InputField.InputType.Standard;
        inputField.keyboardType = TouchScreenKeyboardType.NumberPad;

        // This assigns the InputField onValidateInput callback to the function ValidateInput defined below, through a delegate
        inputField.onValidateInput += ValidateInput;
    }

    /// <summary>
    /// Accepts only the ASCII digits 0 to 9, so '-', '+' and other numeric characters are refused.
    /// Leading zeros are still allowed, and "0" alone passes, so the value can be zero.
    /// </summary>
    public char ValidateInput(string text, int charIndex, char addedChar)
    {
        if (addedChar == '0' ||
            addedChar == '1' ||
            addedChar == '2' ||
            addedChar == '3' ||
            addedChar == '4' ||
            addedChar == '5' ||
            addedChar == '6' ||
            addedChar == '7' ||
            addedChar == '8' ||
            addedChar == '9')
        {
            // A char is returned if the char should be allowed to be added to string
            return addedChar;
        }
        else
        {
            // Null char is returned if the char should not be allowed to be added
            return '\0';
        }
    }
}
