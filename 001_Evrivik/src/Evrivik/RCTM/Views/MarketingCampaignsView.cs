/*
 * Offers a free, video-backed marketing campaign and a paid one bought with hard currency. Awake
 * chooses whether to show the free campaign or a shop banner, depending on whether reward videos
 * can play. TransitionIn takes focus from the main HUD and fills both campaigns' boost, duration
 * and price texts from SimulationParameters, and TransitionOut gives the HUD focus back. Each
 * button handler acts and then removes the view through CloseView.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Evrivik.RCTM.Views
{
	public class MarketingCampaignsView : BaseView
	{
		[SerializeField]
		private GameObject silverCampaign;

		[SerializeField]
		private GameObject shopBanner;

		[SerializeField]
		private Text[] campaignPeepBoost;

		[SerializeField]
		private Text[] campaignTimer;

		[SerializeField]
		private Text ticketsCount;

		/// <summary>
		/// Read in TransitionIn and used by UI_PaidCampaign for the price.
		/// </summary>
		private MarketingBonusData marketingData;

		public void Awake()
		{
			RewardVideosManager rewardVideosManager = RewardVideosManager.Instance;
			bool canPlayVideos = rewardVideosManager.CanPlayVideos();

			// When no video can play, an analytics event tagged with the Marketing video type is
			// sent and the shop banner replaces the free campaign.
			if (!canPlayVideos)
			{
				AnalyticsWrapper.SendEvent(AnalyticsConstants.NoVideoAdAvailableEventName,
				                           new Dictionary<string, object>()
				                               {
					                               {
						                               RewardVideosBehaviour.videoAdWidget,
						                               RewardVideosManager.RewardVideoType.Marketing.ToString()
					                               }
				                               });
			}
			else
			{
				// Even with videos available, the free campaign is hidden if the previous request
				// was a Marketing video and that request did not succeed.
				canPlayVideos = rewardVideosManager.PreviousVideoType() != RewardVideosManager.RewardVideoType.Marketing ||
				                rewardVideosManager.LastVideoRequestSucceeded();
			}

			if (silverCampaign != null)
			{
				silverCampaign.gameObject.SetActive(canPlayVideos);
			}

			if (shopBanner != null)
			{
				shopBanner.gameObject.SetActive(!canPlayVideos);
			}
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			MainHUDView mainHud = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);
			mainHud.ViewLostFocus();

			ParkManager.currentParkManager.UnselectCurrentParkEntity();
			PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();

			marketingData = SimulationParameters.GetMarketingBonusValue();

			if (marketingData != null)
			{
				// Index 0 is the free campaign and index 1 the paid one; the boost fraction is
				// multiplied by 100, so 0.25 is formatted as 25.
				campaignPeepBoost[0].text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.
				                                                                                   MarketingPeepsBonusToken),
				                                          (marketingData.freePeepBoost * 100));
				campaignPeepBoost[1].text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.
				                                                                                   MarketingPeepsBonusToken),
				                                          (marketingData.paidPeepBoost * 100));

				// Timers are minute values converted to a TimeSpan and back to minutes for
				// formatting.
				System.TimeSpan? marketingTimer = TimeManager.ConvertMinutesToTimeSpan(marketingData.freeTimer);
				campaignTimer[0].text = Localization.Instance.StringFormatMinutes(marketingTimer.Value.TotalMinutes);
				marketingTimer = TimeManager.ConvertMinutesToTimeSpan(marketingData.paidTimer);
				campaignTimer[1].text = Localization.Instance.StringFormatMinutes(marketingTimer.Value.TotalMinutes);

				ticketsCount.text = marketingData.paidPrice.ToString();
			}

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			MemoryCleaner.CleanMemory();

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1.0f);
			ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView).ViewGainedFocus();

			base.TransitionOut(onOutComplete);
		}

		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			CloseView();
		}

		public void UI_FreeCampaign()
		{
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.RewardVideo);
			MemoryCleaner.CleanMemory();

			// The RewardVideo view is added before the marketing video is shown, and this view
			// closes right after.
			RewardVideosManager.Instance.ShowMarketingVideo();

			CloseView();
		}

		public void UI_OpenTicketStore()
		{
			ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView).UI_OpenShopTicket();

			CloseView();
		}

		public void UI_PaidCampaign()
		{
			// The price is rounded to a whole amount, so 4.6 charges 5; the campaign starts and
			// the view closes only if the wallet could pay, and otherwise the view stays open.
			if (Wallet.Instance.ConsumeHardCurrency(Mathf.RoundToInt(marketingData.paidPrice)))
			{
				MarketingCampaignsManager.Instance.StartMarketingCampaign(MarketingCampaignState.Paid);
				CloseView();
			}
		}

		public void UI_CloseView()
		{
			CloseView();
		}

		private void CloseView()
		{
			ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MarketingCampaignsView);
		}
	}
}
