using System.Collections.Generic;
using System.IO;
using Evrivik.RCTM.IAP;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Store
{
    // Buying the VIP subscription in the shop: the store here answers unpaid, and the game reports the purchase failed.
    public class PurchaseTests
    {
        [Fact]
        public void UnpaidSubscriptionIsReportedFailed()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("shop-").FullName;
            var reports = new List<(string, bool)>();
            InAppPurchaseManager shop = InAppPurchaseManager.Instance;
            shop.OnPurchaseSuccess += (id, success) => reports.Add((id, success));

            shop.ConnectToStore();
            EngineLoop.RunFrames(2);
            Assert.True(shop.IsStoreInitialized());
            shop.PurchaseItem("Subscription_VIP", null);
            EngineLoop.RunFrames(2);

            Assert.Equal(new[] { ("Subscription_VIP", false) }, reports);
        }
    }
}
