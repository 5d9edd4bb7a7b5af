/*
 * Sets up a card shown in the mall. In the landmark mall view it can relabel unowned off-season
 * props, and tapping the card there opens the park entity info view.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Cardulum;
using Copper.Module.ViewManagerSystem;
using FixedPoint = System.Int64;
using Evrivik.RCTM.L10N;

public class MallCardUI : BuildMenuCardUI
{
    public override void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
    {
        // Unity's overloaded equality makes this true once the component has been destroyed, so a
        // late call returns before touching any UI.
        if (this == null)
        {
            return;
        }
        base.Initialize(entityData, showLevel, isOpeningCard, afterAnim);
        // Stops here when base initialization did not mark the card as initialized.
        if (!intialized)
        {
            return;
        }
        // Applies only to an unowned PropData whose season is set but differs from the current
        // season, and only while the landmark mall view is active.
        if (entity.seasonal != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && entity.seasonal != SeasonalManager.Instance.SeasonEnum && !entity.IsCardOwned() && entity is PropData)
        {
            if (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.PARK__MALL__LANDMARK))
                findTheCard.text = Localization.Instance.GetLocalizedString(MainCardUI.view__mall_landmark__new_card);
        }
        
        // The exact type check keeps subclasses of MallCardUI from running the coaster blueprint
        // button setup.
        if (entityData is BlueprintCoasterData && GetType() == typeof(MallCardUI))
        {
            InitializeCoasterBlueprintPEButtonData(parkEntity,entityData, isOpeningCard);
        }
    }

    public override void UI_ButtonTapped()
    {
        ViewManager viewManager = ViewManager.Instance;
        // A tap in any other view does nothing.
        if (viewManager.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.PARK__MALL__LANDMARK))
        {
            viewManager.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.PARK__PARK_ENTITY__INFO, new ParkEntityInfoView.ParkEntityDataInitializeInfo
            {
                cardData = entity,
                parkEntity = parkEntity,
                mallCardIndex = mallCardIndex
            });
            return;
        }
    }
}
