/*
 * Confirms that opening a view by its ViewEnum value makes it active under the integer constant a
 * game class keeps for that view. Each case registers a bare inactive BaseView prefab under the
 * enum value and opens it. It then reads the named constant from the holder type by reflection and
 * asks the view manager whether that id is active. The constructor and Dispose both reset the
 * engine loop and clear the view manager singleton.
 */
using System;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Views
{
    // A view opened under its name in ViewEnum is the one that the game's own id constants reach.
    public class ViewIdTests : IDisposable
    {
        public ViewIdTests() => Dispose();

        public void Dispose()
        {
            EngineLoop.Reset();
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Theory]
        [InlineData(ViewEnum.MainHUDView, typeof(MissionView), "MainHUDViewName")]
        [InlineData(ViewEnum.MissionView, typeof(MissionView), "MissionViewName")]
        [InlineData(ViewEnum.GameDialog, typeof(ParkHubManager), "GameDialogViewId")]
        [InlineData(ViewEnum.ParkEntitySelectionView, typeof(TutorialView), "ParkEntitySelectionViewId")]
        [InlineData(ViewEnum.CoasterBuildingView, typeof(TutorialView), "CoasterBuildingViewId")]
        [InlineData(ViewEnum.SpecialInsertSelectionView, typeof(TutorialView), "SpecialInsertSelectionViewId")]
        [InlineData(ViewEnum.NewRankPopupView, typeof(NewRankPopupView), "NewRankPopupViewName")]
        public void ViewOpenedByNameIsReachedByTheGamesId(ViewEnum view, Type holder, string constant)
        {
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            var prefab = new GameObject("View");
            prefab.AddComponent<BaseView>();
            prefab.SetActive(false);
            registrar.views.Add(new ViewRegistration { id = (int)view, prefab = prefab });
            ViewManager.Instance.RegisterViews(registrar);

            ViewManager.Instance.AddView(view);

            // GetRawConstantValue only works on const fields, so each named member must be a
            // constant; both public and non-public static fields are searched.
            int id = (int)holder.GetField(constant, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetRawConstantValue();
            Assert.True(ViewManager.Instance.IsActiveView(id));
        }
    }
}
