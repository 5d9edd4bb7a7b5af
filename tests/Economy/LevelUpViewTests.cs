using System;
using System.IO;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Economy
{
    // A level-up in the start program's park: the XP of a level added, the level-up view shows the new level and its
    // unlocked cards' slots without an exception, and closes by its button.
    public class LevelUpViewTests
    {
        [Fact]
        public void XpOfALevelOpensTheLevelUpViewWhichShowsTheNewLevelAndCloses()
        {
            InThePark.Run(nameof(XpOfALevelOpensTheLevelUpViewWhichShowsTheNewLevelAndCloses), () =>
            {
                var errors = new StringWriter();
                Console.SetError(errors);
                Account.Instance.AddXP(PlayerLevel.GetXpNeeded(0));
                EngineLoop.RunFrames(30);

                var view = ViewManager.Instance.GetActiveView<LevelUpView>(ViewEnum.LevelUpView);
                Assert.NotNull(view);
                Assert.Equal("2", ((Text)Field(view, "levelText")).text);
                Assert.Equal(4, ((LevelBubble)Field(view, "levelBubbleView")).img.Length);
                Assert.DoesNotContain("[Unity exception]", errors.ToString());

                view.CloseButtonUi();
                EngineLoop.RunFrames(5);
                Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.LevelUpView));
            });
        }
    }
}
