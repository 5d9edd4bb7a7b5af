/*
 * Serializable banner description whose string fields come from data, with getters that turn each
 * stored hex color string into a Unity Color through UiTools, passing a fixed fallback color.
 */
using UnityEngine;

[System.Serializable]
public class ShopBannerData
{

	public string		identificationtName;
	public string		relatedShopItem;

	public string		titleLocId;
	public string		titleColorCode;
	public string		titleOutlineColorCode;
	public string		smallTitleLocId;
	public string		backgroundAsset;
	public string		backgroundSquareAsset;
	public string		backgroundColorCode;
	public string		backgroundVFX;
	public string		badgeLocId;
	public string		badgeAsset;
	public string		badgeTextColorCode;
	public string		badgeColorCode;
	public bool 		timer;

	/// <summary>
	/// Title and outline fallbacks are handed to UiTools.GetColorFromHexCode as the second
	/// argument; these two are the only non-white defaults.
	/// </summary>
	private static readonly Color	defaultTitleColorCode    		= new Color( 0.95f, 0.84f, 0.35f );
	private static readonly Color   defaultTitleOutlineColorCode 	= new Color( 0.77f, 0.47f, 0.01f );

	public string[]		entities;

	public ShopBannerData()
	{
	}

	public Color GetTitleColorCode()
	{
		return UiTools.GetColorFromHexCode( titleColorCode, defaultTitleColorCode );
	}

	public Color GetTitleOutlineColorCode()
	{
		return UiTools.GetColorFromHexCode( titleOutlineColorCode, defaultTitleOutlineColorCode );
	}

	/// <summary>
	/// Background, badge and badge text colors all pass Color.white as their fallback.
	/// </summary>
	public Color GetBackgroundColorCode()
	{
		return UiTools.GetColorFromHexCode( backgroundColorCode, Color.white );
	}

	public Color GetBadgeColorCode()
	{
		return UiTools.GetColorFromHexCode( badgeColorCode, Color.white );
	}

	public Color GetBadgeTextColorCode()
	{
		return UiTools.GetColorFromHexCode( badgeTextColorCode, Color.white );
	}

}
