/*
 * A BasicUIBubble subclass that adds a Text field for its message.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextUIBubble : BasicUIBubble
{
    [SerializeField]
    public Text message;
}
