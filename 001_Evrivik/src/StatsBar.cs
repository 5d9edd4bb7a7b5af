/*
 * One stat row: a label localized from a key, a value text set as given, and SetExtra restyling
 * both texts, the background and sparkle effects.
 */
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

public class StatsBar : MonoBehaviour
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text statName;

	[SerializeField]
	private Text statValue;

	[Space]
	[SerializeField]
	private StatTooltip tooltip;

	[Space]
	[SerializeField]
	public Image backgroundImage;

	[SerializeField]
	private GameObject sparkleLeft;

	[SerializeField]
	private GameObject sparkleRight;

	public Image buttonBackgroung;

	public StatTooltip Tooltip => tooltip;

	public void SetStatName(string statName)
	{
		// The argument is a localization key, not display text.
		this.statName.text = Localization.Instance.GetLocalizedString(statName);
	}

	public void SetStatValue(string statValue)
	{
		this.statValue.text = statValue;
	}

	/// <summary>
	/// The background and sparkles are optional and null-checked; the sparkles show only when isVIP
	/// is true.
	/// </summary>
	public void SetExtra(bool isVIP, Color textColor, Sprite backGround, Color backgroundColor)
	{
		statName.color = textColor;
		statValue.color = textColor;
		if (backgroundImage != null)
		{
			backgroundImage.sprite = backGround;
			backgroundImage.color = backgroundColor;
		}
		if (sparkleLeft != null)
		{
			sparkleLeft.SetActive(isVIP);
		}
		if (sparkleRight != null)
		{
			sparkleRight.SetActive(isVIP);
		}
	}
}
