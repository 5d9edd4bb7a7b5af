/*
 * Tests the wallet's balances on a fresh temporary save per test. The constructor loads the
 * account, park database and shop packs, then disposes the wallet so that the first Reload is a
 * load. Reload simulates a restart: it runs frames for pending writes, disposes the wallet and
 * loads it again. Each test checks values through Reload.
 */
using System.IO;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Economy
{
    // The player's wallet: coins, tickets, hearts and fame, saved in Wallet.gd.
    public class WalletTests
    {
        public WalletTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("wallet-").FullName;
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            Shop.LoadShopPackDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
        }

        // The game starts again: a new wallet read from the save.
        static Wallet Reload()
        {
            // Two frames let a pending save be written before the wallet is dropped.
            EngineLoop.RunFrames(2);
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            return Wallet.Instance;
        }

        [Fact]
        public void SpendingIsRefusedPastTheBalanceEarningAddsAndBothAreSaved()
        {
            Wallet wallet = Reload();
            Assert.Equal(1000UL, wallet.SoftCurrency); // GameStartResources

            Assert.True(wallet.ConsumeSoftCurrency(300));
            // 701 is one more than the 700 left, so it is refused, and the balance stays 700.
            Assert.False(wallet.ConsumeSoftCurrency(701));
            Assert.Equal(700UL, wallet.SoftCurrency);
            wallet.AddSoftCurrency(50);

            // 700 plus the 50 added is 750, read back after a restart.
            Assert.Equal(750UL, Reload().SoftCurrency);
        }

        [Theory]
        [InlineData(CurrencyTypeEnum.Ticket)]
        [InlineData(CurrencyTypeEnum.Heart)]
        [InlineData(CurrencyTypeEnum.Fame)]
        public void TicketsHeartsAndFameCanBeSpentDownToZeroButNotPast(CurrencyTypeEnum currency)
        {
            Wallet wallet = Reload();
            wallet.AddCurrencyOfType(currency, 5);
            // The balance is read after adding 5, so held is at least 5. Spending held+1 fails,
            // and spending exactly held empties it.
            int held = (int)wallet.GetCurrencyOfType(currency);

            Assert.False(wallet.ConsumeCurrencyOfType(currency, held + 1));
            Assert.True(wallet.ConsumeCurrencyOfType(currency, held));
            Assert.Equal(0UL, Reload().GetCurrencyOfType(currency));
        }

        [Fact]
        public void ChangeBeforeLoadingNeverOverwritesTheSave()
        {
            Reload().AddSoftCurrency(5);
            EngineLoop.RunFrames(2);
            Wallet.Instance.Dispose();

            // The wallet is disposed and not loaded at this point. The reload below shows 1005, so
            // this 1 was neither kept nor saved.
            Wallet.Instance.AddSoftCurrency(1);

            Assert.Equal(1005UL, Reload().SoftCurrency);
        }

        [Theory]
        [InlineData(1, 1000UL)]
        [InlineData(2, 0UL)]
        public void EmptyWalletOfANewPlayerIsRefilled(int level, ulong coins)
        {
            // ForceSave on a new WalletSaveData writes an empty wallet. Reloading it gives the
            // 1000 start coins at level 1, but 0 at level 2.
            Account.Instance.PlayerLevel = level;
            new WalletSaveData().ForceSave();

            Assert.Equal(coins, Reload().SoftCurrency);
        }

        [Fact]
        public void WalletOfAnOlderVersionKeepsItsBalance()
        {
            // softCurrency is stored as a float here; 1234.9 reads back as 1234.
            new WalletSaveData { softCurrency = 1234.9f, hardCurrency = 7 }.ForceSave();

            Wallet wallet = Reload();
            Assert.Equal(1234UL, wallet.SoftCurrency);
            Assert.Equal(7UL, wallet.HardCurrency);
        }
    }
}
