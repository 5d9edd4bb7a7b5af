/*
 * Tracks progress for each achievement, keyed by the AchievementData asset name, and turns park
 * and game activity into progress updates. Code dispatches AchievementGoal events carrying a goal
 * and a value. HandleEvent then sends each in-progress achievement of that goal to AddProgress
 * (cumulative), ChangeProgress (absolute) or CompleteTriggerAchievement (one-shot); each of these
 * marks completion, raises the bubble event and requests a save. Several string lists work as sets
 * of distinct placed items, and their counts feed the "every X" goals; InitializeAchievementLists
 * rebuilds them from the park and UpdateAchievementLists keeps them current. Load must run before
 * any save request, and routine saves are written only after list initialization has finished, at
 * most one per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Social;
using Copper.Module.ViewManagerSystem;
using UnityEngine;

namespace Evrivik.RCTM.Achievements
{
    /// <summary>
    /// Singleton observer for AchievementEvents: Load subscribes it, Dispose unsubscribes it, and
    /// HandleEvent is the entry point for every dispatched achievement event.
    /// </summary>
    public class AchievementManager : IEventObserver
    {
        /// <summary>
        /// Created lazily by Instance and set back to null by Dispose, so the next access after
        /// Dispose yields a fresh manager that needs Load again.
        /// </summary>
        private static AchievementManager instance;

        /// <summary>
        /// Progress by achievement id. It stays null until Load runs, so any method that reads it
        /// earlier throws.
        /// </summary>
        private Dictionary<string, AchievementProgress> achievements;

        public Dictionary<string, AchievementProgress> Achievements => achievements;

        /// <summary>
        /// Each of these lists is used as a set: entries are added only when absent, and its Count
        /// is the value dispatched for the matching goal. coastersPlaced holds coaster type names
        /// rather than entity ids.
        /// </summary>
        private List<string> coastersPlaced = new List<string>();
        private List<string> juniorRidesPlaced = new List<string>();
        private List<string> familyRidesPlaced = new List<string>();
        private List<string> thrillRidesPlaced = new List<string>();
        private List<string> everyCardPlaced = new List<string>();
        /// <summary>
        /// Holds the food type names of placed restaurants; its count feeds EveryFoodType.
        /// </summary>
        private List<string> foodTypePlaced = new List<string>();
        /// <summary>
        /// Identification names of placed flag props; its count feeds the SixFlags goal.
        /// </summary>
        private List<string> countryFlagsPlaced = new List<string>();
        /// <summary>
        /// This list and the two blueprint lists are the only ones LoadAchievements restores from
        /// the save file. It replaces them with the loaded list objects, so references taken
        /// earlier no longer see changes.
        /// </summary>
        private List<string> flyingObjectsTapped = new List<string>();
        private List<string> coasterBlueprintTypePlaced = new List<string>();
        private List<string> coasterBlueprintPlaced = new List<string>();

        /// <summary>
        /// Exposes the live list, not a copy, so callers that mutate it change this manager's state
        /// directly.
        /// </summary>
        public List<string> FlyingObjectsTapped
        {
            get { return flyingObjectsTapped; }
        }

        public List<string> CoasterBlueprintTypePlaced
        {
            get { return coasterBlueprintTypePlaced; }
        }

        public List<string> CoasterBlueprintPlaced
        {
            get { return coasterBlueprintPlaced; }
        }

        public static AchievementManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AchievementManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Set only when InitializeAchievementListsCoroutine finishes and cleared by Dispose; while
        /// it is false, SaveAchievements returns without writing.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Unlock achievements based on a cumulative value
        /// </summary>
        /// <param name="achievementId">The identifier of the achievement, as defined in the asset name of the AchievementData</param>
        /// <param name="value">Amount to add to the achievement progress</param>
        public void AddProgress(string achievementId, System.UInt64 value)
        {
            // Null or empty ids are ignored without creating an entry.
            if (achievementId == null || achievementId == string.Empty)
            {
                return;
            }

            // The threshold stays 0 when no AchievementData exists for the id, so any call then
            // completes the entry.
            float achievementValue = 0.0f;
            AchievementData data = AchievementDatabase.GetAchievementData(achievementId);

            if (data != null)
            {
                achievementValue = data.amount;
            }

            // Missing entries are created on demand, so progress is tracked even for ids never
            // seen in the save file.
            Achievements.TryGetValue(achievementId, out AchievementProgress achievement);

            if (achievement == null)
            {
                var newAchievement = new AchievementProgress(achievementId);
                Achievements[achievementId] = newAchievement;
                achievement = newAchievement;
            }

            // Completed entries are frozen and any further progress is dropped.
            if (achievement.IsComplete)
            {
                return;
            }

            //add value to the achievement
            System.UInt64 tempValue = achievement.Value;
            // Adds the new amount to the stored value and compares the sum, converted to float,
            // with the data's amount. Example: amount 10, stored 7, value 5 gives 12, which
            // completes the achievement and raises the bubble with its data.
            if ((achievement.Value = value + tempValue) >= achievementValue)
            {
                achievement.IsComplete = true;
                achievement.State = AchievementState.Resolved;
                EventSystem.Dispatch(AchievementEvents.AchievementBubble, data);
            }
            // Runs even when the entry is still incomplete, so the new running total is also
            // persisted; SaveAchievements batches the actual write.
            SaveAchievements();
        }

        /// <summary>
        /// Records a tapped flying object once per name and returns the live list; nothing is
        /// dispatched or saved here.
        /// </summary>
        public List<string> AddFlyingObjectNames(string name)
        {
            if (!flyingObjectsTapped.Contains(name))
            {
                flyingObjectsTapped.Add(name);
            }
            return flyingObjectsTapped;
        }

        /// <summary>
        /// Changes the achievement progress value.
        /// </summary>
        /// <param name="achievementId">The identifier of the achievement to update</param>
        /// <param name="value">The new value for the progress</param>
        public void ChangeProgress(string achievementId, System.UInt64 value)
        {
            // Same guard, threshold lookup and on-demand entry creation as AddProgress; only the
            // update step differs.
            if (achievementId == null || achievementId == string.Empty)
            {
                return;
            }

            float achievementValue = 0.0f;
            AchievementData data = AchievementDatabase.GetAchievementData(achievementId);

            if (data != null)
            {
                achievementValue = data.amount;
            }

            Achievements.TryGetValue(achievementId, out AchievementProgress achievement);

            if (achievement == null)
            {
                var newAchievement = new AchievementProgress(achievementId);
                Achievements[achievementId] = newAchievement;
                achievement = newAchievement;
            }

            if (achievement.IsComplete)
            {
                return;
            }

            //change achievement progression value
            achievement.Value = value;
            // The value replaces the stored one instead of adding to it, so an in-progress value
            // can also go down. Example: with amount 5, value 5 completes the entry while value 4
            // leaves it in progress.
            if (value >= achievementValue)
            {
                achievement.IsComplete = true;
                achievement.State = AchievementState.Resolved;
                EventSystem.Dispatch(AchievementEvents.AchievementBubble, data);
            }

            SaveAchievements();

        }

        /// <summary>
        /// Triggers an achievement
        /// </summary>
        /// <param name="achievementId">The identifier of the achievement to trigger.</param>
        public void CompleteTriggerAchievement(string achievementId)
        {
            // Unlike the two other update methods, this one never consults the data's amount: one
            // call finishes any incomplete entry.
            if (achievementId == null || achievementId == string.Empty)
            {
                return;
            }

            Achievements.TryGetValue(achievementId, out AchievementProgress achievement);

            if (achievement == null)
            {
                var newAchievement = new AchievementProgress(achievementId);
                Achievements[achievementId] = newAchievement;
                achievement = newAchievement;
            }

            if (achievement.IsComplete)
            {
                return;
            }

            //set it to complete
            achievement.Value = 1;
            // Value is fixed at 1 whatever the data's amount is.
            achievement.IsComplete = true;
            achievement.State = AchievementState.Resolved;
            // The data is looked up only here, after completion; a null result for an unknown id
            // is passed to the bubble event as it is.
            AchievementData data = AchievementDatabase.GetAchievementData(achievementId);
            EventSystem.Dispatch(AchievementEvents.AchievementBubble, data);

            SaveAchievements();
        }

        //method to reset all the flags in this class
        private void ResetAllFlags()
        {
            // Clears every collection in place, and the dictionary object itself stays allocated.
            // Dispose calls this only after writing any pending save, so the cleared state is not
            // what that save contains.
            achievements.Clear();
            coastersPlaced.Clear();
            juniorRidesPlaced.Clear();
            familyRidesPlaced.Clear();
            thrillRidesPlaced.Clear();
            everyCardPlaced.Clear();
            foodTypePlaced.Clear();
            countryFlagsPlaced.Clear();
            flyingObjectsTapped.Clear();
            coasterBlueprintTypePlaced.Clear();
            coasterBlueprintPlaced.Clear();
        }

        /// <summary>
        /// Requests a save. It returns early until the lists are initialized, closes the game with
        /// a localized error if nothing was loaded, and otherwise schedules LateSave once however
        /// many times it is called before that runs.
        /// </summary>
        public void SaveAchievements()
        {
            if (!isInitialized)
            {
                return;
            }

            // isLoaded is set by LoadAchievements; a save request that comes before it shuts the
            // game down through SystemManager.
            if (!isLoaded)
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "AchievementManager:SaveAchievements");
                return;
            }

            // needLateSave merges requests: the first call starts LateSave, and later calls only
            // find the flag already set.
            if (!needLateSave)
            {
                needLateSave = true;
                CoroutineRunner.RunCoroutine(LateSave());
            }

            //Fire event using an object or else it'll hurt perfomance when poping new card
            SetAchievementCheckMark();
        }

        /// <summary>
        /// Writes one frame after the first request of a batch. Dispose clears needLateSave after
        /// saving directly, so a LateSave still pending at that point writes nothing.
        /// </summary>
        private IEnumerator LateSave()
        {
            yield return null; // Wait one frame
            if (needLateSave)
            {
                needLateSave = false;
                // The save object is built from this manager at write time, so it includes every
                // change made during the waited frame.
                SaveData<AchievementManager, AchievementSaveData>.CreateSaveDataObject(this).Save();
            }
        }

        public void Load()
        {
            // Subscribes HandleEvent to AchievementEvents; Dispose removes the subscription.
            EventSystem.Register(this, typeof(AchievementEvents));

            // The database must exist before InitializeSpecificAchievements rewrites the amounts
            // of its entries.
            AchievementDatabase.InitializeAchievementDatabase();
            InitializeSpecificAchievements();

            // A fresh dictionary replaces any earlier one before the save file is read.
            achievements = new Dictionary<string, AchievementProgress>();
            LoadAchievements();
        }

        private bool isLoaded;

        /// <summary>
        /// Rebuilds the dictionary from parallel lists in the save file: index i of achievementsId,
        /// isComplete, state, startTime and the value lists all describe the same achievement.
        /// </summary>
        private void LoadAchievements()
        {
            // Marked as loaded before reading, so a missing save file still counts as loaded and
            // later saves are allowed.
            isLoaded = true;

            AchievementSaveData saveFile = SaveData<AchievementManager, AchievementSaveData>.LoadSaveData();
            if (saveFile == null)
            {
                return;
            }

            achievements.Clear();

            // In the main park with a non-empty value list, progress comes from value cast to
            // ulong. Otherwise it comes from values when that list has an entry at i, and stays at
            // its default when it does not.
            bool isPlayingMainPark = SystemManager.IsPlayingMainPark() && saveFile.value.Count > 0;

            for (int i = 0, countAchievements = saveFile.achievementsId.Count; i < countAchievements; i++)
            {
                AchievementProgress achievementProgress = new AchievementProgress(saveFile.achievementsId[i]);

                if (isPlayingMainPark)
                {
                    achievementProgress.Value = (ulong)saveFile.value[i];
                }
                else if (saveFile.values.Count > i)
                {
                    achievementProgress.Value = saveFile.values[i];
                }

                // isComplete, state and startTime are indexed without a length check, so each must
                // hold at least as many entries as achievementsId.
                achievementProgress.IsComplete = saveFile.isComplete[i];
                achievementProgress.State = saveFile.state[i];

                // A null or empty start time string gives a null StartTime instead of a parsed
                // date.
                DateTime? startTime = !string.IsNullOrEmpty(saveFile.startTime[i])
                    ? JsonUtilityX.String2DateTime(saveFile.startTime[i])
                    : (DateTime?)null;
                achievementProgress.StartTime = startTime;

                // Dictionary.Add throws if the save file contains the same id twice.
                achievements.Add(achievementProgress.AchievementId, achievementProgress);

                // Runs for each loaded entry, so claimed achievements whose unlock card is not
                // owned are handled during load.
                GiveAlreadyCompletedStatue(achievementProgress);
            }

            // These lists are taken by reference from the save object; the other placement sets
            // are not restored here and are rebuilt from the park later.
            flyingObjectsTapped = saveFile.flyingObjectsTapped;
            coasterBlueprintTypePlaced = saveFile.coasterBlueprintTypePlaced;
            coasterBlueprintPlaced = saveFile.coasterBlueprintPlaced;

            // After the main-park branch has read the value list, a save is requested through
            // SaveAchievements and passes through its checks.
            if (isPlayingMainPark)
            {
                SaveAchievements();
            }
        }

        /// <summary>
        /// Tears down the singleton: unsubscribes, writes any pending save at once, clears state,
        /// stops list initialization and drops the instance.
        /// </summary>
        public void Dispose()
        {
            EventSystem.Unregister(this, typeof(AchievementEvents));
            // The pending save has to be written before ResetAllFlags; otherwise the cleared
            // collections would be what the next write sees.
            if (needLateSave)
            {
                needLateSave = false;
                SaveData<AchievementManager, AchievementSaveData>.CreateSaveDataObject(this).Save();
            }
            ResetAllFlags();
            // Stopping the coroutine keeps it from dispatching goals or setting isInitialized
            // after teardown.
            if (initializedListsCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(initializedListsCoroutine);
                initializedListsCoroutine = null;
            }
            isInitialized = false;
            instance = null;
        }

        /// <summary>
        /// Overwrites the amount of each "every X" achievement with the current count from
        /// CardDatabase, so completion thresholds follow the card catalog. Goals missing from the
        /// dictionary are skipped. Example: with 12 thrill ride cards, every EveryThrillRides entry
        /// requires 12 distinct thrill rides placed.
        /// </summary>
        private void InitializeSpecificAchievements()
        {
            Dictionary<AchievementGoalEnum, List<AchievementData>> achievementsDataDict = AchievementDatabase.AchievementsDataByGoal;
            List<AchievementData> temp = new List<AchievementData>();

            if (achievementsDataDict.TryGetValue(AchievementGoalEnum.EveryItems, out temp))
            {
                // Here i holds the entry count and j is the index, so the loop walks every entry
                // registered for the goal.
                for (int i = temp.Count, j = 0; j < i; j++)
                {
                    temp[j].amount = CardDatabase.GetRegularPlaceableItemsCount();
                }
            }

            if (achievementsDataDict.TryGetValue(AchievementGoalEnum.EveryJuniorRides, out temp))
            {
                for (int i = temp.Count, j = 0; j < i; j++)
                {
                    temp[j].amount = CardDatabase.GetRideCountByType(FilterEnum.Junior);
                }
            }

            if (achievementsDataDict.TryGetValue(AchievementGoalEnum.EveryFamilyRides, out temp))
            {
                for (int i = temp.Count, j = 0; j < i; j++)
                {
                    temp[j].amount = CardDatabase.GetRideCountByType(FilterEnum.Family);
                }
            }

            if (achievementsDataDict.TryGetValue(AchievementGoalEnum.EveryThrillRides, out temp))
            {
                for (int i = temp.Count, j = 0; j < i; j++)
                {
                    temp[j].amount = CardDatabase.GetRideCountByType(FilterEnum.Thrill);
                }
            }

            if (achievementsDataDict.TryGetValue(AchievementGoalEnum.EveryCoasterType, out temp))
            {
                for (int i = temp.Count, j = 0; j < i; j++)
                {
                    temp[j].amount = CardDatabase.GetCoasterCount();
                }
            }

            // Blueprint completion is measured against the number of premade blueprints.
            if (achievementsDataDict.TryGetValue(AchievementGoalEnum.UseAllBlueprints, out temp))
            {
                for (int i = temp.Count, j = 0; j < i; j++)
                {
                    temp[j].amount = CardDatabase.GetPremadeBlueprintCount();
                }
            }
        }

        /// <summary>
        /// Acts only on entries that are complete and Closed (claimed). If the card the achievement
        /// unlocks is not owned, it is granted through a one-card pack named "achievement", and
        /// RefreshStatue then runs for that card.
        /// </summary>
        private void GiveAlreadyCompletedStatue(AchievementProgress achievement)
        {
            if (achievement.IsComplete && achievement.State == AchievementState.Closed)
            {
                BaseCardData card = CardInventory.Instance.GetCardOfAchievementUnlock(achievement.AchievementId);
                if (card != null && !card.IsCardOwned())
                {
                    CardPack pack = new CardPack();
                    pack.identificationName = "achievement";
                    pack.AddCard(card, 1);
                    pack.OpenPack(false);

                    RefreshStatue(card);
                }
            }
        }

        /// <summary>
        /// For tiered data above tier 1, dispatches one SwapEntity event for each card in the tier
        /// list, with the payload [tierCard, card]. Cards without an achievementUnlock, untiered
        /// data and tier 1 dispatch nothing.
        /// </summary>
        public void RefreshStatue(BaseCardData card)
        {
            string achievementId = card.achievementUnlock;
            if (achievementId != null && achievementId != string.Empty)
            {
                AchievementData data = AchievementDatabase.GetAchievementData(card.achievementUnlock);

                if (data != null && data.isTier && data.tierNumber > 1)
                {
                    List<BaseCardData> tierAchievements = AchievementDatabase.GetAchievementTierCard(card.achievementUnlock);
                    for (int i = 0, j = tierAchievements.Count; i < j; i++)
                    {
                        BaseCardData tierCard = tierAchievements[i];
                        EventSystem.Dispatch(ParkEditorEvent.SwapEntity, new object[]
                        {
                            tierCard, card
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes the id, value and completion flag of each tracked entry to the Unity log.
        /// </summary>
        public void LogAllAchievements()
        {
            foreach (KeyValuePair<string, AchievementProgress> pair in achievements)
            {
                Debug.Log(pair.Value.AchievementId + " " + pair.Value.Value + " " + pair.Value.IsComplete);
            }
        }

        #region Achievements Actions
        /// <summary>
        /// Opens the achievement view on the filter of the first database entry, in database order,
        /// that has no pack id and is in progress. When no entry matches, the view opens with
        /// filter None.
        /// </summary>
        public void OpenOnGoingTrophyAchievementView()
        {
            AchievementFilterEnum filter = AchievementFilterEnum.None;

            foreach (AchievementData item in AchievementDatabase.AchievementsDatabase)
            {
                AchievementProgress progress = GetAchievementProgress(item.assetName);

                if (string.IsNullOrEmpty(item.packID) && progress != null && progress.State == AchievementState.InProgress)
                {
                    filter = item.filter;
                    break;
                }
            }

            ViewManager.Instance.AddView((int)ViewEnum.AchievementView, filter);
        }

        /// <summary>
        /// Returns null for unknown names instead of creating an entry, unlike the update methods.
        /// </summary>
        public AchievementProgress GetAchievementProgress(string assetName)
        {
            if (achievements.TryGetValue(assetName, out AchievementProgress achievementProgress))
            {
                return achievementProgress;
            }

            return null;
        }
        #endregion Achievements Actions

        #region EventSystem callback

        /// <summary>
        /// All events are ignored while visiting a friend's park or when the database is empty, so
        /// no progress changes in those cases.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (SystemManager.IsVisitingFriendPark())
            {
                return;
            }

            if (AchievementDatabase.AchievementsDatabase.Count <= 0)
            {
                return;
            }

            if (gameEvent is AchievementEvents @event)
            {
                switch (@event)
                {
                    case AchievementEvents.ClaimAchievement:

                        // A non-string payload makes this cast throw; a null payload passes the
                        // cast and is rejected by the check below.
                        string achievementId = (string)data;
                        if (achievementId == null || achievementId == string.Empty)
                        {
                            return;
                        }

                        // Claims for untracked ids or for ids without data are ignored.
                        if (!Achievements.TryGetValue(achievementId, out AchievementProgress achievementProgress))
                        {
                            return;
                        }

                        AchievementData achievementData = AchievementDatabase.GetAchievementData(achievementId);
                        if (achievementData == null)
                        {
                            return;
                        }

                        //mark that the achievement has been acknowledge
                        achievementProgress.State = AchievementState.Closed;
                        // The Closed state is requested for saving before the reward is paid. From
                        // the next load on, GiveAlreadyCompletedStatue treats this entry as
                        // claimed.
                        SaveAchievements();

                        //Give reward to player
                        Wallet.Instance.AddHardCurrency(achievementData.ticketReward);//only tickets
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward);

                        //send data
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.AchievementCompleteEventName, new Dictionary<string, object>
                        {
                            { "achievementID", achievementProgress.AchievementId },
                            { "achievementPlayerLevel", Account.Instance.PlayerLevel }
                        });


                        // The view is refreshed only when it is open; the payload is the progress
                        // entry followed by its id.
                        if (!ViewManager.Instance.IsActiveView((int)ViewEnum.AchievementView))
                        {
                            return;
                        }

                        ViewManager.Instance.UpdateView(
                            (int)ViewEnum.AchievementView, new object[] { achievementProgress, achievementId });

                        break;

                    case AchievementEvents.AchievementGoal:
                        //data[0] is AchievementGoalEnum and data[1] is the value
                        if (data is object[])
                        {
                            List<AchievementData> tempList = new List<AchievementData>();
                            AchievementGoalEnum goalEnum = (AchievementGoalEnum)((object[])data)[0];
                            UInt64 value = 0;
                            // The value may arrive boxed as UInt64 or as int; any other boxed type
                            // makes the int unboxing below throw. List counts, for example, arrive
                            // as int.
                            if (((object[])data)[1] is UInt64)
                            {
                                UInt64 resultValue = (UInt64)((object[])data)[1];
                                value = resultValue;
                            }
                            else
                            {
                                int resultValue = (int)((object[])data)[1];

                                value = (System.UInt64)resultValue;
                            }

                            // Every achievement that shares the goal is visited, so one event can
                            // advance several tiers at once.
                            if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(goalEnum,
                                out tempList))
                            {
                                for (int i = tempList.Count, j = 0; j < i; j++)
                                {
                                    AchievementData achievement = tempList[j];
                                    // Entries whose isIn flag is false are skipped entirely.
                                    if (!achievement.isIn)
                                    {
                                        continue;
                                    }
                                    var achievementProg = GetAchievementProgress(achievement.assetName);
                                    // Only achievements that are untracked or still InProgress are
                                    // updated. Resolved (completed, unclaimed) and Closed
                                    // (claimed) entries never move again.
                                    if (achievementProg == null || achievementProg.State == AchievementState.InProgress)
                                    {
                                        // Goals are split by how the value is applied. Counters
                                        // are added through AddProgress, current totals replace
                                        // the stored value through ChangeProgress, and one-shot
                                        // conditions complete the entry and ignore the value.
                                        // Goals outside these groups change nothing but still
                                        // refresh an open view.
                                        switch (goalEnum)
                                        {
                                            case AchievementGoalEnum.SpendCoins:
                                            case AchievementGoalEnum.GatherCoins:
                                            case AchievementGoalEnum.PeepBubble:
                                            case AchievementGoalEnum.CarHonk:
                                            case AchievementGoalEnum.TouchFlyingOne:
                                            case AchievementGoalEnum.TouchFlyingAll:
                                            case AchievementGoalEnum.PopNegativeBubbles:
                                            case AchievementGoalEnum.UseBillboardLandmarkCount:
                                            case AchievementGoalEnum.PopPositiveBubbles:
                                                AddProgress(achievement.assetName, value);
                                                break;
                                            case AchievementGoalEnum.ParkValue:
                                            case AchievementGoalEnum.PeepCount:
                                            case AchievementGoalEnum.PeepSatisfaction:
                                            case AchievementGoalEnum.EveryCoasterType:
                                            case AchievementGoalEnum.EveryJuniorRides:
                                            case AchievementGoalEnum.EveryFamilyRides:
                                            case AchievementGoalEnum.EveryThrillRides:
                                            case AchievementGoalEnum.EveryItems:
                                            case AchievementGoalEnum.BathroomsCount:
                                            case AchievementGoalEnum.InfoBoothCount:
                                            case AchievementGoalEnum.MechanicalCount:
                                            case AchievementGoalEnum.DecoValue:
                                            case AchievementGoalEnum.EveryFoodType:
                                            case AchievementGoalEnum.JanitorCount:
                                            case AchievementGoalEnum.InvertedSpecialInsert:
                                            case AchievementGoalEnum.ColoredBuilding:
                                            case AchievementGoalEnum.SixFlags:
                                            case AchievementGoalEnum.FriendsCount:
                                            case AchievementGoalEnum.UseAllBlueprints:
                                            case AchievementGoalEnum.UseBlueprint:
                                            case AchievementGoalEnum.UseTypeBlueprint:
                                            case AchievementGoalEnum.LaunchedScenarioCount:
                                                ChangeProgress(achievement.assetName, value);
                                                break;
                                            case AchievementGoalEnum.BadPeepSatisfaction:
                                            case AchievementGoalEnum.CoasterIntensity:
                                            case AchievementGoalEnum.CoasterExcitement:
                                            case AchievementGoalEnum.CoasterNausea:
                                            case AchievementGoalEnum.PerfectCoaster:
                                            case AchievementGoalEnum.CoasterLength:
                                            case AchievementGoalEnum.CoasterHeight:
                                            case AchievementGoalEnum.CoasterSpeed:
                                            case AchievementGoalEnum.UpInSmoke:
                                            case AchievementGoalEnum.MoreAirTimeThenDrops:
                                                CompleteTriggerAchievement(achievement.assetName);
                                                break;
                                            default:
                                                break;
                                        }

                                        // The entry is read again because the call above may have
                                        // just created it when it was untracked.
                                        if (ViewManager.Instance.IsActiveView((int)ViewEnum.AchievementView))
                                        {
                                            achievementProg = GetAchievementProgress(achievement.assetName);
                                            ViewManager.Instance.UpdateView(
                                                (int)ViewEnum.AchievementView, new object[] { achievementProg, achievement.assetName });
                                        }
                                    }
                                }
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Handle of the running list initialization, kept so that a restart or Dispose can stop
        /// it.
        /// </summary>
        private IEnumerator initializedListsCoroutine;

        /// <summary>
        /// Restarts the scan; any run still in progress is stopped first, so two scans never fill
        /// the sets at the same time.
        /// </summary>
        public void InitializeAchievementLists()
        {
            if (initializedListsCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(initializedListsCoroutine);
                initializedListsCoroutine = null;
            }
            initializedListsCoroutine = InitializeAchievementListsCoroutine();
            CoroutineRunner.RunCoroutine(initializedListsCoroutine);
        }

        /// <summary>
        /// Scans the current park once, spreading the work over frames, to seed the placement sets
        /// and dispatch an AchievementGoal for each count-based goal. It then marks the manager
        /// initialized, which allows saves. The sets are not cleared first, but since they hold
        /// only distinct ids, a rescan adds only what is missing.
        /// </summary>
        private IEnumerator InitializeAchievementListsCoroutine()
        {
            if (SystemManager.IsVisitingFriendPark())
            {
                yield break;
            }

            if (AchievementDatabase.AchievementsDatabase.Count <= 0)
            {
                yield break;
            }

            List<ParkEntity> parkEntitiesList = ParkManager.currentPark.GetParkEntities();
            if (parkEntitiesList != null && parkEntitiesList.Count > 0)
            {
                // Customized entities are counted across all entities, before the filter below
                // excludes seasonal, achievement-unlock and compound items.
                int coloredBuildings = 0;
                for (int i = 0; i < parkEntitiesList.Count; i++)
                {
                    ParkEntity entity = parkEntitiesList[i];

                    if (entity.IsEntityCustomized())
                    {
                        coloredBuildings++;
                    }

                    if (entity.parkEntityData.seasonal == FilterEnum.None &&
                        string.IsNullOrEmpty(entity.parkEntityData.achievementUnlock) &&
                        entity.parkEntityData.subCategory !=
                        SubCategoryEnum.Compound) //Check if is not seasonal, is not a achievement item and not a mini-ride from compound
                    {
                        // Each distinct identification name counts once toward EveryItems, however
                        // many copies of it are placed.
                        if (!everyCardPlaced.Contains(entity.parkEntityData.identificationName))
                        {
                            everyCardPlaced.Add(entity.parkEntityData.identificationName);
                        }

                        // Flat rides go into the set for their filter; flat rides with any other
                        // filter are not tracked by category.
                        if (ParkEntityIdentityHelper.IsParkEntityFlatRide(entity.parkEntityData))
                        {
                            switch (entity.parkEntityData.filter)
                            {
                                case FilterEnum.Junior:
                                    if (!juniorRidesPlaced.Contains(entity.parkEntityData.identificationName))
                                    {
                                        juniorRidesPlaced.Add(entity.parkEntityData.identificationName);
                                    }
                                    break;
                                case FilterEnum.Family:
                                    if (!familyRidesPlaced.Contains(entity.parkEntityData.identificationName))
                                    {
                                        familyRidesPlaced.Add(entity.parkEntityData.identificationName);
                                    }
                                    break;
                                case FilterEnum.Thrill:
                                    if (!thrillRidesPlaced.Contains(entity.parkEntityData.identificationName))
                                    {
                                        thrillRidesPlaced.Add(entity.parkEntityData.identificationName);
                                    }
                                    break;
                            }
                        }
                        else if (ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
                        {
                            // Coasters are recorded by coaster type, so two coasters of the same
                            // type count once.
                            BaseCoasterData coasterData = entity.parkEntityData as BaseCoasterData;
                            if (!coastersPlaced.Contains(coasterData.coasterType.ToString()))
                            {
                                coastersPlaced.Add(coasterData.coasterType.ToString());
                            }
                        }
                        else if (ParkEntityIdentityHelper.IsParkEntityResto(entity.parkEntityData))
                        {
                            RestoData restoData = entity.parkEntityData as RestoData;
                            if (!foodTypePlaced.Contains(restoData.foodType.ToString()))
                            {
                                foodTypePlaced.Add(restoData.foodType.ToString());
                            }
                        }
                        else if (ParkEntityIdentityHelper.IsParkEntityProp(entity) && // Is Prop
                                 entity.parkEntityData.filter == FilterEnum.Flag) // Is Flag
                        {
                            if (!countryFlagsPlaced.Contains(entity.parkEntityData.identificationName))
                            {
                                countryFlagsPlaced.Add(entity.parkEntityData.identificationName);
                            }
                        }
                        // Yielding one frame per entity that passed the filter spreads the scan of
                        // a large park over many frames.
                        yield return null;
                    }
                }

                // Each goal is dispatched separately, with a frame in between, and HandleEvent
                // applies these counts through ChangeProgress. Example: three distinct family
                // rides placed dispatch EveryFamilyRides with 3, which completes any such
                // achievement whose amount is 3 or less.
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.EveryItems, everyCardPlaced.Count});
                yield return null;
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.EveryJuniorRides, juniorRidesPlaced.Count});
                yield return null;
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.EveryFamilyRides, familyRidesPlaced.Count});
                yield return null;
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.EveryThrillRides, thrillRidesPlaced.Count});
                yield return null;
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.EveryCoasterType, coastersPlaced.Count});
                yield return null;
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.EveryFoodType, foodTypePlaced.Count});
                yield return null;
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.SixFlags, countryFlagsPlaced.Count});
                yield return null;
                if (ParkManager.currentPark != null)
                {
                    EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                        new object[] { AchievementGoalEnum.BathroomsCount, ParkManager.currentPark.GetBathroomsCount()});
                    yield return null;
                }

                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.ColoredBuilding, coloredBuildings});
                yield return null;
                // Coverage goals receive the world coverage scaled by 100 and floored.
                DispatchCoverageAchievement(CoverageSystem.CoverageType.Infobooth);
                yield return null;
                DispatchCoverageAchievement(CoverageSystem.CoverageType.Janitor);
                yield return null;
                DispatchCoverageAchievement(CoverageSystem.CoverageType.Maintenance);
                yield return null;
                // The decoration check runs right away; the coaster and broken-ride checks start
                // their own coroutines, which this scan does not wait for.
                UpdateAverageDecorationData();
                yield return null;
                CheckCoasterAchievementsData();
                yield return null;
                CheckBrokenRideAchievementsData();
                yield return null;
            }

            // These two goals are dispatched even when the park has no entities.
            EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                new object[] { AchievementGoalEnum.LaunchedScenarioCount, GetNumberOfCompletedScenario() });

            EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                new object[] { AchievementGoalEnum.FriendsCount, SocialPlatformsManager.Instance.GetFriendsList().Count });

            SaveAchievements();
            // From here on, SaveAchievements writes instead of returning early.
            isInitialized = true;
            initializedListsCoroutine = null;
        }

        /// <summary>
        /// Keeps the placement sets current when one entity is added or removed; isFastRemoval
        /// skips the customized-building recount.
        /// </summary>
        public void UpdateAchievementLists(ParkEntity entity, bool isAdding, bool isFastRemoval)
        {
            if (!isFastRemoval && entity.IsEntityCustomized())
            {
                CheckCustomizedBuildings();
            }

            if (entity.parkEntityData.seasonal != FilterEnum.None ||
                !string.IsNullOrEmpty(entity.parkEntityData.achievementUnlock) ||
                entity.parkEntityData.subCategory ==
                SubCategoryEnum.Compound) //Check if is seasonal or achievementUnlock, it adds nothing
            {
                return;
            }

            // On removal, an id leaves the sets only when no other entity with the same
            // identification name remains in the park. Example: removing one of two entities with
            // the same id changes nothing.
            if (!isAdding)
            {
                List<ParkEntity> allSameTypedEntities =
                    ParkManager.currentPark.GetParkEntitiesById(entity.parkEntityData.identificationName);
                if (allSameTypedEntities != null && allSameTypedEntities.Count > 0)
                {
                    return;
                }
            }

            // Every eligible entity counts toward EveryItems before its category-specific set is
            // updated.
            FillAchievementList(entity.parkEntityData.identificationName, everyCardPlaced, isAdding,
                AchievementGoalEnum.EveryItems);

            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(entity.parkEntityData))
            {
                switch (entity.parkEntityData.filter)
                {
                    case FilterEnum.Junior:
                        FillAchievementList(entity.parkEntityData.identificationName, juniorRidesPlaced, isAdding,
                            AchievementGoalEnum.EveryJuniorRides);
                        break;
                    case FilterEnum.Family:
                        FillAchievementList(entity.parkEntityData.identificationName, familyRidesPlaced, isAdding,
                            AchievementGoalEnum.EveryFamilyRides);
                        break;
                    case FilterEnum.Thrill:
                        FillAchievementList(entity.parkEntityData.identificationName, thrillRidesPlaced, isAdding,
                            AchievementGoalEnum.EveryThrillRides);
                        break;
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
            {
                BaseCoasterData coasterData = entity.parkEntityData as BaseCoasterData;
                FillAchievementList(coasterData.coasterType.ToString(), coastersPlaced, isAdding,
                    AchievementGoalEnum.EveryCoasterType);
            }
            else if (ParkEntityIdentityHelper.IsParkEntityResto(entity.parkEntityData))
            {
                RestoData restoData = entity.parkEntityData as RestoData;
                FillAchievementList(restoData.foodType.ToString(), foodTypePlaced, isAdding,
                    AchievementGoalEnum.EveryFoodType);
            }
            else if (ParkEntityIdentityHelper.IsParkEntityDataBathroomBooth(entity.parkEntityData))
            {
                // Bathrooms have no set; the park's current bathroom count is sent directly.
                EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                    new object[] { AchievementGoalEnum.BathroomsCount, ParkManager.currentPark.GetBathroomsCount()});
            }
            else if (ParkEntityIdentityHelper.IsParkEntityProp(entity) && // Is Prop
                     entity.parkEntityData.filter == FilterEnum.Flag) // Is Flag
            {
                FillAchievementList(entity.parkEntityData.identificationName, countryFlagsPlaced, isAdding,
                    AchievementGoalEnum.SixFlags);
            }
        }

        /// <summary>
        /// Dispatches one DecoValue event per DecoValue achievement, each carrying the number of
        /// rides whose average decoration meets that achievement's value.
        /// </summary>
        public void UpdateAverageDecorationData()
        {
            List<AchievementData> tempList = new List<AchievementData>();

            if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.DecoValue,
                out tempList))
            {
                for (int i = tempList.Count, j = 0; j < i; j++)
                {
                    var ridesCount = ParkManager.currentPark.GetRidesCountWithAverageDecoration(tempList[j].value);
                    EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                        new object[] { AchievementGoalEnum.DecoValue, ridesCount});
                }
            }
        }

        /// <summary>
        /// Records a used blueprint by id and by coaster type, dispatching UseBlueprint or
        /// UseTypeBlueprint when either is new. It then dispatches the distinct blueprint count for
        /// UseAllBlueprints on every call.
        /// </summary>
        public void UpdateBlueprintAchievementsLists(string blueprintId, CoasterTypeEnum type)
        {
            FillAchievementList(blueprintId, coasterBlueprintPlaced, true, AchievementGoalEnum.UseBlueprint);
            FillAchievementList(type.ToString(), coasterBlueprintTypePlaced, true, AchievementGoalEnum.UseTypeBlueprint);

            EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                new object[] { AchievementGoalEnum.UseAllBlueprints, coasterBlueprintPlaced.Count});
        }

        /// <summary>
        /// Adds or removes id, then dispatches the goal with the new count. Adding an id that is
        /// already present dispatches nothing, while a removal always dispatches, even when id was
        /// absent. Example: with list [A, B], adding C dispatches 3 and adding B again dispatches
        /// nothing.
        /// </summary>
        private void FillAchievementList(string id, List<string> list, bool isAdding, AchievementGoalEnum goal)
        {
            bool wasChanged = false;
            if (isAdding)
            {
                if (!list.Contains(id))
                {
                    list.Add(id);
                    wasChanged = true;
                }
            }
            else
            {
                list.Remove(id);
                wasChanged = true;
            }

            if (wasChanged)
            {
                EventSystem.Dispatch(AchievementEvents.AchievementGoal, new object[] { goal, list.Count});
            }
        }

        /// <summary>
        /// Starts a coroutine that checks every placed coaster once coasters are loaded; this
        /// method returns before any check runs.
        /// </summary>
        public void CheckCoasterAchievementsData()
        {
            CoroutineRunner.RunCoroutine(CheckCoasterAchievementsDataCoroutine());
        }

        IEnumerator CheckCoasterAchievementsDataCoroutine()
        {
            // Waits at least one frame, then keeps waiting until CoasterEditor reports that
            // coasters are loaded.
            do
            {
                yield return null;
            }
            while (!CoasterEditor.areCoastersLoaded);

            List<ParkEntity> coasterEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.BYO); //BYO = Coaster
            if (coasterEntities != null)
            {
                foreach (ParkEntity coasterEntity in coasterEntities)
                {
                    // One coaster is checked per frame.
                    CheckCoasterAchievementsData(coasterEntity);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Starts a coroutine that triggers UpInSmoke when every ride is broken.
        /// </summary>
        public void CheckBrokenRideAchievementsData()
        {
            CoroutineRunner.RunCoroutine(CheckBrokenRideAchievementsCoroutine());
        }

        IEnumerator CheckBrokenRideAchievementsCoroutine()
        {
            do
            {
                yield return null;
            }
            while (!CoasterEditor.areCoastersLoaded);

            List<ParkEntity> rides = ParkManager.currentPark.GetAllRides();

            if (rides != null)
            {
                List<AchievementData> tempList = new List<AchievementData>();

                if (!AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.UpInSmoke,
                    out tempList))
                {
                    yield break;
                }

                // For each UpInSmoke entry whose value the ride count reaches, every ride must be
                // breakable and broken. The first ride without a BreakableBrick, or one that is
                // not broken, ends the whole coroutine, so later entries are not checked either.
                // Example: value 3 and four rides that are all broken dispatch UpInSmoke once.
                foreach (var achievement in tempList)
                {
                    if (rides.Count >= achievement.value)
                    {
                        foreach (var ride in rides)
                        {
                            var breakableBrick = ride.construction.GetBrick<BreakableBrick>();

                            if (breakableBrick != null)
                            {
                                if (!breakableBrick.IsBroken)
                                {
                                    yield break;
                                }
                            }
                            else
                            {
                                yield break;
                            }
                        }

                        EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                            new object[] { AchievementGoalEnum.UpInSmoke, 1 });
                    }
                }
            }
        }

        /// <summary>
        /// Runs the coaster-property goals for one entity; anything that is not an open coaster is
        /// skipped.
        /// </summary>
        public void CheckCoasterAchievementsData(ParkEntity entity)
        {
            if (!(ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData) && entity.IsOpen))
            {
                return;
            }

            CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();
            if (brick != null)
            {
                CheckCoasterProperty(AchievementGoalEnum.CoasterLength, brick.GetCoasterLength());
                CheckCoasterProperty(AchievementGoalEnum.CoasterSpeed, brick.GetCoasterSpeed());
                CheckCoasterProperty(AchievementGoalEnum.CoasterHeight, brick.GetCoasterHeight());

                // Air time longer than drop time triggers MoreAirTimeThenDrops; the trigger
                // handler ignores the 1.
                if (brick.GetCoasterAirTime() > brick.GetCoasterDropTime())
                {
                    EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                        new object[] { AchievementGoalEnum.MoreAirTimeThenDrops, 1 });
                }

                BaseCoasterData data = entity.parkEntityData as BaseCoasterData;
                // Inverted coasters report their number of special inserts, which ChangeProgress
                // stores as the current value.
                if (data != null && data.coasterType == CoasterTypeEnum.Inverted)
                {
                    EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                        new object[] { AchievementGoalEnum.InvertedSpecialInsert, brick.GetNumberOfSpecialInserts() });
                }
            }

            // Each rating is checked only when the entity returns true for it at its current
            // level; result is reused for all three ratings.
            if (entity.Excitement(entity.Level, out int result))
            {
                CheckCoasterProperty(AchievementGoalEnum.CoasterExcitement, result);
            }

            if (entity.Intensity(entity.Level, out result))
            {
                CheckCoasterProperty(AchievementGoalEnum.CoasterIntensity, result);
            }

            if (entity.Nausea(entity.Level, out result))
            {
                CheckCoasterProperty(AchievementGoalEnum.CoasterNausea, result);
            }
        }

        /// <summary>
        /// Dispatches the goal once per entry whose value threshold is met, carrying that entry's
        /// amount. Example: entries with values 100 and 200 and a measured 150 lead to one
        /// dispatch, for the first entry.
        /// </summary>
        private void CheckCoasterProperty(AchievementGoalEnum goal, int value)
        {
            List<AchievementData> tempList = new List<AchievementData>();
            if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(goal, out tempList))
            {
                for (int i = tempList.Count, j = 0; j < i; j++)
                {
                    if (value >= tempList[j].value)
                    {
                        EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                            new object[] { goal, tempList[j].amount });
                    }
                }
            }
        }

        public void CheckCustomizedBuildings()
        {
            CoroutineRunner.RunCoroutine(CheckCustomizedBuildingsCoroutine());
        }

        /// <summary>
        /// Counts customized rides, shops, restaurants and props, one per frame, and dispatches
        /// ColoredBuilding with the total. Unlike the full scan, it does not look at other entity
        /// types.
        /// </summary>
        IEnumerator CheckCustomizedBuildingsCoroutine()
        {
            // Waits one frame before anything is counted.
            yield return null;
            List<ParkEntity> colorableEntities = ParkManager.currentPark.GetAllRides();
            if (colorableEntities == null)
            {
                colorableEntities = new List<ParkEntity>();
            }
            else
            {
                // The list is copied so the AddRange calls below never modify the list the park
                // returned.
                colorableEntities = new List<ParkEntity>(colorableEntities);
            }

            List<ParkEntity> temp = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Shop);
            if (temp != null && temp.Count > 0)
            {
                colorableEntities.AddRange(temp);
            }

            temp = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Resto);
            if (temp != null && temp.Count > 0)
            {
                colorableEntities.AddRange(temp);
            }

            temp = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Prop);
            if (temp != null && temp.Count > 0)
            {
                colorableEntities.AddRange(temp);
            }

            int coloredBuildings = 0;
            foreach (ParkEntity entity in colorableEntities)
            {
                if (entity.IsEntityCustomized())
                {
                    coloredBuildings++;
                }
                yield return null;
            }

            EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                new object[] { AchievementGoalEnum.ColoredBuilding, coloredBuildings });
        }

        /// <summary>
        /// Raises AchievementCheckMark with true when at least one database entry is Resolved
        /// (completed but not yet claimed). The loop stops at the first match, so resolvedCount is
        /// only ever 0 or 1.
        /// </summary>
        private void SetAchievementCheckMark()
        {
            int resolvedCount = 0;
            for (int count = AchievementDatabase.AchievementsDatabase.Count, i = 0; i < count; i++)
            {
                var progress = GetAchievementProgress(AchievementDatabase.AchievementsDatabase[i].assetName);
                if (progress != null && progress.State == AchievementState.Resolved)
                {
                    resolvedCount++;
                    break;
                }
            }

            EventSystem.Dispatch(AchievementEvents.AchievementCheckMark, resolvedCount > 0);
        }

        #endregion

        /// <summary>
        /// True while a LateSave is scheduled and has not yet written.
        /// </summary>
        private bool needLateSave;

        /// <summary>
        /// Maps each coverage type to its goal; other types dispatch nothing.
        /// </summary>
        public void DispatchCoverageAchievement(CoverageSystem.CoverageType type)
        {
            switch (type)
            {
                case CoverageSystem.CoverageType.Infobooth:
                    EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                        new object[] { AchievementGoalEnum.InfoBoothCount, GetWorldCoverageForTypeInt(type) });
                    break;
                case CoverageSystem.CoverageType.Janitor:
                    EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                        new object[] { AchievementGoalEnum.JanitorCount, GetWorldCoverageForTypeInt(type) });
                    break;
                case CoverageSystem.CoverageType.Maintenance:
                    EventSystem.Dispatch(AchievementEvents.AchievementGoal,
                        new object[] { AchievementGoalEnum.MechanicalCount, GetWorldCoverageForTypeInt(type) });
                    break;
            }
        }

        /// <summary>
        /// Negative coverage counts as 0, and the rest is scaled by 100 and floored. Example: 0.456
        /// becomes 45, and -0.2 becomes 0.
        /// </summary>
        private int GetWorldCoverageForTypeInt(CoverageSystem.CoverageType type)
        {
            float value = CoverageSystem.Instance().GetWorldCoverageForType(type) < 0 ? 0 : CoverageSystem.Instance().GetWorldCoverageForType(type);
            return Mathf.FloorToInt(value * 100);
        }

        /// <summary>
        /// Counts the scenario results that are 0 or more; a null result list gives 0.
        /// </summary>
        private int GetNumberOfCompletedScenario()
        {
            int count = 0;
            if (Account.Instance.ScenarioResults != null)
            {
                foreach (int scenario in Account.Instance.ScenarioResults)
                {
                    if (scenario >= 0)
                    {
                        count++;
                    }
                }
            }

            return count;
        }
    }
}
