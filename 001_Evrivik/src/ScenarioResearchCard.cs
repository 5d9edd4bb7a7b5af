/*
 * Fills one card of the research picker from the database entry at researchIndex: localized title,
 * icon, cost, duration and the number of cards the pack grants. Pressing the card's button starts
 * that research. The owning ScenarioResearchView supplies the sprites and is closed once the
 * manager accepts the research. A card whose index lies past the end of the database hides itself,
 * so a view can hold more cards than there are entries.
 */
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;

public class ScenarioResearchCard : MonoBehaviour
{
	[SerializeField] private Text title;
	[SerializeField] private Image vipIcon;
	[SerializeField] private Image vipBack;
	[SerializeField] private Image icon;
	[SerializeField] private Text description;
	[SerializeField] private Text amount;
	[SerializeField] private Text time;
	[SerializeField] private Button button;
	[SerializeField] private Text buttonText;
	[SerializeField] private Image buttonCoin;
	[SerializeField] private Image buttonTicket;
	[SerializeField] private Text buttonCost;

	private static readonly string view__scenario__research__button_start = "view__marketing_hud__start_for";
	private static readonly string shop_button__cards = "shop_button__cards";

	public ScenarioResearchView scenarioResearchView;
	public int researchIndex;

	// Use this for initialization
	void Start()
	{
		// An index equal to or beyond Count has no entry, so the card disables itself before
		// reading any data.
		if (researchIndex >= ScenarioResearchManager.researchDatabase.Count)
		{
			gameObject.SetActive(false);
			return;
		}

		Localization localization = Localization.Instance;

		ScenarioResearchTable scenarioResearchDatabase = ScenarioResearchManager.researchDatabase[researchIndex];
		title.text = localization.GetLocalizedString(scenarioResearchDatabase.title);
		description.text = string.Empty;
		for (int i = 0, count = scenarioResearchView.sprites.Length; i < count; i++)
		{
			Sprite sprite = scenarioResearchView.sprites[i];
			// Null slots are skipped. With no name match the icon keeps its existing sprite.
			if (null != sprite && sprite.name == scenarioResearchDatabase.image)
			{
				icon.sprite = sprite;
				break;
			}
		}

		buttonText.text = localization.GetLocalizedString(view__scenario__research__button_start);
		// A positive ticket cost takes precedence over coins, and only the matching currency icon
		// is shown.
		if (scenarioResearchDatabase.ticket > 0)
		{
			buttonCost.text = localization.StringFormatGameCurrency(scenarioResearchDatabase.ticket, false);
			buttonCoin.gameObject.SetActive(false);
			buttonTicket.gameObject.SetActive(true);
		}
		else
		{
			buttonCost.text = localization.StringFormatGameCurrency(scenarioResearchDatabase.coin, false);
			buttonCoin.gameObject.SetActive(true);
			buttonTicket.gameObject.SetActive(false);
		}

		if (InAppPurchaseManager.Instance.isVIP)
		{
			vipIcon.gameObject.SetActive(true);
			vipBack.gameObject.SetActive(true);
			// VIP players see the duration minus VIPTimeReduced minutes: an entry of 120 with a
			// reduction of 30 shows 90 minutes.
			time.text = localization.StringFormatMinutes(scenarioResearchDatabase.duration - ScenarioResearchManager.researchParamDatabase.VIPTimeReduced
				, false, false);
		}
		else
		{
			vipIcon.gameObject.SetActive(false);
			vipBack.gameObject.SetActive(false);
			time.text = localization.StringFormatMinutes(scenarioResearchDatabase.duration, false, false);
		}

		CardPack pack = CardPack.GetCardPackOfPackId(scenarioResearchDatabase.cardPackId);
		if (pack != null)
		{
			float multiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(pack);
			// Rounded up, so a pack total of 10 with a multiplier of 1.25 shows 13 cards. When no
			// pack is found, the amount text is left unchanged.
			int amountCards = Mathf.CeilToInt(pack.total * multiplier);
			amount.text = localization.StringFormatGameCurrency(amountCards, false) + " " + localization.GetLocalizedString(shop_button__cards);
		}
	}

	// UI Click event
	public void UI_Research()
	{
		// The view stays open when Research returns false.
		if (ScenarioResearchManager.Instance.Research(researchIndex))
		{
			scenarioResearchView.UI_CloseView();
		}
	}
}
