using System;
using System.IO;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Economy
{
    // A paid marketing campaign in the start program's park: the HUD's campaign button (shown from level 2 on) opens
    // the campaigns, the paid one takes its tickets and starts, and the button's clock ends it when its time is up.
    public class MarketingCampaignTests
    {
        [Fact]
        public void APaidCampaignStartsFromTheHudsButtonAndEndsWhenItsTimeIsUp()
        {
            InThePark.Run(nameof(APaidCampaignStartsFromTheHudsButtonAndEndsWhenItsTimeIsUp), () =>
            {
                var errors = new StringWriter();
                Console.SetError(errors);
                LevelUp(PlayerLevel.GetXpNeeded(0));
                Wallet.Instance.AddHardCurrency(10);
                ulong tickets = Wallet.Instance.HardCurrency;

                var hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
                var button = hud.GetComponentInChildren<MarketingCampaignButton>();
                Assert.NotNull(button);
                button.UI_OpenMarketingCampaigns();
                EngineLoop.RunFrames(10);
                var view = ViewManager.Instance.GetActiveView<MarketingCampaignsView>(ViewEnum.MarketingCampaignsView);
                Assert.NotNull(view);
                view.UI_PaidCampaign();
                EngineLoop.RunFrames(10);
                Assert.Equal(MarketingCampaignState.Paid, MarketingCampaignsManager.Instance.CurrentMarketingState);
                Assert.Equal(tickets - 10, Wallet.Instance.HardCurrency);
                Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.MarketingCampaignsView));

                DateTime now = TimeManager.Instance.GetDateTime().Value;
                TimeManager.Instance.ForceDateTime(now.AddMinutes(119));
                EngineLoop.RunFrames(60);
                Assert.Equal(MarketingCampaignState.Paid, MarketingCampaignsManager.Instance.CurrentMarketingState);
                TimeManager.Instance.ForceDateTime(now.AddMinutes(121));
                EngineLoop.RunFrames(60);
                Assert.Equal(MarketingCampaignState.None, MarketingCampaignsManager.Instance.CurrentMarketingState);
                Assert.DoesNotContain("[Unity exception]", errors.ToString());
            });
        }

        // With no video to show (the ads stand-in has none), the campaigns offer the shop in place of the free campaign.
        [Fact]
        public void WithNoVideoTheCampaignsOfferTheShopInstead()
        {
            InThePark.Run(nameof(WithNoVideoTheCampaignsOfferTheShopInstead), () =>
            {
                var view = OpenTheCampaigns();
                Assert.False(view.transform.Find("Free").gameObject.activeSelf);
                Assert.True(view.transform.Find("ShopBanner").gameObject.activeSelf);
            });
        }

        // The ad network may close the free campaign's video before it sends the reward: the free campaign still starts.
        [Fact]
        public void AFreeCampaignStartsWhenItsVideoIsClosedBeforeItsReward()
        {
            InThePark.Run(nameof(AFreeCampaignStartsWhenItsVideoIsClosedBeforeItsReward), () =>
            {
                Ad("onRewardedVideoAvailabilityChangedEvent", true);
                var view = OpenTheCampaigns();
                Assert.True(view.transform.Find("Free").gameObject.activeSelf);
                view.UI_FreeCampaign();

                Ad("onRewardedVideoAdOpenedEvent");
                Ad("onRewardedVideoAdClosedEvent");
                Ad("onRewardedVideoAdRewardedEvent", new IronSourcePlacement());
                Assert.Equal(MarketingCampaignState.Free, MarketingCampaignsManager.Instance.CurrentMarketingState);
            });
        }

        // The campaigns, opened from the HUD's button at level 2.
        static MarketingCampaignsView OpenTheCampaigns()
        {
            LevelUp(PlayerLevel.GetXpNeeded(0));
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView).GetComponentInChildren<MarketingCampaignButton>().UI_OpenMarketingCampaigns();
            EngineLoop.RunFrames(10);
            return ViewManager.Instance.GetActiveView<MarketingCampaignsView>(ViewEnum.MarketingCampaignsView);
        }

        // A campaign that ended while the player was away still boosts the earnings of its time, as the entrance and the
        // shops reckon them from their last collect: 120 of the 240 minutes at the paid rate (+0.25).
        [Fact]
        public void ACampaignThatEndedWhileAwayStillBoostsTheEarningsOfItsTime()
        {
            InThePark.Run(nameof(ACampaignThatEndedWhileAwayStillBoostsTheEarningsOfItsTime), () =>
            {
                LevelUp(PlayerLevel.GetXpNeeded(0));
                Wallet.Instance.AddHardCurrency(10);
                ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView).GetComponentInChildren<MarketingCampaignButton>().UI_OpenMarketingCampaigns();
                EngineLoop.RunFrames(10);
                ViewManager.Instance.GetActiveView<MarketingCampaignsView>(ViewEnum.MarketingCampaignsView).UI_PaidCampaign();
                EngineLoop.RunFrames(10);
                DateTime start = MarketingCampaignsManager.Instance.MarketingCampaignStartDateTime.Value;

                TimeManager.Instance.ForceDateTime(start.AddMinutes(240));
                EngineLoop.RunFrames(60);
                Assert.Equal(MarketingCampaignState.None, MarketingCampaignsManager.Instance.CurrentMarketingState);
                MarketingCampaignsManager.Instance.GetBoostedCashFlow(start, 100f, out float regular, out float boosted, out float boostedShare, out TimeSpan? passed);
                Assert.Equal(0.5f, boostedShare, 2);
                Assert.Equal(125f, boosted, 1);
            });
        }
    }
}
