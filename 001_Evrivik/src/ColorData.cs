/*
 * Card data with a hex color code; GetCardColor parses it, passing white as the fallback.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorData : BaseCardData
{
    public string colorCode;

    public Color GetCardColor()
    {
        return UiTools.GetColorFromHexCode(colorCode, Color.white);
    }
}
