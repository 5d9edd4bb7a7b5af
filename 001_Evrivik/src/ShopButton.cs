/*
 * Shows one shop offer on a Unity UI button and runs its purchase. Refresh reads the assigned
 * shopPack and fills the name, amount, image, badge, sticker and price through the Set* methods.
 * Each Set* method only enables the widgets it fills, after Reset has hidden them all.
 * ConfirmPurchaseUI opens the offer wall, a VIP notice, or a confirmation dialog whose buttons
 * route to ApplyPurchase and CancelPurchase. ApplyPurchase spends coins or tickets directly, or
 * starts a store purchase and waits on OnPurchaseSuccess. Every successful path ends in
 * AddPurchasedPack, which hands shopPack, cardPack and earlyPack to Shop.GivePack.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;
using Evrivik.RCTM.Cardulum;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Views;
using Copper.Utils;

/// <summary>
/// The serialized widgets are wired in the inspector; a caller sets shopPack, and optionally
/// shopView, before calling Refresh or ConfirmPurchaseUI.
/// </summary>
public class ShopButton : MonoBehaviour
{
	private static readonly string SPACE = " ";
	private static readonly string MINUS = "-";
	/// <summary>
	/// Joins article names in the bundle amount label, giving for example the localized "cards +
	/// coins + tickets".
	/// </summary>
	private static readonly string PLUS = " + ";
	
	/// <summary>
	/// Card packs with these ids count the included color cards instead of using total times the
	/// level multiplier.
	/// </summary>
	private static readonly string PACK_COLORS     = "Pack_Colors";
	private static readonly string PACK_COLORS_50OFF = "Pack_Colors_50Off";
	
	/// <summary>
	/// Localization keys, passed to Localization.GetLocalizedString rather than shown directly.
	/// </summary>
	private static readonly string shop_button__cards =  "shop_button__cards";
	private static readonly string shop_button__coins = "shop_button__coins";
	private static readonly string shop_button__tickets = "shop_button__tickets";
	private static readonly string shop_button__hearts = "shop_button__hearts";
	private static readonly string shop_button__fame = "shop_button__fame";
	private static readonly string shop_button__confirm_purchase_message = "shop_button__confirm_purchase_message";
	private static readonly string shop_button__confirm_purchase_title = "shop_button__confirm_purchase_title";
	private static readonly string shop_button__button__confirm_purchase = "shop_button__button__confirm_purchase";
	private static readonly string shop_button__confirm_purchase__card_pack__main = "shop_button__confirm_purchase__card_pack__main";
	
	/// <summary>
	/// A shopPack with this identification name opens the offer wall instead of a purchase dialog.
	/// </summary>
	private static readonly string Offer_Wall = "Offer_Wall";
	
	/// <summary>
	/// Two-decimal format, used only when SetPriceAmount receives float prices.
	/// </summary>
	private static readonly string ZERO_FORMAT = "0.00";
	private static readonly string DOLLAR = "$ ";
	/// <summary>
	/// A formatted card-pack label that still holds this brace is left out of the dialog message.
	/// </summary>
	private static readonly string ACCOLADE = "{";
	private static readonly string ENTER = "\n";
	
	private static readonly string ironsource__card__message = "ironsource__card__message";
	
	private static readonly string TapjoyOfferWall = "TapjoyOfferWall";
	
	/// <summary>
	/// Key names for the analytics event dictionaries sent on look, click and purchase.
	/// </summary>
	private static readonly string purchaseProductID = "purchaseProductID";
	private static readonly string purchaseLookProductID = "purchaseLookProductID";
	private static readonly string purchaseLookParkContext = "purchaseLookParkContext";
	private static readonly string purchaseCurrency = "purchaseCurrency";
	private static readonly string purchasePrice = "purchasePrice";
	private static readonly string purchasePlayerLevel = "purchasePlayerLevel";
	private static readonly string purchaseParkContext = "purchaseParkContext";
	private static readonly string purchaseClickAnswer = "purchaseClickAnswer";
	private static readonly string purchaseClickParkContext = "purchaseClickParkContext";
	private static readonly string purchaseClickProductID = "purchaseClickProductID";
	private static readonly string purchaseClickPlayerLevel = "purchaseClickPlayerLevel";
	private static readonly string Yes = "Yes";
	private static readonly string No = "No";
	
	/// <summary>
	/// Both VIP subscription ids get the yellow background, a desaturated image once VIP is active,
	/// a separate dialog view and a notice instead of a second purchase.
	/// </summary>
	private static readonly string Subscription_VIP = "Subscription_VIP";
	private static readonly string Subscription_VIP_599 = "Subscription_VIP_599";
	
	private static readonly string shop_promo__card__vip__active = "shop_promo__card__vip__active";
	private static readonly string shop_button__error_VIP = "shop_button__error_VIP";
	private static readonly string subscription__vip = "subscription__vip";
	private static readonly string generic__ok = "generic__ok";
	
	//===>>> DATA
	
	[SerializeField]
	private Image background;
	[SerializeField]
	private Text nameLabel;
	[SerializeField]
	private Image image;
	[SerializeField]
	private Image badge;
	[SerializeField]
	private Text badgeLabel;
	/// <summary>
	/// Optional red badge, used for badges that start with a minus; Reset and SetBadge check it
	/// before use.
	/// </summary>
	[SerializeField]
	private Image badgeRed;
	[SerializeField]
	private Text badgeRedLabel;
	[SerializeField]
	private Image sticker;
	[SerializeField]
	private Text stickerLabel;
	/// <summary>
	/// Optional; Reset and Refresh skip it when it is not assigned.
	/// </summary>
	[SerializeField]
	private GameObject popularBadge;
	[SerializeField]
	private Image popularBadgeImage;
	[SerializeField]
	private Text popularBadgeLabel;
	[SerializeField]
	private Text amountLabel;
	[SerializeField]
	private Text priceLabel;
	[SerializeField]
	private Image priceIcon;
	/// <summary>
	/// The past-price label, icon and stroke together show a struck-through earlier price.
	/// </summary>
	[SerializeField]
	private Text pricePastLabel;
	[SerializeField]
	private Image pricePastIcon;
	[SerializeField]
	private Image pricePastStroke;
	[SerializeField]
	private Sprite coinSprite;
	[SerializeField]
	private Sprite ticketSprite;
	[SerializeField]
	private Sprite packSprite;

	/// <summary>
	/// Refresh picks yellow for the VIP subscriptions and blue for every other pack.
	/// </summary>
	[SerializeField]
	private Sprite blueBackSprite;
	[SerializeField]
	private Sprite yellowBackSprite;

	/// <summary>
	/// Applied to the image only while the player already holds VIP and the pack is a VIP
	/// subscription.
	/// </summary>
	[SerializeField]
	private Material desaturateMaterial;

	/// <summary>
	/// Dereferenced without a null check by ConfirmPurchaseUI, ApplyPurchase, SetPriceMoney and
	/// OnPurchaseSuccess.
	/// </summary>
	[NonSerialized]
	public ShopPack shopPack;
	/// <summary>
	/// The card pack resolved from shopPack.articlePack; set by SetAmount or ConfirmPurchaseUI and
	/// passed to Shop.GivePack.
	/// </summary>
	[NonSerialized]
	public CardPack cardPack;
	/// <summary>
	/// Generated from cardPack each time the confirmation dialog opens, so delivery uses the
	/// contents fixed at that moment.
	/// </summary>
	[NonSerialized]
	public CardPack earlyPack;
	/// <summary>
	/// Optional; loses focus while the dialog is open and regains it after accept or cancel; also
	/// handed to PurchaseItem and GivePack.
	/// </summary>
	[NonSerialized]
	public ShopView shopView;
	
	/// <summary>
	/// Blocks a second store purchase; cleared only when OnPurchaseSuccess receives the matching
	/// product id.
	/// </summary>
	private bool IsWaitingForPurchaseAnswer = false;
	
	/// <summary>
	/// When true, SetPriceMoney shows the price even for an active VIP subscription.
	/// </summary>
	public bool IsInPromo = false;

	//===>>> MAIN 

	private void Awake()
	{
		// Hides every optional widget so only what the Set* methods fill becomes visible.
		Reset();
	}

	/// <summary>
	/// Unity also invokes a method named Reset in the editor when the component is added or reset;
	/// only enabled flags change, texts and sprites keep their values.
	/// </summary>
	private void Reset()
	{
		nameLabel.enabled = false;
		image.enabled = false;
		badge.enabled = false;
		badgeLabel.enabled = false;
		if (badgeRed)
		{
			badgeRed.enabled = false;
		}
		if (badgeRedLabel)
		{
			badgeRedLabel.enabled = false;
		}
		sticker.enabled = false;
		stickerLabel.enabled = false;
		if (popularBadge)
		{
			popularBadge.SetActive(false);
		}
		amountLabel.enabled = false;
		priceLabel.enabled = false;
		priceIcon.enabled = false;
		pricePastLabel.enabled = false;
		pricePastIcon.enabled = false;
		pricePastStroke.enabled = false;
	}

	//===>>> GAMEPLAY
	public void Refresh(bool shouldHidePrice = false)
	{
		// Nothing is hidden first, so widgets enabled by an earlier Refresh on this button stay
		// on.
		if (shopPack != null)
		{
			if (background)
			{
				if (shopPack.identificationtName == Subscription_VIP || shopPack.identificationtName == Subscription_VIP_599)
				{
					background.sprite = yellowBackSprite;
				}
				else
				{
					background.sprite = blueBackSprite;
				}
			}

			SetName(Localization.Instance.GetLocalizedString(shopPack.displayName));

			ulong amount;
			// The article amount goes to SetAmount, which may still replace it with a card count
			// or a bundle label.
			shopPack.GetArticleAmount(out amount);
			SetAmount(shopPack.shopCategory, amount);
			SetImage(shopPack.displayedImage);
			SetBadge(shopPack.badge);
			SetSticker(shopPack.sticker, shopPack.stickerColor);

			if (popularBadge)
			{
				popularBadge.SetActive(shopPack.popularBadge);
			}
			
			// With shouldHidePrice the price widgets keep whatever state they already had.
			if (!shouldHidePrice)
			{
				switch (shopPack.priceType)
				{
				case CurrencyTypeEnum.Coin:
					// Coin and ticket prices are truncated to int before display.
					SetPriceCoin((int)shopPack.price, (int)shopPack.pastPrice);
					break;
				
				case CurrencyTypeEnum.Ticket:
					SetPriceTicket((int)shopPack.price, (int)shopPack.pastPrice);
					break;
				
				case CurrencyTypeEnum.Dollar:
					// The store-localized price comes first; an empty result falls back to
					// shopPack.price formatted with the game's currency sign.
					string localizedPrice = InAppPurchaseManager.Instance.GetLocalizedPrice(shopPack.identificationtName);
					if (localizedPrice.Length == 0)
					{
						localizedPrice = Localization.Instance.StringFormatGameCurrencyWithSign(shopPack.price);
					}
					
					string localizedPastPrice = string.Empty;
					// A past price is shown only when parentPack names another product, whose
					// store price appears struck through; otherwise it stays empty and
					// SetPriceMoney hides it.
					if (shopPack.parentPack.Length > 0)
					{
						localizedPastPrice = InAppPurchaseManager.Instance.GetLocalizedPrice(shopPack.parentPack);
						if (localizedPastPrice.Length == 0)
						{
							localizedPastPrice = Localization.Instance.StringFormatGameCurrencyWithSign(shopPack.pastPrice);
						}
					}
					
					SetPriceMoney(localizedPrice, localizedPastPrice);
					break;
					
				case CurrencyTypeEnum.None:
					// Packs with no currency show the localized free-offer message instead of a
					// price.
					SetPriceFree();
					break;
				}
			}
		}
	}
	
	public void SetName(string name)
	{
		nameLabel.text = name;
		nameLabel.enabled = true;
	}
	
	public void SetCoin(ulong amount)
	{
		// SetCoin, SetTicket and SetPack suit callers without a pack, but SetAmount still consults
		// shopPack if one is set.
		SetAmount(ShopCategoryEnum.Coins, amount);
		SetImage(coinSprite);
	}
	
	public void SetTicket(int amount)
	{
		SetAmount(ShopCategoryEnum.Tickets, (ulong)amount);
		SetImage(ticketSprite);
	}

	public void SetPack(int amount = 1)
	{
		SetAmount(ShopCategoryEnum.CardsPack, (ulong)amount);
		SetImage(packSprite);
	}

	public void SetAmount(ShopCategoryEnum category, ulong amount = 1)
	{
		// Works in three stages: a multi-article bundle label, a per-category count label, then a
		// card-pack count; a final check hides the label when there is nothing to show.
		StringBuilder builder = new StringBuilder();
		
		// Only when cards, coins and tickets are all present: the label lists the article names
		// without numbers and returns early.
		if (shopPack != null && shopPack.articlePack != string.Empty && shopPack.articleAmountCoins > 0 && shopPack.articleAmountTickets > 0)
		{
			if (shopPack.articlePack != string.Empty)
			{
				builder.Append(Localization.Instance.GetLocalizedString(shop_button__cards));
			}

			if (shopPack.articleAmountCoins > 0)
			{
				if (builder.Length > 0)
				{
					builder.Append(PLUS);
				}
				
				builder.Append(Localization.Instance.GetLocalizedString(shop_button__coins));
			}

			if (shopPack.articleAmountTickets > 0)
			{
				if (builder.Length > 0)
				{
					builder.Append(PLUS);
				}
				
				builder.Append(Localization.Instance.GetLocalizedString(shop_button__tickets));
			}
			
			amountLabel.text = builder.ToString();
			amountLabel.enabled = true;
			
			return;
		}
		
		// For these four categories the text is the formatted amount, a space and the localized
		// name, for example 1500 coins giving the formatted 1500 followed by the coins word; other
		// categories keep the old text.
		if (category == ShopCategoryEnum.Coins)
		{
			builder.Length = 0;
			builder.Append(Localization.Instance.StringFormatGameCurrency(amount, false));
			builder.Append(SPACE);
			builder.Append(Localization.Instance.GetLocalizedString(shop_button__coins));
			amountLabel.text = builder.ToString();
		}
		else if (category == ShopCategoryEnum.Tickets)
		{
			builder.Length = 0;
			builder.Append(Localization.Instance.StringFormatGameCurrency(amount, false));
			builder.Append(SPACE);
			builder.Append(Localization.Instance.GetLocalizedString(shop_button__tickets));
			amountLabel.text = builder.ToString();
		}
		else if (category == ShopCategoryEnum.Hearts)
		{
			builder.Length = 0;
			builder.Append(Localization.Instance.StringFormatGameCurrency(amount, false));
			builder.Append(SPACE);
			builder.Append(Localization.Instance.GetLocalizedString(shop_button__hearts));
			amountLabel.text = builder.ToString();
		}
		else if (category == ShopCategoryEnum.Fame)
		{
			builder.Length = 0;
			builder.Append(Localization.Instance.StringFormatGameCurrency(amount, false));
			builder.Append(SPACE);
			builder.Append(Localization.Instance.GetLocalizedString(shop_button__fame));
			amountLabel.text = builder.ToString();
		}
		
		// Applies when the pack holds cards and no coins, tickets, hearts or fame; the text
		// becomes the card count.
		if (shopPack != null && shopPack.articlePack != string.Empty && shopPack.articleAmountCoins <= 0 && shopPack.articleAmountTickets <= 0 && shopPack.articleAmountHearts <= 0 && shopPack.articleAmountFame <= 0)
		{
			if (shopPack.articlePack != string.Empty)
			{
				CardPack biasedCardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
				if (biasedCardPack == null)
				{
					// An unknown pack id falls back to a random Reward pack, so the shown count
					// can come from a different pack.
					biasedCardPack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
				}
				
				if (biasedCardPack != null)
				{
					// Cached so ConfirmPurchaseUI and delivery reuse the same pack.
					cardPack = biasedCardPack;

					float multiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack, -1);
					// Rounded up: a total of 10 with a multiplier of 1.25 gives 12.5, shown as 13.
					int cardPackAmount = Mathf.CeilToInt(biasedCardPack.total * multiplier);
					
					// Color packs count the ColorDatabase entries that IsInclude accepts for this
					// pack; a null database gives 0.
					if (biasedCardPack.identificationName == PACK_COLORS || biasedCardPack.identificationName == PACK_COLORS_50OFF)
					{
						var cards = new List<BaseCardData>();
						if (CardDatabase.ColorDatabase != null)
						{
							for (int cardIndex = 0, cardCount = CardDatabase.ColorDatabase.Count; cardIndex < cardCount; cardIndex++)
							{
								var cardData = CardDatabase.ColorDatabase[cardIndex];
								// Skip if not IsInclude
								if (!CardDatabase.IsInclude(cardData, biasedCardPack))
								{
									continue;
								}
								cards.Add(cardData);
							}
						}
						cardPackAmount = cards.Count;
					}
					
					builder.Length = 0;
					builder.Append(cardPackAmount.ToString());
					builder.Append(SPACE);
					builder.Append(Localization.Instance.GetLocalizedString(shop_button__cards));
					amountLabel.text = builder.ToString();
					amountLabel.enabled = true;
				}
			}
		}
		else
		{
			// When a card-only pack resolves to no card pack, this branch is skipped and the label
			// keeps its earlier enabled state.
			amountLabel.enabled = true;
		}
		
		// Hidden for a zero amount without a pack, a zero amount on a non-bundle without cards, or
		// a bundle with no articles at all.
		if (((amount == 0 && shopPack == null)
		     || (amount == 0 && shopPack != null && shopPack.shopCategory != ShopCategoryEnum.Bundle && shopPack.articlePack == string.Empty)
		    || (shopPack != null && shopPack.shopCategory == ShopCategoryEnum.Bundle && shopPack.articlePack == string.Empty && shopPack.articleAmountCoins <= 0 && shopPack.articleAmountTickets <= 0 && shopPack.articleAmountHearts <= 0 && shopPack.articleAmountFame <= 0 )))
		{
			amountLabel.enabled = false;
		}
	}

	public void SetImage(string spritePath)
	{
		// Resources.Load returns null for a missing path, and then the previous image stays.
		Sprite sprite = Resources.Load<Sprite>(spritePath);
		if (sprite != null)
		{
			SetImage(sprite);
		}
	}

	public void SetImage(Sprite sprite)
	{
		// A null sprite is ignored, leaving the image as it was.
		if (sprite)
		{
			image.sprite = sprite;

			if (shopPack != null && (shopPack.identificationtName == Subscription_VIP || shopPack.identificationtName == Subscription_VIP_599) && InAppPurchaseManager.Instance.isVIP)
			{
				image.material = desaturateMaterial;
			}
			else
			{
				image.material = null;
			}

			image.enabled = true;
		}
	}

	/// <summary>
	/// Badge text is shown as given, not localized; an empty name changes nothing.
	/// </summary>
	public void SetBadge(string name)
	{
		if (name != string.Empty)
		{
			// A badge starting with a minus after leading spaces, such as " -50%", uses the red
			// badge when both red widgets are assigned.
			if (badgeRed && badgeRedLabel && name.TrimStart().StartsWith(MINUS))
			{				
				badgeRedLabel.text = name;
				badgeRedLabel.enabled = true;

				badgeRed.enabled = true;
			}
			else
			{
				badgeLabel.text = name;
				badgeLabel.enabled = true;
				
				badge.enabled = true;
			}
		}
	}

	public void SetSticker(string name, string hexcolor)
	{
		// An unparsable hex code falls back to blue.
		var color = UiTools.GetColorFromHexCode(hexcolor, Color.blue);
	
		SetSticker(name, color);
	}

	public void SetSticker(string name, Color color)
	{
		if (name != string.Empty)
		{
			// The sticker name is a localization key, unlike the badge text.
			stickerLabel.text = Localization.Instance.GetLocalizedString(name);
			stickerLabel.enabled = true;

			sticker.color = color;
			sticker.enabled = true;
		}
	}
	
	public void SetPriceCoin(int price, int pastPrice = 0)
	{
		SetPriceAmount(price, pastPrice, coinSprite);
	}
	
	public void SetPriceTicket(int price, int pastPrice = 0)
	{
		SetPriceAmount(price, pastPrice, ticketSprite);
	}
	
	/// <summary>
	/// Any non-empty pastPrice, including the default "0", is shown struck through; the price icon
	/// is never touched here.
	/// </summary>
	public void SetPriceMoney(string price, string pastPrice = "0")
	{
        if (!IsInPromo)
        {
            if (shopPack.identificationtName == Subscription_VIP || shopPack.identificationtName == Subscription_VIP_599)
            {
                // Outside a promo, an already active VIP subscription shows the active label in
                // place of a price and hides the past price.
                if (InAppPurchaseManager.Instance.isVIP)
                {
                    priceLabel.text = Localization.Instance.GetLocalizedString(shop_promo__card__vip__active);
                    priceLabel.enabled = true;

                    pricePastLabel.enabled = false;
                    pricePastStroke.enabled = false;

                    return;
                }
            }
        }
		
		priceLabel.text = price;
		priceLabel.enabled = true;

		if (pastPrice != string.Empty)
		{
			pricePastLabel.text = pastPrice;
			pricePastLabel.enabled = true;
			pricePastStroke.enabled = true;
		}
		else
		{
			pricePastLabel.enabled = false;
			pricePastStroke.enabled = false;
		}
	}
	
	public void SetPriceFree()
	{
		// Only the label changes; icons and past-price widgets keep their state.
		priceLabel.text = Localization.Instance.GetLocalizedString(ironsource__card__message);
		priceLabel.enabled = true;
	}

	/// <summary>
	/// T is unboxed as float or int; callers here pass int, and any other type would throw
	/// InvalidCastException on the unbox.
	/// </summary>
	private void SetPriceAmount<T>(T price, T pastPrice, Sprite sprite = null)
	{
		int priceInt;
		float priceFloat;
		if (price is float)      
		{
			priceFloat   = (float)((object)price);
			priceInt     = (int)priceFloat;
		}
		else
		{
			priceInt     = (int)((object)price);
			priceFloat   = (float)priceInt;
		}
		
		int pastPriceInt;
		float pastPriceFloat;
		if (price is float)      
		{
			pastPriceFloat   = (float)((object)pastPrice);
			pastPriceInt     = (int)pastPriceFloat;
		}
		else
		{
			pastPriceInt     = (int)((object)pastPrice);
			pastPriceFloat   = (float)pastPriceInt;
		}
		
		if (price is float)      
		{
			priceLabel.text = priceFloat.ToString(ZERO_FORMAT);
		}
		else
		{
			priceLabel.text = priceInt.ToString();
		}
		priceLabel.enabled = true;

		// With a sprite the currency icon is shown; without one the text gets a dollar prefix
		// instead.
		if (sprite)
		{
			priceIcon.sprite = sprite;
			priceIcon.enabled = true;
		}
		else
		{
			priceLabel.text = DOLLAR + priceLabel.text;
		}
			
		// The past price appears only when positive and different: price 80 with past 100 shows
		// "100" struck through, while past 0 or equal to price leaves those widgets as they were.
		if (pastPriceFloat > 0 && priceFloat != pastPriceFloat)
		{
			if (pastPrice is float)
			{
				pricePastLabel.text = pastPriceFloat.ToString(ZERO_FORMAT);
			}
			else
			{
				pricePastLabel.text = pastPriceInt.ToString();
			}
			pricePastLabel.enabled = true;
			pricePastStroke.enabled = true;
			
			if (sprite)
			{
				pricePastIcon.sprite = sprite;
				pricePastIcon.enabled = true;
			}
			else
			{
				pricePastLabel.text = DOLLAR + pricePastLabel.text;
			}
		}
	}
	
	public void ConfirmPurchaseUI()
	{
		// The offer wall bypasses the dialog, focus change and all checks below.
		if (shopPack.identificationtName == Offer_Wall)
		{
			OpenOfferWallUI();
			
			return;
		}

		if (shopPack.identificationtName == Subscription_VIP || shopPack.identificationtName == Subscription_VIP_599)
		{
			// A player who already holds VIP gets an information dialog and no purchase path.
			if (InAppPurchaseManager.Instance.isVIP)
			{
				Localization l10n = Localization.Instance;

				var dialog = new GameDialog(l10n.GetLocalizedString(shop_button__error_VIP));
				dialog.title = l10n.GetLocalizedString(subscription__vip);
				dialog.acceptButtonString = l10n.GetLocalizedString(generic__ok);

				ViewManager.Instance.AddView(759887295, dialog);
				return;
			}
		}

		// Inactive, level-locked or out-of-season packs do nothing, with no dialog or message.
		if (shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel)
		{
			if (shopPack.seasonal == FilterEnum.None || shopPack.seasonal == SeasonalManager.Instance.SeasonEnum)
			{
				if (shopView != null)
				{
					// Focus returns in ApplyPurchase or CancelPurchase.
					shopView.ViewLostFocus();
				}
				
				Localization l10n = Localization.Instance;
				
				var dialog = new ShopDialog(l10n.GetLocalizedString(shop_button__confirm_purchase_message), this);
				dialog.title = l10n.GetLocalizedString(shop_button__confirm_purchase_title);
				dialog.acceptButtonString = l10n.GetLocalizedString(shop_button__button__confirm_purchase);
				dialog.acceptButtonCallback = ApplyPurchase;
				dialog.acceptButtonCallbackData = null;
				dialog.closeButtonCallback = CancelPurchase;
				// The category is passed as non-null data so CancelPurchase can tell a close
				// button from a null-data call and log the "No" answer.
				dialog.closeButtonCallbackData = shopPack.shopCategory;

				if (shopPack.priceType == CurrencyTypeEnum.Coin)
				{
					dialog.coinIconEnabled = true;
				}

				if (shopPack.priceType == CurrencyTypeEnum.Ticket)
				{
					dialog.ticketIconEnabled = true;
				}
				
				// The cost is copied from the price label, so Refresh must already have run for
				// this pack.
				dialog.cost = priceLabel.text;

				if (shopPack.articlePack != string.Empty)
				{
					// Reuses the pack cached by SetAmount, or resolves it the same way with the
					// Reward fallback.
					if (cardPack == null)
					{
						CardPack biasedCardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
						if (biasedCardPack == null)
						{
							biasedCardPack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
						}
					
						if (biasedCardPack != null)
						{
							cardPack = biasedCardPack;
						}
					}
					
					if (cardPack != null)
					{
						float multiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack, -1);
						int fullCardPackCount = Mathf.CeilToInt(cardPack.total * multiplier);
						int cardPackCount = fullCardPackCount;
					
						if (cardPack.identificationName == PACK_COLORS || cardPack.identificationName == PACK_COLORS_50OFF)
						{
							var cards = new List<BaseCardData>();
							if (CardDatabase.ColorDatabase != null)
							{
								for (int cardIndex = 0, cardCount = CardDatabase.ColorDatabase.Count; cardIndex < cardCount; cardIndex++)
								{
									var cardData = CardDatabase.ColorDatabase[cardIndex];
									// Skip if not IsInclude
									if (!CardDatabase.IsInclude(cardData, cardPack))
									{
										continue;
									}
									cards.Add(cardData);
								}
							}
							cardPackCount = cards.Count;
						}

						// The default message is replaced by the card-count line; if the localized
						// format still contains a brace after formatting, the message stays empty.
						dialog.message = string.Empty;
						var cardPackLabel = string.Format(l10n.GetLocalizedString(shop_button__confirm_purchase__card_pack__main), l10n.StringFormatGameCurrency((float)cardPackCount, false));
						if (!cardPackLabel.Contains(ACCOLADE))
						{
							dialog.message += cardPackLabel;
						}

						earlyPack = new CardPack();
						// Generated now so the cards granted later match what was prepared when
						// the dialog opened.
						earlyPack.Generate(cardPack, true);
					}
				}
				
				// Bundles append a ticket line and then a coin line, each on its own line after
				// the existing message.
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					StringBuilder builder = new StringBuilder();
					
					dialog.message = dialog.message.TrimStart();
					
					ulong amount;
					shopPack.GetArticleAmount(out amount);
					
					if (shopPack.articleAmountTickets > 0)
					{
						builder.Append(dialog.message.TrimEnd());
						builder.Append(ENTER);
						
						builder.Append(l10n.StringFormatGameCurrency((float)shopPack.articleAmountTickets, false));
						builder.Append(SPACE);
						builder.Append(l10n.GetLocalizedString(shop_button__tickets));
						
						dialog.message = builder.ToString();
					}
						
					if (shopPack.articleAmountCoins > 0)
					{
						builder.Length = 0;
						builder.Append(dialog.message.TrimEnd());
						builder.Append(ENTER);
				
						// The coin line prefers the amount from GetArticleAmount and falls back to
						// articleAmountCoins when that amount is 0.
						if (amount > 0)
						{
							builder.Append(l10n.StringFormatGameCurrency(amount, false));
						}
						else
						{
							builder.Append(l10n.StringFormatGameCurrency(shopPack.articleAmountCoins, false));
						}

						builder.Append(SPACE);
						builder.Append(l10n.GetLocalizedString(shop_button__coins));
						
						dialog.message = builder.ToString();
					}
				}

				// Logged every time the confirmation dialog opens, before any answer.
				AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseLookEventName, new Dictionary<string, object>
				{
					{ purchaseLookProductID, shopPack.identificationtName },
					{ purchaseLookParkContext, SystemManager.Instance.CurrentGameStatus.ToString() },
				});
				
				// VIP subscriptions open a different dialog view, and only the other path stores
				// the view id on the dialog.
				if (shopPack.identificationtName == Subscription_VIP || shopPack.identificationtName == Subscription_VIP_599)
				{
					ViewManager.Instance.AddView(-376616316, dialog);
				}
				else
				{
					dialog.viewId = -1099132989;
					ViewManager.Instance.AddView(-1099132989, dialog);
				}
			}
		}
	}

	public void OpenOfferWallUI()
	{
		// Also logs a look event with the fixed offer-wall id; no dialog opens and no focus
		// changes.
		RewardVideosManager.Instance.ShowOfferWall();
		
		AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseLookEventName, new Dictionary<string, object>
		{
			{ purchaseLookProductID, TapjoyOfferWall },
		});
	}
	
	private void ApplyPurchase(object data)
	{
		// Currency type None matches no case, so only the click analytics and focus restore run.
		switch (shopPack.priceType)
		{
		case CurrencyTypeEnum.Coin:
			// When the wallet refuses the spend, nothing is shown or delivered, but the click
			// event is still sent; only ticket purchases send the purchase event.
			if (Wallet.Instance.ConsumeSoftCurrency((ulong)shopPack.price))
			{
				// This view is added before delivery, and OnPurchaseSuccess removes it again on a
				// failed store purchase.
				ViewManager.Instance.AddView(2069422001);
				
				AddPurchasedPack();
			}
			break;
			
		case CurrencyTypeEnum.Ticket:
			if (Wallet.Instance.ConsumeHardCurrency((int)shopPack.price))
			{
				ViewManager.Instance.AddView(2069422001);

				AddPurchasedPack();

				AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseEventName, new Dictionary<string, object>
			    {
				    { purchaseProductID, shopPack.identificationtName },
				    { purchaseCurrency, shopPack.priceType.ToString() },
				    { purchasePrice, shopPack.price },
				    { purchasePlayerLevel, Account.Instance.PlayerLevel },
				    { purchaseParkContext, SystemManager.Instance.CurrentGameStatus.ToString() },
			    });
			}
			break;
			
		case CurrencyTypeEnum.Dollar:
			// Further accepts are ignored while a store answer is pending; the handler is
			// subscribed before PurchaseItem so an answer raised during that call still reaches
			// it.
			if (!IsWaitingForPurchaseAnswer)
			{
				IsWaitingForPurchaseAnswer = true;
				ViewManager.Instance.AddView(2069422001);
			
				InAppPurchaseManager.Instance.OnPurchaseSuccess += OnPurchaseSuccess;
			
				InAppPurchaseManager.Instance.PurchaseItem(shopPack.identificationtName, shopView);
			}
			break;
		}
		
		// Logged as "Yes" on every accept, whatever the outcome of the spend or store purchase.
		AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseClickEventName, new Dictionary<string, object>
		{
			{ purchaseClickProductID, shopPack.identificationtName },
			{ purchaseClickPlayerLevel, Account.Instance.PlayerLevel },
			{ purchaseClickAnswer, Yes },
			{ purchaseClickParkContext, SystemManager.Instance.CurrentGameStatus.ToString() },
		});
		
		if (shopView != null)
		{
			shopView.ViewGainedFocus();
		}
	}
	
	private void CancelPurchase(object data)
	{
		// Only non-null data sends the "No" click event; focus is restored either way.
		if (data != null)
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseClickEventName, new Dictionary<string, object>
			{
				{ purchaseClickProductID, shopPack.identificationtName },
				{ purchaseClickPlayerLevel, Account.Instance.PlayerLevel },
				{ purchaseClickAnswer, No },
				{ purchaseClickParkContext, SystemManager.Instance.CurrentGameStatus.ToString() },
			});
		}

		if (shopView != null)
		{
			shopView.ViewGainedFocus();
		}
	}
	
	private void OnPurchaseSuccess(string productID, bool success)
	{
		// An answer for another product is only logged, so the subscription and waiting flag stay
		// in place until the matching id arrives.
		if (shopPack.identificationtName == productID)
		{
			InAppPurchaseManager.Instance.OnPurchaseSuccess -= OnPurchaseSuccess;
			
			if (success)
			{
				// On success, delivery runs; on failure the waiting view is removed and nothing is
				// granted.
				AddPurchasedPack();
			}
			else
			{
				ViewManager.Instance.RemoveView(2069422001);
			}

			IsWaitingForPurchaseAnswer = false;
		}
		else
		{
			DebugTools.LogError("OnPurchaseSuccess, wrong productID " + productID + " according to " + shopPack.identificationtName);
		}
	}
	
	private void AddPurchasedPack()
	{
		// Delivery runs as a coroutine, so it finishes after this method returns.
		CoroutineRunner.RunCoroutine(Shop.GivePack(shopPack, cardPack, earlyPack, shopView, this));
	}
}
