/*
 * Limits an InputField to 24 characters and, when editing ends, replaces its text with the value
 * reformatted by PlayfabIDTools.PlayfabIDWithDashes. Without an InputField, the component removes
 * itself and logs an error.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class FriendCodeInputFieldAutoEditor : MonoBehaviour
{
    private InputField inputField;
    [SerializeField]
    private TouchScreenKeyboardType defaultKeyboardType;
    void Start ()
    {
        inputField = gameObject.GetComponent<InputField>();
        if(inputField == null)
        {
            Destroy(this);
            Debug.LogError("FriendCodeInputFieldAutoEditor.cs - No InputField found. Constraints component removed.");
            return;
        }
        inputField.characterLimit = 24;
        inputField.onEndEdit.AddListener(OnEndEdit);
    }

    public void OnEndEdit(string value){
        inputField.text = PlayfabIDTools.PlayfabIDWithDashes(value);
    }
}
