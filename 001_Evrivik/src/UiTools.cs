/*
 * Static UI helpers: one sets the alpha of Text and Image colors, the other parses a hex color
 * string with Unity's ColorUtility.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiTools : MonoBehaviour
{

    public static void SetAlphaRecursively(Transform t, float a)
    {
        Text text = t.GetComponent<Text>();
        if (text != null)
        {
            text.color = new Color(text.color.r, text.color.g, text.color.b, a);
        }
        Image image = t.GetComponent<Image>();
        if (image != null)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, a);
        }

        // Only this transform and its direct children are changed; grandchildren are not visited.
        for (int i = 0; i < t.childCount; i++)
        {
            Transform tc = t.GetChild(i);
            Text textC = tc.GetComponent<Text>();
            if (textC != null)
            {
                textC.color = new Color(textC.color.r, textC.color.g, textC.color.b, a);
            }
            Image imageC = tc.GetComponent<Image>();
            if (imageC != null)
            {
                imageC.color = new Color(imageC.color.r, imageC.color.g, imageC.color.b, a);
            }

        }
    }

    private static readonly string SHARP = "#";
    public static Color GetColorFromHexCode(string hexCode, Color defaultColor)
    {
        Color messageColor = defaultColor;
        // Null or empty input returns defaultColor unchanged.
        if (hexCode != null && hexCode != string.Empty)
        {
            // A missing leading # is added, so "ff0000" and "#ff0000" are parsed the same way.
            if (!hexCode.StartsWith(SHARP))
            {
                ColorUtility.TryParseHtmlString(SHARP + hexCode, out messageColor);
            }
            else
            {
                ColorUtility.TryParseHtmlString(hexCode, out messageColor);
            }
        }

        return messageColor;
    }

}
