using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Store
{
    // The offer wall, reached from the shop's tickets (in a park entered as the start program enters it, in a test process
    // of its own): the tickets bought with money show the store's price, the offer wall's pack is listed free, and a tap
    // on it opens the offer wall (empty here), not a purchase.
    public class OfferWallTests : IEventObserver
    {
        static readonly List<UIEvent> heard = new List<UIEvent>();
        public void HandleEvent(IComparable gameEvent, object data) => heard.Add((UIEvent)gameEvent);

        [Fact]
        public void TheTicketsListTheOfferWallFreeAndItsTapOpensNoPurchase()
        {
            InThePark.Run(nameof(TheTicketsListTheOfferWallFreeAndItsTapOpensNoPurchase), Run);
        }

        static void Run()
        {
            ViewManager views = ViewManager.Instance;
            views.GetActiveView<MainHUDView>(ViewEnum.MainHUDView).UI_OpenShopTicket();
            EngineLoop.RunFrames(10);
            ShopView shop = views.GetActiveView<ShopView>(ViewEnum.ShopView);
            ShopButton pack = shop.shopContainers.Single(c => c.shopPack.identificationtName == "Tickets_Pack_1").shopButton;
            Assert.Equal("$1.99", ((Text)Field(pack, "priceLabel")).text);   // the store's price of the pack
            ShopButton wall = shop.shopContainers.Single(c => c.shopPack.identificationtName == "Offer_Wall").shopButton;
            Assert.True(wall.gameObject.activeSelf);
            Assert.Equal("Free tickets", ((Text)Field(wall, "nameLabel")).text);

            int open = ((IList)Field(views, "openViews")).Count;
            ulong tickets = Wallet.Instance.HardCurrency;
            EventSystem.Register(new OfferWallTests(), typeof(UIEvent));
            wall.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(10);

            // The offer wall was entered and left again.
            Assert.Contains(UIEvent.VideoAdPlacementEntered, heard);
            Assert.Equal(UIEvent.VideoAdPlacementExited, heard.Last());
            Assert.Equal(open, ((IList)Field(views, "openViews")).Count);   // no purchase confirmation
            Assert.Equal(tickets, Wallet.Instance.HardCurrency);
        }
    }
}
