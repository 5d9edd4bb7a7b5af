/*
 * Popup telling the player that a fence type, passed in as a FilterEnum, is locked. It offers to
 * open the matching build-menu tab, the shop, or the trophy achievements. While open it takes
 * focus from the terraform tool selection view if that view is active, and it hands focus back
 * when closing. UpdateView must run before the buttons are used, because the fenceId it stores
 * chooses the texts and the target of each action. Both actions first cancel the terraform tool
 * view, then start their follow-up, then close this popup.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using UnityEngine.UI;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using System.Collections;
using Evrivik.RCTM.Sound;

using Copper.Utils;

using Evrivik.RCTM.Views;
using Evrivik.RCTM.Achievements;

/// <summary>
/// Dialog to display that a fence is locked.
/// </summary>
public class FenceDialogView : BaseView
{
	[SerializeField]
	protected Text Message;
	[SerializeField]
	private Text buyMoreText;
	/// <summary>
	/// Set only by UpdateView; until then it holds the enum's default value.
	/// </summary>
	private Evrivik.RCTM.GeneratedEnums.FilterEnum fenceId;

	/// <summary>
	/// Kept from TransitionIn so that TransitionOut restores focus to the same instance. It stays
	/// null if the terraform view was not active.
	/// </summary>
	private TerraformToolSelectionView terraformView;

	#region BaseView

	public override void TransitionIn(ViewTransitionComplete onInComplete)
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
		// Focus is taken before the base transition starts.
		if (ViewManager.Instance.IsActiveView((int)ViewEnum.TerraformToolSelectionView))
		{
			terraformView = ViewManager.Instance.GetActiveView<TerraformToolSelectionView>((int)(ViewEnum.TerraformToolSelectionView));
			if (terraformView != null)
				terraformView.ViewLostFocus();
		}
		base.TransitionIn(onInComplete);
	}

	public override void TransitionOut(ViewTransitionComplete onOutComplete)
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
		// Null when the terraform view was not active on entry, so nothing is restored.
		if (terraformView != null)
			terraformView.ViewGainedFocus();
		base.TransitionOut(onOutComplete);
	}

	/// <summary>
	/// the back key should close the dialog (this code is called before the animation starts, and triggers the animation)
	/// </summary>
	public override void OnBackButtonPressedCallBack()
	{
		base.OnBackButtonPressedCallBack();
		// The back key runs the base handling and then closes like the close button.
		UI_ClosePopup();
	}

	public override void UpdateView(object data)
	{
		base.UpdateView(data);

		// Any other data leaves fenceId and the texts unchanged.
		if (data is Evrivik.RCTM.GeneratedEnums.FilterEnum)
		{
			fenceId = (Evrivik.RCTM.GeneratedEnums.FilterEnum)data;

			Localization localization = Localization.Instance;

			// Color fences get their own description with no name. Every other type has its name
			// inserted into the shared description.
			if (fenceId == Evrivik.RCTM.GeneratedEnums.FilterEnum.Color)
			{
				Message.text = localization.GetLocalizedString(view__locked_color_fence__description);
			}
			else
			{
				Message.text = string.Format(localization.GetLocalizedString(view__locked_fence__description), EnumToStringConverter.GetStringForFenceType(fenceId));
			}

			// Statue gets the achievements button label, matching the achievements branch in
			// UI_BuyMoreCards.
			if (fenceId == Evrivik.RCTM.GeneratedEnums.FilterEnum.Statue)
			{
				buyMoreText.text = localization.GetLocalizedString(view__locked_fence__visit_achievements__button);
			}else
			{
				buyMoreText.text = localization.GetLocalizedString(view__locked_fence__buy_more_cards__button);
			}
		}
	}

	#endregion

	#region User Interaction

	/// <summary>
	/// Close the view.
	/// </summary>
	public void UI_ClosePopup()
	{
		// Removes by the fixed FenceDialogView id rather than the viewID field.
		ViewManager.Instance.RemoveView((int)ViewEnum.FenceDialogView, null, false);
	}

	/// <summary>
	/// Open the collection.
	/// </summary>
	public void UI_VisitCollection()
	{
		// The terraform tool selection is cancelled before the build menu is opened.
		ViewManager.Instance.GetActiveView<TerraformToolSelectionView>((int)ViewEnum.TerraformToolSelectionView).UI_CancelButton();

		CategoryEnum category = CategoryEnum.None;
		SubCategoryEnum subCategory = SubCategoryEnum.None;

		// Any fence type not listed here leaves both category and sub-category as None.
		switch (fenceId)
		{
			case FilterEnum.Adventure:
			case FilterEnum.Classic:
			case FilterEnum.Western:
			case FilterEnum.SciFi:
				category = CategoryEnum.Decoration;
				subCategory = SubCategoryEnum.Theme;
				break;

			case FilterEnum.Vltine:
			case FilterEnum.Easter:
			case FilterEnum.Summer:
			case FilterEnum.Hlwn:
			case FilterEnum.Barbie:
			case FilterEnum.Xmas:
				category = CategoryEnum.Decoration;
				subCategory = SubCategoryEnum.Seasonal;
				break;

			case FilterEnum.Statue:
				category = CategoryEnum.Decoration;
				subCategory = SubCategoryEnum.Statue;
				break;

			case FilterEnum.Flag:
				category = CategoryEnum.Decoration;
				subCategory = SubCategoryEnum.Flag;
				break;

			case FilterEnum.Color:
				category = CategoryEnum.Customisation;
				subCategory = SubCategoryEnum.Color;
				break;
		}

		// The build menu opens in a coroutine on CoroutineRunner, so it keeps running after this
		// popup is removed on the next line.
		CoroutineRunner.RunCoroutine(OpenBuildMenu(category, subCategory));
		UI_ClosePopup();
	}

	/// <summary>
	/// Open the shop.
	/// </summary>
	public void UI_BuyMoreCards()
	{
		ViewManager.Instance.GetActiveView<TerraformToolSelectionView>((int)ViewEnum.TerraformToolSelectionView).UI_CancelButton();
		// Statue fences lead to the trophy achievements instead of the shop.
		if (fenceId == FilterEnum.Statue)
		{
			AchievementManager.Instance.OpenOnGoingTrophyAchievementView();
		}else
		{
			// display the corresponding pack of card
			ShopPack shopPack = Shop.GetShopPackOfFilter(fenceId);
			// A null pack means no card pack matches this fence.
			if (shopPack != null)
			{
				Shop.Instance.OpenShopUi(Evrivik.RCTM.GeneratedEnums.ShopCategoryEnum.None, shopPack);
			}
			else // default to the card tab
			{
				Shop.Instance.OpenShopUi(Evrivik.RCTM.GeneratedEnums.ShopCategoryEnum.CardsPack, null);
			}
		}

		UI_ClosePopup();
	}

	/// <summary>
	/// Open the decoration menu.
	/// </summary>
	private IEnumerator OpenBuildMenu(CategoryEnum category, SubCategoryEnum subCategory)
	{
		// reset state of decoration menu to the default tab
		yield return null;

		// open the decoration menu
		MainHUDView view = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUDView);
		// The first yield waits one frame before asking the HUD. A missing HUD skips opening the
		// menu, but the tab update below is still tried.
		if (view != null)
			view.OpenBuildMenu(false);

		yield return null;

		// change the tab
		if (ViewManager.Instance.IsActiveView((int)ViewEnum.ParkEntitySelectionView))
		{
			// Sent after a second frame so the selection view has a chance to become active.
			// Category, sub-category and the fence filter go out as three separate updates in that
			// order. If the view is not active, none is sent.
			ViewManager.Instance.UpdateView((int)ViewEnum.ParkEntitySelectionView,
				new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetCategory, category, false });
			ViewManager.Instance.UpdateView((int)ViewEnum.ParkEntitySelectionView,
				new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubCategory, subCategory, false });
			ViewManager.Instance.UpdateView((int)ViewEnum.ParkEntitySelectionView,
				new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, fenceId, false });
		}
	}

	#endregion

	/// <summary>
	/// Localization keys for the descriptions and the button label.
	/// </summary>
	private static readonly string view__locked_fence__description = "view__locked_fence__description";
	private static readonly string view__locked_color_fence__description = "view__locked_color_fence__description";
	private static readonly string view__locked_fence__visit_achievements__button = "view__locked_fence__visit_achievements__button";
	private static readonly string view__locked_fence__buy_more_cards__button = "view__locked_fence__buy_more_cards__button";
}
