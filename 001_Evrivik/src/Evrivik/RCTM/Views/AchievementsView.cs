/*
 * Builds a scrolling list of achievement entries and shows only the entries of the selected
 * category. Awake saves the viewport's original offsets, fits the viewport to the screen side and
 * loads the entry prefab. Start creates a category button for each active filter, builds the
 * entries, selects the Park filter and fills the badge counts. For a medal achievement whose
 * current tier is Closed, its entry is moved on to a later tier. UpdateView either refreshes one
 * entry and the badges, or switches the category.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Views
{
	public class AchievementsView : BaseView
	{
		[SerializeField]
		private RectTransform containerViewport;
		[SerializeField]
		private ScrollRect containerViewportParent;
		[SerializeField]
		private Transform categoryButtonParent;
		[SerializeField]
		private CategoryButton categoryButtonPrefab;

		private const string prefabFilePath = "Achievements/AchievementInfoData";
		private const AchievementFilterEnum DefaultFilter = AchievementFilterEnum.Park;

		private GameObject achievementInfoPrefab;
		private AchievementFilterEnum currentFilter;

		/// <summary>
		/// Tier entries and solo entries are collected separately, and achievementItems then holds
		/// all tier entries followed by all solo entries.
		/// </summary>
		private List<AchievementInfoData> achievementsTier = new List<AchievementInfoData>();
		private List<AchievementInfoData> achievementsSolo = new List<AchievementInfoData>();
		private List<AchievementInfoData> achievementItems = new List<AchievementInfoData>();
		private List<CategoryButton> categoryButtons = new List<CategoryButton>();

		/// <summary>
		/// These hold the viewport offsets from before any orientation change. When one edge is
		/// inset, the other edge is restored from them.
		/// </summary>
		private Vector2 containerViewportParentOffsetMin;
		private Vector2 containerViewportParentOffsetMax;
		/// <summary>
		/// Both are written by UILayoutUtils.GetSideDistanceValue on each orientation change.
		/// </summary>
		private int distanceValue;
		private bool isLeftSide = true;

		//############################################################################################################
		//### MONOBEHAVIOUR METHODS

		private void Awake()
		{
			// The offsets must be captured before OnOrientationChange runs, or they would hold
			// already-adjusted values.
			containerViewportParentOffsetMin = containerViewportParent.viewport.offsetMin;
			containerViewportParentOffsetMax = containerViewportParent.viewport.offsetMax;

			OnOrientationChange();

			if (achievementInfoPrefab == null)
			{
				achievementInfoPrefab = Resources.Load<GameObject>(prefabFilePath);
			}
		}

		private void Start()
		{
			// Order matters here. InitFilters fills categoryButtons, which the selection and badge
			// methods iterate, and AchievementsInit fills achievementItems, which the visibility
			// and badge steps read.
			currentFilter = DefaultFilter;
			InitFilters();
			SetSelectedFilterUI(currentFilter);
			AchievementsInit();
			SetItemsVisibility(currentFilter);
			UpdateRedBadges();
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			// The base call runs first, so the back button is registered and the completion
			// callback has fired before the HUD and game state are changed.
			base.TransitionIn(onInComplete);

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

			ViewManager viewManager = ViewManager.Instance;

			viewManager.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
			ParkManager.currentParkManager.UnselectCurrentParkEntity();
			PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();

			// The career view removed here is added back by UI_CloseView.
			viewManager.RemoveView(ViewEnum.CareerView);

			EventSystem.Dispatch(GameStateEvent.CleanUIGameState);

			MemoryCleaner.CleanMemory();

			// Orientation handling is subscribed only while the view is shown and is removed in
			// TransitionOut.
			UILayoutUtils.OnOrientationChange += OnOrientationChange;
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			UILayoutUtils.OnOrientationChange -= OnOrientationChange;

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

			base.TransitionOut(onOutComplete);
		}

		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			UI_CloseView();
		}

		//####################################################################################################################
		//### UI CALLBACK

		public void UI_CloseView()
		{
			ViewManager.Instance.RemoveView(ViewEnum.IafView);

			// The HUD, career and regular HUD views are re-added, undoing the HUD reduction and
			// the career view removal from TransitionIn.
			ViewManager viewManager = ViewManager.Instance;
			viewManager.AddView(ViewEnum.MainHUDView);
			viewManager.AddView(ViewEnum.CareerView);
			viewManager.AddView(ViewEnum.RegularHUDView);

			EventSystem.Dispatch(GameStateEvent.NormalGameState);
		}

		//############################################################################################################
		//### ACHIEVEMENT METHODS

		public void SetSpecificAchievementProgress(AchievementProgress progress, string assetName)
		{
			var availableItemsCount = achievementItems.Count;

			// Every entry whose AssetName matches gets the progress, not just the first. If the
			// database has no data for the name, only the raw progress is applied.
			for (int i = 0; i < availableItemsCount; i++)
			{
				if (achievementItems[i].AssetName == assetName)
				{
					var achievementInfoData = achievementItems[i];
					var achievementData = AchievementDatabase.GetAchievementData(assetName);
					achievementItems[i].SetProgress(progress);

					if (achievementData != null)
					{
						SetNextMedalAchievement(achievementInfoData, progress, achievementData);
					}
				}
			}
		}

		/// <summary>
		/// For each button, counts the entries of its category whose progress is Resolved. For
		/// example, 3 resolved entries show "3", while 0 hides the badge.
		/// </summary>
		public void UpdateRedBadges()
		{
			var availableCategoryButtonsCount = categoryButtons.Count;

			for (int i = 0; i < availableCategoryButtonsCount; i++)
			{
				var categoryButton = categoryButtons[i];
				var completedAchievements = 0;

				var availableAchievementsCount = achievementItems.Count;

				for (int j = 0; j < availableAchievementsCount; j++)
				{
					var achievementInfoData = achievementItems[j];

					if (achievementInfoData.Filter == categoryButton.achievementCategory)
					{
						var achievementProgress = AchievementManager.Instance.GetAchievementProgress(achievementInfoData.AssetName);

						if (achievementProgress != null && achievementProgress.State == AchievementState.Resolved)
						{
							completedAchievements++;
						}
					}
				}

				categoryButton.redBadgeText.text = completedAchievements.ToString();
				categoryButton.redBadge.SetActive(completedAchievements > 0);
			}
		}

		/// <summary>
		/// Init available achievements.
		/// </summary>
		private void AchievementsInit()
		{
			achievementItems.Clear();
			achievementsTier.Clear();
			achievementsSolo.Clear();

			var availableAchievementsCount = AchievementDatabase.Achievements.Count;

			for (int i = 0; i < availableAchievementsCount; i++)
			{
				var achievementObject = AchievementDatabase.AchievementsDatabase[i];
				var achievementProgress = AchievementManager.Instance.GetAchievementProgress(achievementObject.assetName);

				// Skip tiers above the first one.
				if (achievementObject.tierNumber > 1)
				{
					continue;
				}

				// An entry is skipped when it is not in the game, or when it is hidden and has no
				// progress or is still InProgress. A hidden achievement therefore appears once its
				// progress reaches any other state.
				if (!achievementObject.isIn || (!achievementObject.visible && (achievementProgress == null || achievementProgress.State == AchievementState.InProgress)))
				{
					continue;
				}

				var achievementInfoData = Instantiate(achievementInfoPrefab).GetComponent<AchievementInfoData>();
				achievementInfoData.SetAchievementInfo(achievementObject, this);

				if (achievementProgress != null)
				{
					achievementInfoData.SetProgress(achievementProgress);

					SetNextMedalAchievement(achievementInfoData, achievementProgress, achievementObject);
				}
				else
				{
					// Without a progress record, the entry is shown as in progress with a value of
					// 0.
					achievementInfoData.SetProgressState(AchievementState.InProgress, 0);
				}

				// Entries are grouped here so tier entries come before solo entries, whatever
				// their database order.
				if (achievementObject.isTier)
				{
					achievementsTier.Add(achievementInfoData);
				}
				else
				{
					achievementsSolo.Add(achievementInfoData);
				}
			}

			achievementItems.AddRange(achievementsTier);
			achievementItems.AddRange(achievementsSolo);

			var achievementItemsCount = achievementItems.Count;
			for (int i = 0; i < achievementItemsCount; i++)
			{
				achievementItems[i].transform.SetParent(containerViewport, false);
			}
		}

		private void SetNextMedalAchievement(AchievementInfoData infoData, AchievementProgress progress, AchievementData achievement)
		{
			// Works on a copy of the database list, which is searched by
			// TryGetNextMedalAchievement.
			List<AchievementData> achievementsDatabase = new List<AchievementData>(AchievementDatabase.AchievementsDatabase);
			AchievementData nextAchievementData;

			// If it's medal, we need to SetAchievementInfo to its' correct value.
			if (infoData.IsMedalAchievement && TryGetNextMedalAchievement(achievement, achievementsDatabase, out nextAchievementData))
			{
				infoData.SetAchievementInfo(nextAchievementData, this);

				var availableNextTierProgress = AchievementManager.Instance.GetAchievementProgress(nextAchievementData.assetName);

				if (availableNextTierProgress != null)
				{
					infoData.SetProgress(availableNextTierProgress);
				}
				else
				{
					availableNextTierProgress = new AchievementProgress(nextAchievementData.assetName);
					availableNextTierProgress.Value = progress.Value;
					infoData.SetProgress(availableNextTierProgress);
				}

				// Check if it is not on its last tier, find for its' next available tier and set it as well.
				if (TryGetNextMedalAchievement(nextAchievementData, achievementsDatabase, out nextAchievementData))
				{
					infoData.SetAchievementInfo(nextAchievementData, this);

					availableNextTierProgress = AchievementManager.Instance.GetAchievementProgress(nextAchievementData.assetName);

					if (availableNextTierProgress != null)
					{
						infoData.SetProgress(availableNextTierProgress);
					}
					else
					{
						availableNextTierProgress = new AchievementProgress(nextAchievementData.assetName);
						availableNextTierProgress.Value = progress.Value;
						infoData.SetProgress(availableNextTierProgress);
					}
				}
			}
		}

		private bool TryGetNextMedalAchievement(AchievementData currentData, List<AchievementData> achievements, out AchievementData data)
		{
			var nextAchievementProgress = AchievementManager.Instance.GetAchievementProgress(currentData.assetName);

			// If next achievement has been seen by player, check for the new achievement.
			if (nextAchievementProgress != null && nextAchievementProgress.State == AchievementState.Closed)
			{
				// Builds the next tier's name by dropping the last character and appending
				// tierNumber + 1. For example, "Medal1" with tierNumber 1 becomes "Medal2". The
				// first achievement in list order whose name contains it is returned.
				string tempName = currentData.assetName.Remove(currentData.assetName.Length - 1) + (currentData.tierNumber + 1);
				var availableAchievementsCount = achievements.Count;

				for (int i = 0; i < availableAchievementsCount; i++)
				{
					var achievement = achievements[i];

					if (achievement.assetName.Contains(tempName))
					{
						data = achievement;
						return true;
					}
				}
			}

			// If the next achievement hasn't been seen, it means we're still in the current tier.
			data = new AchievementData();
			return false;
		}

		public void OnFilterSelected(AchievementFilterEnum filter)
		{
			currentFilter = filter;

			// The tab sound plays only when no other effect is playing, so effects do not overlap.
			if (!SoundManager.Instance.IsSoundFXPlaying())
			{
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
			}

			SetSelectedFilterUI(currentFilter);
			SetItemsVisibility(currentFilter);
		}

		private void InitFilters()
		{
			// Buttons are created in the enumeration order of the filter dictionary, and inactive
			// filters get no button.
			var achievementFilter = AchievementDatabase.AchievementFilterDatabase.GetEnumerator();

			while (achievementFilter.MoveNext())
			{
				AchievementFilter filter = achievementFilter.Current.Value;

				if (filter.isActive)
				{
					var categoryButton = Instantiate(categoryButtonPrefab);
					categoryButton.transform.SetParent(categoryButtonParent, false);
					categoryButton.achievementCategory = filter.filter;
					categoryButton.achievementsView = this;

					categoryButtons.Add(categoryButton);
				}
			}
		}

		private void SetSelectedFilterUI(AchievementFilterEnum filter)
		{
			var availableCategoryButtonsCount = categoryButtons.Count;

			for (int i = 0; i < availableCategoryButtonsCount; i++)
			{
				categoryButtons[i].Refresh(categoryButtons[i].achievementCategory == filter);
			}
		}

		private void SetItemsVisibility(AchievementFilterEnum filter)
		{
			// Resets the horizontal scroll to the start, so each category is shown from its first
			// entry.
			if (containerViewportParent)
			{
				containerViewportParent.horizontalNormalizedPosition = 0f;
			}

			foreach (var achievementInfoData in achievementItems)
			{
				// Compares against currentFilter, which every caller sets to the same filter
				// before this call.
				achievementInfoData.gameObject.SetActive(achievementInfoData.Filter == currentFilter);
			}
		}

		public override void UpdateView(object data)
		{
			if (data is object[])
			{
				// Expects element 0 to be the AchievementProgress and element 1 the asset name.
				// Other types make these casts throw.
				var progress = (AchievementProgress)((object[])data)[0];
				var assetName = (string)((object[])data)[1];

				SetSpecificAchievementProgress(progress, assetName);
				UpdateRedBadges();
			}
			else if (data is AchievementFilterEnum)
			{
				var filter = (AchievementFilterEnum)data;
				OnFilterSelected(filter);
			}
		}

		private void OnOrientationChange()
		{
			// When distanceValue is 0 or less, nothing changes and the previous offsets remain.
			// With 40 on the left side, offsetMin.x becomes 40 and offsetMax is restored. On the
			// right side, offsetMax.x becomes -40 and offsetMin is restored.
			UILayoutUtils.GetSideDistanceValue(out distanceValue, out isLeftSide);

			if (distanceValue > 0)
			{
				Vector2 viewportOffsetMin;

				if (isLeftSide)
				{
					viewportOffsetMin = containerViewportParent.viewport.offsetMin;
					viewportOffsetMin.x = distanceValue;
					containerViewportParent.viewport.offsetMin = viewportOffsetMin;
					containerViewportParent.viewport.offsetMax = containerViewportParentOffsetMax;
				}
				else
				{
					Vector2 viewportOffsetMax = containerViewportParent.viewport.offsetMax;
					viewportOffsetMax.x = -distanceValue;
					containerViewportParent.viewport.offsetMax = viewportOffsetMax;
					containerViewportParent.viewport.offsetMin = containerViewportParentOffsetMin;
				}
			}
		}
	}
}
