using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using PlayFab.ClientModels;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The gifts received from friends: one card per gift of the inventory. Claiming a card
	/// consumes the gift on the back end and plays its ceremonies; when a ceremony ends the gift is
	/// credited and its card removed. Once every gift is claimed the view closes and the
	/// announcement popups go on.
	/// </summary>
	public class SocialGiftView : BaseView
	{
		public enum SocialGiftUpdateViewCommand
		{
			InitializeSocialGiftView
		}

		public class SocialGiftUpdateViewData
		{
			public SocialGiftUpdateViewCommand command;
			/// <summary>
			/// The player's inventory (List of ItemInstance) for InitializeSocialGiftView.
			/// </summary>
			public object data;
		}

		private const string GiftItemIdPart = "Gift";
		// The item AnnouncementManager lists for the back end's custom gift (CustomGift), which is no
		// inventory item: its cards are granted and it is used up through CustomGift.
		private const string CustomGiftItemId = "Gift_Admin_Cards";
		// Tries of the back end's consume call, as InAppPurchaseManager gives it.
		private const int ConsumeGiftRetries = 3;

		[SerializeField] private GiftFriendData giftTemplate;
		[SerializeField] private Transform giftsContainer;

		private readonly List<GiftFriendData> gifts = new List<GiftFriendData>();

		public override void UpdateView(object data)
		{
			base.UpdateView(data);

			SocialGiftUpdateViewData viewData = data as SocialGiftUpdateViewData;
			if (viewData == null || viewData.command != SocialGiftUpdateViewCommand.InitializeSocialGiftView)
			{
				return;
			}

			List<ItemInstance> items = viewData.data as List<ItemInstance>;
			if (items == null)
			{
				return;
			}
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].ItemId.Contains(GiftItemIdPart))
				{
					AddGift(items[i]);
				}
			}
			CloseWhenEmpty();
		}

		private void AddGift(ItemInstance item)
		{
			string giftCardPack;
			int giftTicketAmount, giftXpAmount, giftXpAddAmount, giftHeartAmount;
			uint giftCoinAmount;
			bool giftVIP;
			if (giftTemplate == null
				|| !SocialInventoryManager.Instance.GetItemContent(item, out giftCardPack, out giftTicketAmount, out giftCoinAmount, out giftXpAmount, out giftXpAddAmount, out giftHeartAmount, out giftVIP))
			{
				return;
			}

			GiftFriendData gift = Instantiate(giftTemplate, giftsContainer);
			gift.Initialize(item, this, giftCardPack, giftTicketAmount, giftCoinAmount, giftXpAmount, giftXpAddAmount, giftHeartAmount, giftVIP);
			gift.AddButtonListener(() => ClaimGift(gift));
			gifts.Add(gift);
		}

		private void ClaimGift(GiftFriendData gift)
		{
			gift.EnableButton(false);
			if (gift.giftCardPack != CustomGiftItemId)
			{
				SocialInventoryManager.Instance.ConsumeGift(gift.ItemInstance.ItemInstanceId, ConsumeGiftRetries);
			}

			bool ceremony = false;
			if (gift.giftCoinAmount > 0) { gift.StartCoinCeremony(gift.giftCoinAmount); ceremony = true; }
			if (gift.giftTicketAmount > 0) { gift.StartTicketCeremony(gift.giftTicketAmount); ceremony = true; }
			if (gift.giftXpAmount + gift.giftXpAddAmount > 0) { gift.StartXPCeremony(gift.giftXpAmount + gift.giftXpAddAmount); ceremony = true; }
			if (gift.giftHeartAmount > 0) { gift.StartHeartCeremony(gift.giftHeartAmount); ceremony = true; }

			// A gift with no currency (a card pack) has no effect to wait for.
			if (!ceremony)
			{
				OnGiftCeremonyFinish(gift);
			}
		}

		/// <summary>
		/// Credits the gift once its first ceremony ends, then removes its card.
		/// </summary>
		public static void OnGiftCeremonyFinish(GiftFriendData gift)
		{
			SocialGiftView view = gift != null ? gift.socialGiftView : null;
			if (view == null || !view.gifts.Remove(gift))
			{
				return;
			}

			Wallet wallet = Wallet.Instance;
			if (gift.giftCoinAmount > 0) wallet.AddSoftCurrency(gift.giftCoinAmount);
			if (gift.giftTicketAmount > 0) wallet.AddHardCurrency(gift.giftTicketAmount, false);
			if (gift.giftHeartAmount > 0) wallet.AddHeartCurrency(gift.giftHeartAmount, false);
			if (gift.giftXpAmount + gift.giftXpAddAmount > 0) Account.Instance.AddXP(gift.giftXpAmount + gift.giftXpAddAmount);

			CardPack pack = CardPack.GetCardPackOfPackId(gift.giftCardPack);
			if (pack != null)
			{
				CardPack.CreateCardPack(pack).OpenPack(false);
			}
			else if (gift.giftCardPack == CustomGiftItemId)
			{
				GiveCustomGift();
			}

			Destroy(gift.gameObject);
			view.CloseWhenEmpty();
		}

		/// <summary>
		/// Grants the custom gift's cards as one pack, then consumes it so it is not given again.
		/// </summary>
		private static void GiveCustomGift()
		{
			CardPack pack = new CardPack();
			pack.identificationName = CustomGiftItemId;
			foreach (CustomGiftItem item in CustomGift.Instance.Items)
			{
				pack.AddCard(CardDatabase.GetCardByIdentificationName(item.cardId), item.cardAmount);
			}
			pack.OpenPack(false);
			CustomGift.Instance.Consume();
		}

		private void CloseWhenEmpty()
		{
			if (gifts.Count > 0)
			{
				return;
			}
			ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.SocialGiftView);
			AnnouncementManager.Instance.DisplayNextPopup();
		}
	}
}
