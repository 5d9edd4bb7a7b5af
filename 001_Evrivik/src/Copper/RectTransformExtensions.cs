using UnityEngine;

/// <summary>
/// Width and height of a RectTransform, read from and written to its rect.
/// </summary>
public static class RectTransformExtensions
{
	public static float GetWidth(this RectTransform rectTransform)
	{
		return rectTransform.rect.width;
	}

	public static float GetHeight(this RectTransform rectTransform)
	{
		return rectTransform.rect.height;
	}

	public static void SetWidth(this RectTransform rectTransform, float width)
	{
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	public static void SetHeight(this RectTransform rectTransform, float height)
	{
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}
}
