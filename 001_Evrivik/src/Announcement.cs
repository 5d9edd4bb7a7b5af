/*
 * Fills an announcement popup according to its serialized type string. For "VIP" it shows either a
 * subscribed message and sends an analytics event, or the subscription offer with its store price.
 * For "SP" it picks the first allowed progression pack and writes its contents and price into the
 * starter-pack texts. Start does all the filling once. The UI_ methods are button handlers that
 * close the view, open the shop's bundle category or forward a Facebook like. UI_GoTo_Shop falls
 * back to the pack Start found, so that fallback needs Start to have run.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Copper.Module.ViewManagerSystem;
using System.Collections.Generic;

public class Announcement : MonoBehaviour
{
    /// <summary>
    /// Compared by exact string with VIP and SP in Start. Any other value leaves every text as
    /// authored in the prefab.
    /// </summary>
    [SerializeField]
    private string announcementType;

    [SerializeField]
    private int announcementVersionNumber;

    [Space]
    [SerializeField]
    private Text motivation;

    [SerializeField]
    private Text price;

    [SerializeField]
    private GameObject goToShop;

    [SerializeField]
    private GameObject accept;

    [Space]
    [SerializeField]
    private StarterPackTimer starterPack;

    [SerializeField]
    private Text starterPackTitle;

    [SerializeField]
    private Text starterPackDescription;

    [SerializeField]
    private Text starterPackBadge;

    [SerializeField]
    private Text starterPackPrice;

    [SerializeField]
    private Text starterPackCoins;

    [SerializeField]
    private Text starterPackTickets;

    [SerializeField]
    private Text starterPackCards;

    /// <summary>
    /// Set by Start only in the SP case. It stays null for VIP, or when none of the ten progression
    /// slots is allowed, and then UI_GoTo_Shop has no fallback pack.
    /// </summary>
    private ShopPack progresstionShopPack;

	private static readonly string VIP = "VIP";
	private static readonly string StarterPack = "SP";
	/// <summary>
	/// Product id whose store-localized price replaces {0} in the VIP price text.
	/// </summary>
	private static readonly string SUBSCRIPTION_VIP_599 = "Subscription_VIP_599";
	private static readonly string view__season_vip_motivation__message = "view__season_vip_motivation__message";
	private static readonly string view__season_vip_motivation__message_subscribed = "view__season_vip_motivation__message_subscribed";
	private static readonly string view__season_vip_motivation__price = "view__season_vip_motivation__price";
	private static readonly string popup__advanced_offer__description = "popup__advanced_offer__description";

	public string GetAnnouncementType()
	{
		return this.announcementType;
	}

	public int GetAnnouncementVersionNumber()
	{
		return this.announcementVersionNumber;
	}

	private void Start()
	{
		if (this.announcementType == Announcement.VIP)
		{
			// Both the TranslatableText id and the current text are set to the same key, so the
			// component and the shown text agree.
			if (InAppPurchaseManager.Instance.isVIP)
			{
				this.motivation.GetComponent<TranslatableText>().LocalizedStringId = Announcement.view__season_vip_motivation__message_subscribed;
				this.motivation.text = Localization.Instance.GetLocalizedString(Announcement.view__season_vip_motivation__message_subscribed);
				this.price.gameObject.SetActive(false);
				this.goToShop.SetActive(false);
				this.accept.SetActive(true);
				// Only the subscribed branch sends this event, with the player level.
				// Non-subscribers see the offer without any event.
				AnalyticsWrapper.SendEvent(AnalyticsConstants.VIPPopupDisplayedEventName, new Dictionary<string, object>()
				{
					{ "vipPopupPlayerLevel", Account.Instance.PlayerLevel }
				});
			}
			else
			{
				this.motivation.GetComponent<TranslatableText>().LocalizedStringId = Announcement.view__season_vip_motivation__message;
				this.motivation.text = Localization.Instance.GetLocalizedString(Announcement.view__season_vip_motivation__message);
				// The localized price template is read first, and its {0} is then replaced by the
				// store price. A template using {1} or higher would make string.Format throw
				// FormatException.
				this.price.text = Localization.Instance.GetLocalizedString(Announcement.view__season_vip_motivation__price);
				this.price.text = string.Format(this.price.text, InAppPurchaseManager.Instance.GetLocalizedPrice(Announcement.SUBSCRIPTION_VIP_599));
				this.price.gameObject.SetActive(true);
				this.goToShop.SetActive(true);
				this.accept.SetActive(false);
			}
		}
		else if (this.announcementType == Announcement.StarterPack)
		{
			// Scans progression slots 0 to 9 in order, refreshing each before asking whether it is
			// allowed, and keeps the first allowed one. For example, if slots 0 and 1 are refused
			// and 2 is allowed, the pack Shop.CARD_PACK_PROGRESSION[2] is shown and slots 3 to 9
			// are not updated.
			for (int i = 0; i < 10; i++)
			{
				Shop.Instance.UpdateProgressionPack(i);
				if (Shop.Instance.IsProgressionPackAllowed(i))
				{
					this.progresstionShopPack = Shop.GetShopPackOfId(Shop.CARD_PACK_PROGRESSION[i]);
					break;
				}
			}

			if (this.progresstionShopPack != null)
			{
				ShopBannerData shopBannerData = Shop.GetShopBannerDataByShopPack(this.progresstionShopPack.identificationtName);
				// Without banner data for the pack nothing is filled, not even the timer or the
				// badge.
				if (shopBannerData != null)
				{
					Localization localization = Localization.Instance;
					this.starterPack.Initialize(this.progresstionShopPack);
					this.starterPackBadge.text = localization.GetLocalizedString(shopBannerData.badgeLocId);

					// The remaining texts are filled only for packs with both coins and tickets
					// above zero. Otherwise only the timer and badge are set, and the rest keep
					// their prefab values.
					if (this.progresstionShopPack != null && this.progresstionShopPack.articleAmountCoins > 0 && this.progresstionShopPack.articleAmountTickets > 0)
					{
						// Each text reference is optional. Unity's bool conversion on the
						// component skips it when it is unassigned or destroyed.
						if (this.starterPackCoins)
						{
							this.starterPackCoins.text = localization.StringFormatGameCurrency(this.progresstionShopPack.articleAmountCoins);
						}

						if (this.starterPackTickets)
						{
							this.starterPackTickets.text = localization.StringFormatGameCurrency(this.progresstionShopPack.articleAmountTickets);
						}

						if (this.starterPackCards && this.progresstionShopPack.articlePack != null && this.progresstionShopPack.articlePack != string.Empty)
						{
							CardPack pack = CardPack.GetCardPackOfPackId(this.progresstionShopPack.articlePack);
							if (pack != null)
							{
								float multiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(pack, -1);
								// The card count is pack.total times the level multiplier, rounded
								// up: 7 cards with a multiplier of 1.5 give 10.5, which shows as
								// 11.
								this.starterPackCards.text = localization.StringFormatGameCurrency(Mathf.CeilToInt(pack.total * multiplier));
							}
							else
							{
								this.starterPackCards.text = string.Empty;
							}							
						}

						if (this.starterPackPrice)
						{
							string localizedPrice = InAppPurchaseManager.Instance.GetLocalizedPrice(this.progresstionShopPack.identificationtName);
							// Uses the store's localized price when it is non-empty. Otherwise it
							// falls back to the pack's own price, formatted with a currency sign.
							this.starterPackPrice.text = localizedPrice.Length == 0 ? localization.StringFormatGameCurrencyWithSign(this.progresstionShopPack.price) : localizedPrice;
						}

						if (this.starterPackTitle)
						{
							this.starterPackTitle.text = localization.GetLocalizedString(this.progresstionShopPack.displayName);
						}

						if (this.starterPackDescription)
						{
							// The description template gets the localized pack name as {0}, the
							// same string shown in the title.
							this.starterPackDescription.text = string.Format(localization.GetLocalizedString(Announcement.popup__advanced_offer__description), localization.GetLocalizedString(this.progresstionShopPack.displayName));
						}
					}
				}
			}
		}
	}

    public void UI_Generic_Close_AnnouncementView_Function_Button()
    {
        ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ANNOUNCEMENT_VIEW, AnnouncementView.ViewCommand.CloseView);
    }

    public void UI_GoTo_Shop(string shopId)
    {
        ShopPack shopPack = Shop.GetShopPackOfId(shopId);
        // The pack looked up from shopId wins. The progression pack is used only when shopId
        // matches nothing, and if both are null, OpenShopUi receives null.
        if (shopPack == null && this.progresstionShopPack != null)
        {
            shopPack = this.progresstionShopPack;
        }

        // The announcement view is told GoToShop before the shop UI is opened.
        ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.ANNOUNCEMENT_VIEW, AnnouncementView.ViewCommand.GoToShop);
        Shop.Instance.OpenShopUi(Evrivik.RCTM.GeneratedEnums.ShopCategoryEnum.Bundle, shopPack);
    }

    public void UI_Facebook_LikeUs_Button()
    {
        SocialPlatformsManager.Instance.OnFacebookLikeButtonPressed();
    }
}
