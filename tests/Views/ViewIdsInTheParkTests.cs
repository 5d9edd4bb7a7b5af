using System;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.InThePark;

namespace Game.Tests.Views
{
    // The views that the game opens under ids of their own or under another name of the same view, in a new player's
    // park entered by the start's flow.
    public class ViewIdsInTheParkTests
    {
        static ViewManager Views => ViewManager.Instance;

        [Fact]
        public void ShopPacksAreBoughtThroughTheConfirmation() => Run(nameof(ShopPacksAreBoughtThroughTheConfirmation), () =>
        {
            Wallet wallet = Wallet.Instance;
            ulong coins = wallet.SoftCurrency, tickets = wallet.HardCurrency;
            wallet.GotoShopView(ShopCategoryEnum.Coins);
            var shop = Views.GetActiveView<ShopView>(ViewEnum.ShopView);

            // The coin pack for 10 tickets: the confirmation shows its cost, the shop gets its focus back.
            Buy(shop, "Coins_Pack_1", dialog =>
            {
                Assert.Equal("10", ((Text)Field(dialog, "Cost")).text);
                Assert.True(((Image)Field(dialog, "Ticket")).enabled);
            });
            Assert.Equal(coins + 1000, wallet.SoftCurrency);
            Assert.Equal(tickets - 10, wallet.HardCurrency);
            Assert.False(Views.IsActiveView(-1099132989));
            Object.FindObjectOfType<PurchaseRecap>().UI_Close();

            // The card pack for 2000 coins.
            int cards = CardInventory.Instance.Cards.Sum(c => c.amount);
            Buy(shop, "CardPack_01", dialog => Assert.True(((Image)Field(dialog, "Coin")).enabled));
            Assert.Equal(coins - 1000, wallet.SoftCurrency);
            Assert.Equal(cards + 5, CardInventory.Instance.Cards.Sum(c => c.amount));
        });

        // The pack's confirmation opened from its button in the shop, and accepted.
        static void Buy(ShopView shop, string pack, Action<GameDialogView> check)
        {
            ShopContainer container = shop.shopContainers.Single(c => c.shopPack.identificationtName == pack);
            if (container.shopButton == null) shop.Filter(container.shopPack.shopCategory, false);
            container.shopButton.ConfirmPurchaseUI();
            var dialog = Views.GetActiveView<GameDialogView>(-1099132989);
            check(dialog);
            dialog.AcceptDialog();
            EngineLoop.RunFrames(300); // the pack's cards are drawn over frames
        }
    }
}
