using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;
using UnityEngine;
using Xunit;

namespace Game.Tests.Landmarks
{
    // A new player (owning only the two coaster cards, which are never drawn) rerolls the mall from its view: the
    // four day slots are drawn from the cards that can be drawn.
    public class MallRerollTests
    {
        [Fact]
        public void ANewPlayersRerollFillsTheMallsSlots() => InThePark.Run(nameof(ANewPlayersRerollFillsTheMallsSlots), Reroll);

        static void Reroll()
        {
            var view = (MallView)ViewManager.Instance.AddView(ViewEnum.MallView);
            GameStart.Run(5);
            view.UI_Reroll();
            GameStart.Run(5);
            Object.FindObjectOfType<GameDialogView>().AcceptDialog();
            GameStart.Run(5);

            Assert.All(LandmarksManager.Instance.Mall.cards.Take(4), Assert.NotNull);
        }
    }
}
