using System;
using System.IO;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityStandIn;
using Xunit;

namespace Game.Tests.MiniGames
{
    // The park's mini-games: the day's plays priced by MiniGameCost, the score brackets from the game's
    // gameplay table and the rewards from MiniGameRewards.
    public class MiniGameTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests5-minigames-" + Guid.NewGuid().ToString("N"));
        readonly GameStatus gameStatus = SystemManager.Instance.CurrentGameStatus;

        public MiniGameTests()
        {
            EngineLoop.Reset();
            ShippedResources.CopyTo(root);
            Table("MiniGameCost", "[{\"startCost\":10,\"increment\":3,\"maxCost\":50,\"currencyUsed\":" + (int)CurrencyTypeEnum.Ticket + "}]");
            Table("MiniGameRewards", "[{\"rewardType\":" + (int)CurrencyTypeEnum.Coin + ",\"rewardValue\":100,\"minLevel\":0},"
                + "{\"rewardType\":" + (int)CurrencyTypeEnum.Ticket + ",\"rewardValue\":5,\"minLevel\":0},"
                + "{\"rewardType\":" + (int)CurrencyTypeEnum.Coin + ",\"rewardValue\":300,\"minLevel\":0},"
                + "{\"rewardType\":" + (int)CurrencyTypeEnum.Coin + ",\"rewardValue\":9999,\"minLevel\":50}]");
            Table("Hammer_Gameplay", "[{\"timeAllowed\":30,\"scoreBracket\":[100,200,300,400]}]");
            EngineLoop.ResourcesPath = root;
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            Shop.LoadShopPackDatabase();
            MiniGamesDatabase.InitializeDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            MiniGamesManager.Instance.Dispose();
            MiniGamesManager.Instance.Load();
        }

        void Table(string name, string json) => File.WriteAllText(Path.Combine(root, "JSONFiles", name + ".json"), json);

        public void Dispose()
        {
            EngineLoop.RunFrames(2);   // the connection check a finished game starts ends on the next frame
            MiniGamesManager.Instance.Dispose();
            Wallet.Instance.Dispose();
            MainHUDView.ceremonyLock = false;   // the rewards popup, not opened here, would release it
            SystemManager.Instance.CurrentGameStatus = gameStatus;
            EngineLoop.ResourcesPath = null;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        // Plays a hammer game from the popup to the end as the game view drives it; returns what the wallet gained.
        static (ulong coins, ulong tickets) PlayHammer(int score)
        {
            var games = MiniGamesManager.Instance;
            Wallet wallet = Wallet.Instance;
            ulong coins = wallet.GetCurrencyOfType(CurrencyTypeEnum.Coin), tickets = wallet.GetCurrencyOfType(CurrencyTypeEnum.Ticket);
            games.OpenMiniGamePopup("Flat_HammerGame");
            games.RefreshMiniGameCost();
            Assert.True(games.PlayMiniGame());
            games.CurrentMiniGameScore = score;
            games.CurrentWinningBracket = games.CurrentMiniGameBracket;
            games.FinalizeMiniGame();
            return (wallet.GetCurrencyOfType(CurrencyTypeEnum.Coin) - coins, wallet.GetCurrencyOfType(CurrencyTypeEnum.Ticket) - tickets);
        }

        [Theory]
        [InlineData(99, 0, 0, 0)]      // under the first threshold: no reward
        [InlineData(100, 1, 100, 0)]   // reaching a threshold enters its bracket
        [InlineData(250, 2, 100, 5)]   // a bracket pays every reward row up to it, summed by currency
        [InlineData(400, 3, 400, 5)]
        public void HammerScoreLandsInItsTableBracketAndPaysThatBracketsRewards(int score, int bracket, int coins, int tickets)
        {
            var won = PlayHammer(score);

            Assert.Equal(bracket, MiniGamesManager.Instance.CurrentWinningBracket);
            Assert.Equal(((ulong)coins, (ulong)tickets), won);
            Assert.Equal(30, MiniGamesManager.Instance.GetMiniGameTime());
            Assert.Equal(score, MiniGamesManager.Instance.GetMiniGameDataPerType(MiniGamesManager.MiniGameType.Hammer).currentHighScore);
        }

        [Fact]
        public void EachPlayOfTheDayCostsMoreUpToTheCapAndIsRefusedWithoutTickets()
        {
            var games = MiniGamesManager.Instance;
            Wallet wallet = Wallet.Instance;
            wallet.ConsumeCurrencyOfType(CurrencyTypeEnum.Ticket, (int)wallet.GetCurrencyOfType(CurrencyTypeEnum.Ticket));
            wallet.AddCurrencyOfType(CurrencyTypeEnum.Ticket, 85);
            games.OpenMiniGamePopup("Flat_HammerGame");

            foreach (int cost in new[] { 0, 10, 30 })   // free, startCost, startCost * increment
            {
                games.RefreshMiniGameCost();
                Assert.Equal(cost, games.CurrentMiniGameCost);
                Assert.True(games.PlayMiniGame());
                games.FinalizeMiniGame();
            }
            games.RefreshMiniGameCost();
            Assert.Equal(50, games.CurrentMiniGameCost);   // 90 capped at maxCost
            Assert.False(games.PlayMiniGame());
            Assert.Equal(45UL, wallet.GetCurrencyOfType(CurrencyTypeEnum.Ticket));
            Assert.Equal(3, games.GetMiniGameDataPerType(MiniGamesManager.MiniGameType.Hammer).currentPriceIteration);
            Assert.False(games.CanPlayFreeMiniGame());
        }

        [Fact]
        public void HighScoreIsKeptWhenALaterGameScoresLess()
        {
            PlayHammer(250);
            PlayHammer(120);

            Assert.Equal(250, MiniGamesManager.Instance.GetMiniGameDataPerType(MiniGamesManager.MiniGameType.Hammer).currentHighScore);
        }

        [Fact]
        public void PlayerAtOrAboveARewardRowsLevelGetsThatLevelsRewards()
        {
            Account.Instance.PlayerLevel = 50;

            Assert.Equal((9999UL, 0UL), PlayHammer(150));
        }
    }
}
