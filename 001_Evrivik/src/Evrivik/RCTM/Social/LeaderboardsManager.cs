/*
 * Keeps the player's park value in PlayFab statistics and reads PlayFab leaderboards back for
 * display. Game events (simulation finished, park entered, level set or added) start a coroutine
 * that waits for an internet check, reads the player's current statistics, queues every other
 * non-negative statistic for deletion with -1, and uploads the scaled park value under the global
 * name and the per-level name. Leaderboard requests fetch up to 100 entries, drop negative or
 * over-cap values, then fetch each remaining player's basic info one at a time and drop more
 * entries until 50 ranks are filled. Rank lookups store the current player's global and local
 * statistics, and once both exist they are compared with the ranks saved on Account to decide
 * whether a new-rank popup is due. One lazily created instance holds all this state until Dispose
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;

namespace Evrivik.RCTM.Social
{
    public class LeaderboardsManager : IEventObserver
    {
        /// <summary>
        /// ErrorTitle is a localization key resolved through Localization before it reaches
        /// CloseGame, while ErrorMessage is passed to CloseGame as it stands.
        /// </summary>
        private static readonly string ErrorTitle = "error_no_internet_connection";
        private static readonly string ErrorMessage = "LeaderboardsManager: InternetConnectionCheck";

        /// <summary>
        /// Created on first access to Instance; Dispose sets it back to null, so the next access
        /// builds a fresh object with empty lists and cleared flags.
        /// </summary>
        private static LeaderboardsManager instance;

        public static readonly string ParkValueStatistic = "ParkValue";
        /// <summary>
        /// Format pattern filled with the player level, so level 7 gives "Level7ParkValue"; the
        /// uploader, the leaderboard filter and the rank routing all compare names built from it
        /// against ParkValueStatistic.
        /// </summary>
        public static readonly string LevelParkValueStatistic = "Level{0}ParkValue";

        /// <summary>
        /// More entries are requested than NumberOfPlayerEntries so that entries removed by the
        /// filters can be replaced by lower ones.
        /// </summary>
        private const int NumberOfRequestedEntries = 100;
        private const int NumberOfPlayerEntries = 50;
        /// <summary>
        /// Uploads divide by this and displayed values multiply by it, so a park value of 2,345,678
        /// is stored as 2345 and shown to others as 2,345,000; anything below the thousands is
        /// lost.
        /// </summary>
        private const int ParkValueMultiplier = 1000;

        public const int UnlockLeaderboardLevel = 5;
        /// <summary>
        /// Rank thresholds used only by OnCurrentPlayerDataRetrieved to decide whether a rank
        /// change counts as a move.
        /// </summary>
        public const int FirstPosition = 1;
        public const int SecondPosition = 2;
        public const int ThirdPosition = 3;
        public const int TopTenPosition = 10;

        private static readonly string MaxParkValueDatabaseName = "MaxParkValue";
        /// <summary>
        /// Cap compared against the scaled-down values stored in PlayFab; it is set in Initialize
        /// and stays zero before that, so Initialize has to run before any leaderboard is fetched.
        /// </summary>
        private ulong ParkValueMax;

        /// <summary>
        /// Filtered result of the last GetLeaderboard call, which GetPlayersUserData walks in
        /// order.
        /// </summary>
        private List<PlayerLeaderboardEntry> playerEntries = new List<PlayerLeaderboardEntry>();
        /// <summary>
        /// Rebuilt by every GetPlayersUserData run and handed out by reference through
        /// GetLeaderboardPlayersInfo.
        /// </summary>
        private List<LeaderboardPlayerInfo> leaderboardPlayersInfo = new List<LeaderboardPlayerInfo>();
        #region statistics variables
        /// <summary>
        /// Local means the per-level statistic; both objects are replaced by each rank lookup, and
        /// their Rank may later be corrected by GetPlayersUserData.
        /// </summary>
        private LeaderboardPlayerInfo currentPlayerLocalStatistics;
        private LeaderboardPlayerInfo currentPlayerGlobalStatistics;
        /// <summary>
        /// Recomputed in OnCurrentPlayerDataRetrieved each time both statistics exist.
        /// </summary>
        private bool hasMovedInGlobalLeaderboard;
        private bool hasMovedInLocalLeaderboard;
        private bool hasPopupBeenShown = false;
        #endregion statistics variables
        /// <summary>
        /// Replaced only when a move is detected, so otherwise it keeps the data from an earlier
        /// detection.
        /// </summary>
        private NewRankLeaderboardData newRankData;
        /// <summary>
        /// Refilled inside each GetPlayerStatistics callback; UpdatePlayerStatistics copies it into
        /// its request.
        /// </summary>
        private List<StatisticUpdate> statisticsToUpdate = new List<StatisticUpdate>();

        /// <summary>
        /// Count of entries dropped in DoGetLeaderboard; GetPlayersUserData receives it as a
        /// parameter and keeps counting there.
        /// </summary>
        private int numberOfCheaters;

        public static LeaderboardsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LeaderboardsManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns the live list, so a caller holding it sees it cleared and refilled by the next
        /// leaderboard fetch.
        /// </summary>
        public List<LeaderboardPlayerInfo> GetLeaderboardPlayersInfo()
        {
            return leaderboardPlayersInfo;
        }

        public LeaderboardPlayerInfo CurrentPlayerLocalStatistics
        {
            get
            {
                return currentPlayerLocalStatistics;
            }
        }

        public LeaderboardPlayerInfo CurrentPlayerGlobalStatistics
        {
            get
            {
                return currentPlayerGlobalStatistics;
            }
        }

        public bool HasPopupBeenShown
        {
            get
            {
                return hasPopupBeenShown;
            }
            set
            {
                hasPopupBeenShown = value;
            }
        }

        /// <summary>
        /// Cleared in OnCurrentPlayerDataRetrieved once both the global and the local statistics
        /// are present.
        /// </summary>
        public bool IsRetrievingPlayerRankData
        {
            set;
            get;
        }

        public NewRankLeaderboardData NewRankData
        {
            get
            {
                return newRankData;
            }
        }

        /// <summary>
        /// Starts both rank lookups before the cap is set; this works because those coroutines
        /// first yield while the connection check runs, and event registration comes last so
        /// uploads only begin after setup.
        /// </summary>
        public void Initialize()
        {
            this.RequestCurrentUserLeaderboards(SocialPlatformsManager.Instance.IsFacebookConnected());

            //Get Max Park Value to define if player is cheater
            MaxParkValue maxParkValueData = GameDataManager.GetInstanceFromDatabase<MaxParkValue>(LeaderboardsManager.MaxParkValueDatabaseName, GameStatus.MainPark);
            // The stored maximum is in millions, so a stored value of 200 gives a cap of
            // 200,000,000; a missing or non-positive value falls back to 150,000,000.
            if (maxParkValueData != null && maxParkValueData.value > 0)
            {
                ParkValueMax = (ulong)maxParkValueData.value * 1000000;
            }
            else
            {
                //Failsafe - In case of Max Park Value Data
                ParkValueMax = 150000000;
            }

            // Dispose unregisters the same three event types.
            EventSystem.Register(this, new Type[]{typeof(ParkEditorEvent), typeof(GameStateEvent), typeof(UIEvent)});
        }

        #region IEventObserver Implementation

        public void HandleEvent(IComparable gameEvent, object data)
        {
            // Nothing is uploaded while visiting a friend's park, because the upload reads
            // SimulationManager's current park value.
            if (SystemManager.IsVisitingFriendPark())
            {
                return;
            }

            //Start Updating Player Leaderboard Statistics only when in the main or other park
            if (gameEvent is ParkEditorEvent &&
                    (ParkEditorEvent)gameEvent == ParkEditorEvent.SimulationCalculationFinished || 
                    gameEvent is GameStateEvent && 
                    (GameStateEvent)gameEvent == GameStateEvent.ParkEntered)
            {
                this.UpdateUserLeaderboardStatistics();
            }
            else if (gameEvent is UIEvent)
            {
                UIEvent uiEvent = (UIEvent)gameEvent;
                // The per-level statistic name depends on PlayerLevel, so a level change needs a
                // new upload under the new name, which also queues the old level's statistic for
                // deletion.
                if (uiEvent == UIEvent.AddLevelEvent || uiEvent == UIEvent.SetLevelEvent)
                {
                    this.UpdateUserLeaderboardStatistics();
                }
            }
        }

        #endregion

        /// <summary>
        /// Also drops the static instance, so later Instance calls build a new manager that has to
        /// be initialized again.
        /// </summary>
        public void Dispose()
        {
            EventSystem.Unregister(this, new Type[]{typeof(ParkEditorEvent), typeof(GameStateEvent), typeof(UIEvent)});

            playerEntries.Clear();
            leaderboardPlayersInfo.Clear();
            statisticsToUpdate.Clear();

            currentPlayerLocalStatistics = null;
            currentPlayerGlobalStatistics = null;

            instance = null;
        }

        /// <summary>
        /// This method do a data validation to show New Rank popup
        /// </summary>
        /// <returns>Return true if data is valid and confirm to show the new rank popup</returns>
        public bool ShouldShowNewRankPopup()
        {
            // All five conditions must hold; hasPopupBeenShown is set from outside through
            // HasPopupBeenShown.
            return SocialPlatformsManager.Instance.IsFacebookConnected() && 
            	Account.Instance.PlayerLevel >= UnlockLeaderboardLevel &&
            	!hasPopupBeenShown && 
            	(hasMovedInGlobalLeaderboard || hasMovedInLocalLeaderboard) &&
            	newRankData != null;
        }

        public void UpdateUserLeaderboardStatistics()
        {
            // Each call starts its own coroutine, so overlapping events each make a full round
            // trip to PlayFab.
            CoroutineRunner.RunCoroutine(this.CheckInternetConnectionAndUpdateStatistics());
        }

        #region PlayFab statistics upload methods

        private IEnumerator CheckInternetConnectionAndUpdateStatistics()
        {
            // Checks again only when the last check failed: StartCheckForInternetConnection is
            // retried each frame until it accepts, then the coroutine waits each frame for
            // checkingDone. If the result is still false, the game is closed instead of uploading.
            if (!ConnectionManager.GetLastInternetConnectionCheckResult())
            {
                while (!ConnectionManager.StartCheckForInternetConnection(string.Empty))
                {
                    yield return null;
                }

                while (!ConnectionManager.checkingDone)
                {
                    yield return null;
                }
            }

            if (!ConnectionManager.GetLastInternetConnectionCheckResult()) 
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
            }
            else
            {
                this.GetPlayerStatistics();
            }
        }

        private void GetPlayerStatistics()
        {
            // Needs both PlayFab and Facebook to be connected; otherwise nothing is read or
            // uploaded.
            if (!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                return;
            }

            var request = new GetPlayerStatisticsRequest();

            try
            {
                PlayFabClientAPI.GetPlayerStatistics(request, result => {
                    //Reset statistics value in PF case player had reset his save file
                    statisticsToUpdate.Clear();

                    for (int i = 0, iMax = result.Statistics.Count; i < iMax; i++)
                    {
                        StatisticValue stat = result.Statistics[i];
                        //Current park value and current level park value will be sent after resetting the other statistics
                        if (stat.StatisticName == ParkValueStatistic || stat.StatisticName == string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel))
                        {
                            continue;
                        }

                        //There is no statistic value to reset
                        if (stat.Value < 0)
                        {
                            continue;
                        }

                        StatisticUpdate statisticToUpdate = new StatisticUpdate{
                            StatisticName = stat.StatisticName,
                            //When uploading a player stat with -1, platform delete it in the player data
                            Value = -1
                        };

                        statisticsToUpdate.Add(statisticToUpdate);
                    }

                    // ParkValue is scaled down before the range check; a park value of
                    // 3,000,000,000,000 becomes 3,000,000,000, which is above int.MaxValue
                    // (2,147,483,647) and is clamped.
                    ulong scaledParkValue = this.GetFormatedParkValue(SimulationManager.Instance.ParkValue, true);
                    int ParkValuePlayfabInPark;

                    //Make sure Park Value is in int range
                    if (scaledParkValue > int.MaxValue)
                    {
                        ParkValuePlayfabInPark = int.MaxValue;
                    }
                    else
                    {
                        ParkValuePlayfabInPark = (int)scaledParkValue;
                    }

                    //Remove values in case Park value is not valid
                    if (Account.Instance.PlayerLevel < UnlockLeaderboardLevel || 
                    		Account.Instance.PlayerLevel > PlayerLevel.GetMaxPlayerLevel())
                    {
                        ParkValuePlayfabInPark = -1;
                    }

                    StatisticUpdate currentStat = new StatisticUpdate{
                        StatisticName = ParkValueStatistic,
                        Value = ParkValuePlayfabInPark
                    };
                    statisticsToUpdate.Add(currentStat);

                    // Above the maximum level no per-level statistic is sent, only the global one
                    // with -1.
                    if (Account.Instance.PlayerLevel <= PlayerLevel.GetMaxPlayerLevel())
                    {
                        StatisticUpdate currentLevelParkValueStat = new StatisticUpdate{
                            StatisticName = string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel),
                            Value = ParkValuePlayfabInPark
                        };
                        statisticsToUpdate.Add(currentLevelParkValueStat);
                    }

                    this.UpdatePlayerStatistics(statisticsToUpdate);
                }, error => { }, null, null);
            }
            catch (Exception e)
            {
                //couldn't connect to Playfab
            }
        }

        /// <summary>
        /// The request gets a copy of the list, so a later Clear in another GetPlayerStatistics
        /// callback cannot change a request already built.
        /// </summary>
        private void UpdatePlayerStatistics(List<StatisticUpdate> statisticsToUpdate)
        {
            if (!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                return;
            }

            var request = new UpdatePlayerStatisticsRequest {
                Statistics = new List<StatisticUpdate>(statisticsToUpdate)
            };

            try
            {
                PlayFabClientAPI.UpdatePlayerStatistics(request, result => { }, error => { }, null, null);
            }
            catch (Exception e)
            {
                //couldn't connect to Playfab
            }
        }

        #endregion

        #region PlayFab leaderboards methods

        public void GetLeaderboard(string statisticName)
        {
            CoroutineRunner.RunCoroutine(this.CheckInternetConnectionAndGetLeaderboard(statisticName));
        }        

        private IEnumerator CheckInternetConnectionAndGetLeaderboard(string statisticName)
        {
            if (!ConnectionManager.GetLastInternetConnectionCheckResult())
            {
                while (!ConnectionManager.StartCheckForInternetConnection(string.Empty))
                {
                    yield return null;
                }

                while (!ConnectionManager.checkingDone)
                {
                    yield return null;
                }
            }

            if (!ConnectionManager.GetLastInternetConnectionCheckResult()) 
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
            }
            else
            {
                this.DoGetLeaderboard(statisticName);
            }
        }

        private void DoGetLeaderboard(string statisticName)
        {
            // Returns before the loading view is added when not connected; every later path
            // (error, exception, end of GetPlayersUserData) dispatches OnLeaderboardRetrieved.
            if (!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                return;
            }

            //Add View LeaderboardView_LoadingData
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.LeaderboardViewLoadingData);

            var request = new GetLeaderboardRequest
            {
                StatisticName = statisticName,
                MaxResultsCount = NumberOfRequestedEntries
            };

            try
            {
                PlayFabClientAPI.GetLeaderboard(request, result => {
                    // Both are reset per response so entries and counts from an earlier fetch
                    // don't carry over.
                    playerEntries.Clear();
                    numberOfCheaters = 0;

                    for (int i = 0, iMax = result.Leaderboard.Count; i < iMax; i++)
                    {
                        PlayerLeaderboardEntry playerEntry = result.Leaderboard[i];

                        //playerEntries with statValue less than 0 means their original value was removed from playfab (because they are cheaters)
                        if (playerEntry.StatValue < 0)
                        {
                            continue;
                        }

                        //playerEntries with stat value higher than max value could be cheaters
                        if ((ulong)playerEntry.StatValue > ParkValueMax)
                        {
                            numberOfCheaters += 1;
                            continue;
                        }

                        playerEntries.Add(playerEntry);
                    }

                    //We will try to get a complete list of players. If some players fail to retrieve, try to update the leaderboard data when some of the playerEntries is missing
                    CoroutineRunner.RunCoroutine(this.GetPlayersUserData(statisticName, numberOfCheaters));
                }, error => {
                    SocialEventManager.DispatchOnLeaderboardRetrieved();
                }, null, null);
            }
            catch (Exception e)
            {
                //couldn't connect to Playfab
                SocialEventManager.DispatchOnLeaderboardRetrieved();
            }
        }

        /// <summary>
        /// Fetches player data one request at a time, yielding until each callback clears
        /// isRequestingPlayerInfo, so ranks are given in leaderboard order.
        /// </summary>
        private IEnumerator GetPlayersUserData(string statisticName, int numberOfCheaters)
        {
            var isRequestingPlayerInfo = false;
            leaderboardPlayersInfo.Clear();
            // indexRank counts only accepted entries, so ranks stay contiguous after filtering;
            // currentPlayerIndexRank stays 0 when the current player is not among them.
            int indexRank = 0;
            int currentPlayerIndexRank = 0;
            int i = 0, iMax = playerEntries.Count;

            while (i < iMax)
            {
            	PlayerLeaderboardEntry playerEntry = playerEntries[i];
                GetUserDataRequest request = new GetUserDataRequest
                {
                    PlayFabId = playerEntry.PlayFabId,
                    Keys = new List<string>{ PlayerBasicInfo.PlayerBasicInfoKeyPlayfab }
                };

                try
                {
                    isRequestingPlayerInfo = true;
                    PlayFabClientAPI.GetUserData(request, result => {
                        LeaderboardPlayerInfo newPlayerInfo = new LeaderboardPlayerInfo();
                        PlayerBasicInfoSaveData playerBasicInfoData = new PlayerBasicInfoSaveData();
                        UserDataRecord value;

                        // When the key is missing, the entry keeps LeaderboardPlayerInfo's default
                        // values and still goes through the level filter below.
                        if (result.Data.TryGetValue(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab, out value))
                        {
                            try
                            {
                                var jsonData = value.Value.Substring(1);
                                JsonUtility.FromJsonOverwrite(SaveFileUtils.DecompressSaveFileString(jsonData), playerBasicInfoData);
                            }
                            catch (Exception)
                            {
                                // An entry whose data cannot be read is skipped without being
                                // counted, so it neither takes a rank nor shifts the current
                                // player's corrected rank.
                                isRequestingPlayerInfo = false;
                                return;
                            }

                            newPlayerInfo.Level = playerBasicInfoData.playerLevel;
                            newPlayerInfo.VIP = playerBasicInfoData.VIP;
                            newPlayerInfo.Name = !string.IsNullOrEmpty(playerBasicInfoData.playerName) ? playerBasicInfoData.playerName : "Player";
                        }
                        
                        //Some filters to remove cheaters from the leaderboard list
                        if (newPlayerInfo.Level > PlayerLevel.GetMaxPlayerLevel() || (statisticName != ParkValueStatistic && newPlayerInfo.Level != Account.Instance.PlayerLevel))
                        {
                            numberOfCheaters += 1;
                            isRequestingPlayerInfo = false;
                            return;
                        }

                        indexRank += 1;

                        // The current player's row uses local values for park value and VIP rather
                        // than the stored statistic.
                        if (playerEntry.PlayFabId == SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId)
                        {
                            newPlayerInfo.ParkValue = SimulationManager.Instance.ParkValue;
                            currentPlayerIndexRank = indexRank;
                            newPlayerInfo.VIP = InAppPurchaseManager.Instance.isVIP;
                        } else
                        {
                            // The stored value is scaled back up; a stat of at most int.MaxValue
                            // times 1000 still fits in ulong.
                            newPlayerInfo.ParkValue = this.GetFormatedParkValue((ulong) playerEntry.StatValue, false);
                        }

                        newPlayerInfo.Rank = indexRank;
                        newPlayerInfo.PlayfabID = playerEntry.PlayFabId;
                        leaderboardPlayersInfo.Add(newPlayerInfo);

                        isRequestingPlayerInfo = false;
                    }, error => {
                        isRequestingPlayerInfo = false;
                    }, null, null);
                }
                catch (Exception e)
                {
                    //couldn't connect to Playfab
                    isRequestingPlayerInfo = false;
                }
                
                // The loop moves on only after the success callback, the error callback or the
                // catch clears the flag.
                while (isRequestingPlayerInfo)
                {
                    yield return null;
                }

                //Leaderboard List should have maximum size
                if (leaderboardPlayersInfo.Count == NumberOfPlayerEntries)
                {
                    break;
                }

                i = i + 1;
            }

            //Remove Loading Data View
            SocialEventManager.DispatchOnLeaderboardRetrieved();

            // Ranks are corrected only when something was filtered, and
            // OnLeaderboardCurrentPlayerDataRetrieved is dispatched only in that case.
            if (numberOfCheaters > 0)
            {
                if (statisticName == ParkValueStatistic)
                {
                    if (currentPlayerGlobalStatistics == null)
                    {
                        yield break;
                    }

                    // If the player was found in the list, its position there is used; otherwise
                    // the filtered count is subtracted, so a server rank of 120 with 5 removed
                    // becomes 115.
                    currentPlayerGlobalStatistics.Rank = (currentPlayerIndexRank == 0) ? currentPlayerGlobalStatistics.Rank - numberOfCheaters : currentPlayerIndexRank;
                }
                else
                {
                    if (currentPlayerLocalStatistics == null)
                    {
                        yield break;
                    }

                    currentPlayerLocalStatistics.Rank = (currentPlayerIndexRank == 0) ? currentPlayerLocalStatistics.Rank - numberOfCheaters : currentPlayerIndexRank;
                }   
                
                SocialEventManager.DispatchOnLeaderboardCurrentPlayerDataRetrieved(statisticName);
            }
        }

        public void GetUserRank(string statisticName, bool shouldSaveRank = false)
        {
            // shouldSaveRank is forwarded so OnCurrentPlayerDataRetrieved decides whether to store
            // the new ranks on Account.
            CoroutineRunner.RunCoroutine(this.CheckInternetConnectionAndGetUserRank(statisticName, shouldSaveRank));
        }  

        private IEnumerator CheckInternetConnectionAndGetUserRank(string statisticName, bool shouldSaveRank)
        {
            if (!ConnectionManager.GetLastInternetConnectionCheckResult())
            {
                while (!ConnectionManager.StartCheckForInternetConnection(string.Empty))
                {
                    yield return null;
                }

                while (!ConnectionManager.checkingDone)
                {
                    yield return null;
                }
            }

            if (!ConnectionManager.GetLastInternetConnectionCheckResult()) 
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
            }
            else
            {
                this.GetCurrentUserStatsAndRank(statisticName, shouldSaveRank);
            }
        }

        private void GetCurrentUserStatsAndRank(string statisticName, bool shouldSaveRank)
        {
            if (!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                return;
            }

            // With MaxResultsCount of 1 the result should hold just the player's own entry, but
            // the loop still matches on PlayfabId before using it.
            GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest
            {
                StatisticName = statisticName,
                MaxResultsCount = 1
            };

            try
            {
                PlayFabClientAPI.GetLeaderboardAroundPlayer(request, result => {

                    for (int i = 0, iMax = result.Leaderboard.Count; i < iMax; i++)
                    {
                        PlayerLeaderboardEntry playerEntry = result.Leaderboard[i];

                        if (playerEntry.PlayFabId == SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId)
                        {
                            // Position is zero-based, so position 0 becomes rank 1; name, level,
                            // VIP and park value come from local state, not from the server.
                            LeaderboardPlayerInfo player = new LeaderboardPlayerInfo
                            {
                                Name = SocialPlatformsManager.Instance.GetPlayerName(), // in case of attack, this must be local
                                Level = Account.Instance.PlayerLevel,
                                VIP = InAppPurchaseManager.Instance.isVIP,
                                ParkValue = SimulationManager.Instance.ParkValue,
                                Rank = playerEntry.Position + 1
                            };

                            // Only the global name goes to global statistics; any other name, such
                            // as a per-level name, is stored as local.
                            if (statisticName == ParkValueStatistic)
                            {
                                currentPlayerGlobalStatistics = player;
                            }
                            else
                            {
                                currentPlayerLocalStatistics = player;
                            }

                            // Runs after each lookup, but the comparison inside waits until both
                            // global and local statistics exist.
                            OnCurrentPlayerDataRetrieved(shouldSaveRank);

                            SocialEventManager.DispatchOnLeaderboardCurrentPlayerDataRetrieved(statisticName);
                            break;
                        }
                    }
                }, error => { }, null, null);
            }
            catch (Exception e)
            {
                //couldn't connect to Playfab
            }
        }

        #endregion

        /// <summary>
        /// Integer division drops the remainder when uploading: 1999 becomes 1, which shows as
        /// 1000.
        /// </summary>
        private ulong GetFormatedParkValue(ulong parkValue, bool isUploading)
        {
            return isUploading ? parkValue / ParkValueMultiplier : parkValue * ParkValueMultiplier;
        }

        public void RequestCurrentUserLeaderboards(bool isConnectedToFacebook)
        {
            if (!isConnectedToFacebook || SystemManager.IsVisitingFriendPark())
            {
                return;
            }

            // The two lookups run as separate coroutines, so the global and the per-level results
            // may come back in either order.
            this.GetUserRank(ParkValueStatistic, true);
            this.GetUserRank(string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel), true);
        }

        private void OnCurrentPlayerDataRetrieved(bool shouldSaveRank)
        {
            if (currentPlayerLocalStatistics != null && currentPlayerGlobalStatistics != null)
            {
                hasMovedInGlobalLeaderboard = false;
                hasMovedInLocalLeaderboard = false;
                int previousGlobalRank = Account.Instance.GlobalRank;
                int currentGlobalRank = currentPlayerGlobalStatistics.Rank;

                //In case of local rank is smaller than 10 and global value is bigger than 10, we don't include +N on top slot
                if ((previousGlobalRank > TopTenPosition && currentGlobalRank < TopTenPosition) ||
                    (previousGlobalRank > ThirdPosition && currentGlobalRank == ThirdPosition) ||
                    (previousGlobalRank > SecondPosition && currentGlobalRank == SecondPosition) ||
                    (previousGlobalRank > FirstPosition && currentGlobalRank == FirstPosition))
                {
                    hasMovedInGlobalLeaderboard = true;
                }

                int previousLocalRank = Account.Instance.LocalRank;
                int currentLocalRank = currentPlayerLocalStatistics.Rank;

                //In case of local rank is smaller than 10 and global value is bigger than 10, we don't include +N on top slot
                if ((previousLocalRank > TopTenPosition && currentLocalRank < TopTenPosition) ||
                    (previousLocalRank > ThirdPosition && currentLocalRank == ThirdPosition) ||
                    (previousLocalRank > SecondPosition && currentLocalRank == SecondPosition) ||
                    (previousLocalRank > FirstPosition && currentLocalRank == FirstPosition))
                {
                    hasMovedInLocalLeaderboard = true;
                }

                // When ranks are not saved, Account keeps the old ones, so the same move can be
                // detected again on the next lookup.
                if (shouldSaveRank)
                {
                    Account.Instance.SetNewRank(currentGlobalRank, currentLocalRank);

                    if (hasMovedInGlobalLeaderboard)
                    {
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.LeaderboardTopRankEventName, new Dictionary<string, object> {
                        {"leaderboardType", SocialViewFilters.GlobalLeaderboard.ToString()},
                        {"leaderboardRanking", currentGlobalRank},
                        {"leaderboardPlayerLevel", Account.Instance.PlayerLevel}
                        });
                    }

                    if (hasMovedInLocalLeaderboard)
                    {
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.LeaderboardTopRankEventName, new Dictionary<string, object> {
                        {"leaderboardType", SocialViewFilters.LocalLeaderboard.ToString()},
                        {"leaderboardRanking", currentLocalRank},
                        {"leaderboardPlayerLevel", Account.Instance.PlayerLevel}
                        });
                    }

                }

                // When both moved, the global move is reported and the local one is not.
                if (hasMovedInGlobalLeaderboard)
                {
                    newRankData = new NewRankLeaderboardData
                    {
                        name = currentPlayerGlobalStatistics.Name,
                        rank = currentPlayerGlobalStatistics.Rank,
                        type = LeaderboardType.Global
                    };
                }
                else if (hasMovedInLocalLeaderboard)
                {
                    newRankData = new NewRankLeaderboardData
                    {
                        name = currentPlayerLocalStatistics.Name,
                        rank = currentPlayerLocalStatistics.Rank,
                        type = LeaderboardType.Local
                    };
                }

                IsRetrievingPlayerRankData = false;
            }
        }
    }
}
