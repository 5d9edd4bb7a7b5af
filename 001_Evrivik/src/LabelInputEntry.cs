/*
 * A Unity UI entry that pairs a text label with an input field and a second text showing the value
 * in effect. Initialize fills the label and the field, and Value parses the field text on every
 * read.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// a label and an input field for the settings debug panel.
/// </summary>
public class LabelInputEntry : MonoBehaviour
{
    #region public variables
    /// <summary>
    /// float.Parse throws on empty or non-numeric text and uses the current culture's decimal
    /// separator.
    /// </summary>
    public float Value { get { return float.Parse(value.text.ToString()); } }//returns the value in the input field
    public string Label { get { return label.text.ToString(); } }//returns the Label text
    public string RealValue
    {
        get { return realValue.text.ToString(); } 
        set { realValue.text = value; } 
    }//helper to know which value is active (debug)

    #endregion

    #region private variables
    [SerializeField]
    private Text label;
    [SerializeField]
    private InputField value;
    [SerializeField]
    private Text realValue;

    #endregion

    #region public functions
    /// <summary>
    /// Assigns the label text and input value
    /// </summary>
    /// <param name="name">label text</param>
    /// <param name="initialValue">input text</param>
    public void Initialize(string name, float initialValue)
    {
        label.text = name;
        // The current culture is used here as well, so the text matches what Value parses.
        this.value.text = initialValue.ToString();
    }
    #endregion

}
