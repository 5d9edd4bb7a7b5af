// Stand-in for the PlayFab client API (PlayFab.PlayFabClientAPI): an in-process back end that answers each call on the next frame through the caller's callbacks, from the local store (LocalStore) and title.json.
using System;
using System.Collections.Generic;
using System.Text.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        /// <summary>The player of the last successful login; null before any.</summary>
        private static string sessionPlayFabId;

        public static bool IsClientLoggedIn()
        {
            return sessionPlayFabId != null;
        }

        #region Logins and links

        /// <summary>
        /// Every call here ignores its customData and extraHeaders arguments, where the SDK hands
        /// customData back with the answer; no login reads the request's TitleId, where the SDK
        /// needs a title id set before it will call.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Login("CustomId", request.CustomId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Login("AndroidDeviceId", request.AndroidDeviceId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Login("IOSDeviceId", request.DeviceId, request.CreateAccount, resultCallback, errorCallback);
        }

        /// <summary>The player linked to the Facebook user of the token (see FacebookUser).</summary>
        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            string[] user = SPFacebook.UserOfToken(request.AccessToken);
            if (user == null)
            {
                NotSignedIn(errorCallback, "Facebook");
                return;
            }
            Login("Facebook", user[0], request.CreateAccount, resultCallback, errorCallback);
        }

        /// <summary>
        /// Google and Game Center sign-in, linking and unlinking always fail with NotSignedIn here,
        /// where the SDK sends the auth code or player id on for the service to check.
        /// </summary>
        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            NotSignedIn(errorCallback, "Google");
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            NotSignedIn(errorCallback, "Game Center");
        }

        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Link("CustomId", request.CustomId, request.ForceLink, new LinkCustomIDResult(), resultCallback, errorCallback);
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Link("AndroidDeviceId", request.AndroidDeviceId, request.ForceLink, new LinkAndroidDeviceIDResult(), resultCallback, errorCallback);
        }

        public static void LinkIOSDeviceID(LinkIOSDeviceIDRequest request, Action<LinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Link("IOSDeviceId", request.DeviceId, request.ForceLink, new LinkIOSDeviceIDResult(), resultCallback, errorCallback);
        }

        /// <summary>
        /// Links the Facebook user of the token to the session's player. The token is what the Facebook stand-in hands
        /// out, its signed-in user's id: Facebook's side of it is that stand-in (SPFacebook.UserOfToken), nothing checks it.
        /// </summary>
        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            string[] user = SPFacebook.UserOfToken(request.AccessToken);
            if (user == null)
            {
                NotSignedIn(errorCallback, "Facebook");
                return;
            }
            Link("Facebook", user[0], request.ForceLink, new LinkFacebookAccountResult(), resultCallback, errorCallback, user[1]);
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            NotSignedIn(errorCallback, "Google");
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            NotSignedIn(errorCallback, "Game Center");
        }

        /// <summary>Drops the session player's Facebook link (none is no error).</summary>
        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            var logins = LocalStore.LoadLogins();
            foreach (var pair in new List<KeyValuePair<string, string>>(logins))
            {
                if (pair.Value == player.PlayFabId && pair.Key.StartsWith("Facebook:", StringComparison.Ordinal))
                {
                    logins.Remove(pair.Key);
                }
            }
            LocalStore.SaveLogins(logins);
            Answer(resultCallback, new UnlinkFacebookAccountResult());
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            NotSignedIn(errorCallback, "Google");
        }

        public static void UnlinkGameCenterAccount(UnlinkGameCenterAccountRequest request, Action<UnlinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            NotSignedIn(errorCallback, "Game Center");
        }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            var logins = LocalStore.LoadLogins();
            var result = new GetPlayFabIDsFromFacebookIDsResult { Data = new List<FacebookPlayFabIdPair>() };
            foreach (string id in request.FacebookIDs ?? new List<string>())
            {
                result.Data.Add(new FacebookPlayFabIdPair { FacebookId = id, PlayFabId = LinkedPlayer(logins, "Facebook", id) });
            }
            Answer(resultCallback, result);
        }

        public static void GetPlayFabIDsFromGameCenterIDs(GetPlayFabIDsFromGameCenterIDsRequest request, Action<GetPlayFabIDsFromGameCenterIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            var logins = LocalStore.LoadLogins();
            var result = new GetPlayFabIDsFromGameCenterIDsResult { Data = new List<GameCenterPlayFabIdPair>() };
            foreach (string id in request.GameCenterIDs ?? new List<string>())
            {
                result.Data.Add(new GameCenterPlayFabIdPair { GameCenterId = id, PlayFabId = LinkedPlayer(logins, "GameCenter", id) });
            }
            Answer(resultCallback, result);
        }

        /// <summary>
        /// Finds the player of the login, or makes it when the request allows, and makes it the
        /// session's player.
        /// </summary>
        private static void Login(string kind, string id, bool? createAccount, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (string.IsNullOrEmpty(id))
            {
                Fail(errorCallback, PlayFabErrorCode.InvalidParams, "The login has no " + kind + ".");
                return;
            }
            var logins = LocalStore.LoadLogins();
            string playFabId = LinkedPlayer(logins, kind, id);
            if (playFabId == null || LocalStore.LoadPlayer(playFabId) == null)
            {
                if (createAccount != true)
                {
                    Fail(errorCallback, PlayFabErrorCode.AccountNotFound, "No player has this " + kind + ".");
                    return;
                }
                playFabId = LocalStore.CreatePlayer().PlayFabId;
                logins[kind + ":" + id] = playFabId;
                LocalStore.SaveLogins(logins);
            }
            sessionPlayFabId = playFabId;
            Answer(resultCallback, new LoginResult { PlayFabId = playFabId });
        }

        /// <summary>
        /// Links the id to the session's player. An id of another player, or a second id of the
        /// same kind, is refused unless the request forces the link, which moves it. An account (Facebook) is
        /// refused with the account codes, a device id with the device codes; a Facebook link keeps the user's name.
        /// </summary>
        private static void Link<TResult>(string kind, string id, bool? forceLink, TResult result, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, string facebookName = null)
        {
            bool isAccount = kind == "Facebook";
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            if (string.IsNullOrEmpty(id))
            {
                Fail(errorCallback, PlayFabErrorCode.InvalidParams, "The link has no " + kind + ".");
                return;
            }
            var logins = LocalStore.LoadLogins();
            string key = kind + ":" + id;
            string owner = LinkedPlayer(logins, kind, id);
            if (owner != null && owner != player.PlayFabId && forceLink != true)
            {
                Fail(errorCallback, isAccount ? PlayFabErrorCode.LinkedAccountAlreadyClaimed : PlayFabErrorCode.LinkedDeviceAlreadyClaimed, "This " + kind + " belongs to another player.");
                return;
            }
            foreach (var pair in new List<KeyValuePair<string, string>>(logins))
            {
                if (pair.Value == player.PlayFabId && pair.Key != key && pair.Key.StartsWith(kind + ":", StringComparison.Ordinal))
                {
                    if (forceLink != true)
                    {
                        Fail(errorCallback, isAccount ? PlayFabErrorCode.AccountAlreadyLinked : PlayFabErrorCode.DeviceAlreadyLinked, "This player already has another " + kind + ".");
                        return;
                    }
                    logins.Remove(pair.Key);
                }
            }
            logins[key] = player.PlayFabId;
            LocalStore.SaveLogins(logins);
            if (facebookName != null)
            {
                player.FacebookName = facebookName;
                LocalStore.SavePlayer(player);
            }
            Answer(resultCallback, result);
        }

        private static string LinkedPlayer(Dictionary<string, string> logins, string kind, string id)
        {
            string playFabId;
            return id != null && logins.TryGetValue(kind + ":" + id, out playFabId) ? playFabId : null;
        }

        private static void NotSignedIn(Action<PlayFabError> errorCallback, string service)
        {
            Fail(errorCallback, PlayFabErrorCode.NotSignedIn, "The player is not signed in to " + service + ".");
        }

        #endregion

        #region Account, profile, friends

        /// <summary>The player's Facebook link, if any; no Game Center account can be linked here, so its info stays null.</summary>
        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (FindPlayer(request.PlayFabId, errorCallback, out player))
            {
                Answer(resultCallback, new GetAccountInfoResult { AccountInfo = new UserAccountInfo { FacebookInfo = FacebookInfo(LocalStore.LoadLogins(), player) } });
            }
        }

        /// <summary>The Facebook user linked to the player; null when none is.</summary>
        private static UserFacebookInfo FacebookInfo(Dictionary<string, string> logins, StoredPlayer player)
        {
            foreach (var pair in logins)
            {
                if (pair.Value == player.PlayFabId && pair.Key.StartsWith("Facebook:", StringComparison.Ordinal))
                {
                    return new UserFacebookInfo { FacebookId = pair.Key.Substring("Facebook:".Length), FullName = player.FacebookName };
                }
            }
            return null;
        }

        /// <summary>The total spent is 0: no purchase is ever validated as paid here.</summary>
        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (FindPlayer(request.PlayFabId, errorCallback, out player))
            {
                bool showTotal = request.ProfileConstraints != null && request.ProfileConstraints.ShowTotalValueToDateInUsd;
                Answer(resultCallback, new GetPlayerProfileResult { PlayerProfile = new PlayerProfileModel { TotalValueToDateInUSD = showTotal ? 0u : (uint?)null } });
            }
        }

        /// <summary>
        /// The back end's friends come from Facebook or from AddFriend, which the game never calls (its friend codes
        /// keep their own lists). A player with a Facebook link asking for Facebook friends gets every other player
        /// with one: the Facebook users of this machine are each other's friends.
        /// </summary>
        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            var friends = new List<FriendInfo>();
            var logins = LocalStore.LoadLogins();
            if (request.IncludeFacebookFriends == true && FacebookInfo(logins, player) != null)
            {
                foreach (StoredPlayer other in LocalStore.AllPlayers())
                {
                    UserFacebookInfo info = other.PlayFabId != player.PlayFabId ? FacebookInfo(logins, other) : null;
                    if (info != null)
                    {
                        friends.Add(new FriendInfo { FriendPlayFabId = other.PlayFabId, FacebookInfo = info });
                    }
                }
            }
            Answer(resultCallback, new GetFriendsListResult { Friends = friends });
        }

        /// <summary>
        /// The event is dropped and nothing is stored, where the service would record it as a
        /// PlayStream event.
        /// </summary>
        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                Answer(resultCallback, new WriteEventResponse());
            }
        }

        #endregion

        #region User data and publisher data

        /// <summary>Another player's data shows only its Public records.</summary>
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (FindPlayer(request.PlayFabId, errorCallback, out player))
            {
                Answer(resultCallback, new GetUserDataResult { Data = ReadRecords(player.UserData, request.Keys, player.PlayFabId == sessionPlayFabId) });
            }
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                WriteRecords(player.UserData, request);
                LocalStore.SavePlayer(player);
                Answer(resultCallback, new UpdateUserDataResult());
            }
        }

        public static void GetUserPublisherData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (FindPlayer(request.PlayFabId, errorCallback, out player))
            {
                Answer(resultCallback, new GetUserDataResult { Data = ReadRecords(player.PublisherData, request.Keys, player.PlayFabId == sessionPlayFabId) });
            }
        }

        public static void UpdateUserPublisherData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                WriteRecords(player.PublisherData, request);
                LocalStore.SavePlayer(player);
                Answer(resultCallback, new UpdateUserDataResult());
            }
        }

        /// <summary>Null or no keys means every key.</summary>
        private static Dictionary<string, UserDataRecord> ReadRecords(Dictionary<string, StoredRecord> records, List<string> keys, bool own)
        {
            var data = new Dictionary<string, UserDataRecord>();
            foreach (var pair in records)
            {
                if ((keys == null || keys.Count == 0 || keys.Contains(pair.Key)) && (own || pair.Value.Permission == UserDataPermission.Public))
                {
                    data[pair.Key] = new UserDataRecord { Value = pair.Value.Value };
                }
            }
            return data;
        }

        /// <summary>A null value removes its key, as do KeysToRemove; the permission defaults to Private.</summary>
        private static void WriteRecords(Dictionary<string, StoredRecord> records, UpdateUserDataRequest request)
        {
            if (request.Data != null)
            {
                foreach (var pair in request.Data)
                {
                    if (pair.Value == null)
                    {
                        records.Remove(pair.Key);
                    }
                    else
                    {
                        records[pair.Key] = new StoredRecord { Value = pair.Value, Permission = request.Permission ?? UserDataPermission.Private };
                    }
                }
            }
            if (request.KeysToRemove != null)
            {
                foreach (string key in request.KeysToRemove)
                {
                    records.Remove(key);
                }
            }
        }

        #endregion

        #region Statistics and leaderboards

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                var result = new GetPlayerStatisticsResult { Statistics = new List<StatisticValue>() };
                foreach (var pair in player.Statistics)
                {
                    result.Statistics.Add(new StatisticValue { StatisticName = pair.Key, Value = pair.Value });
                }
                Answer(resultCallback, result);
            }
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            foreach (StatisticUpdate update in request.Statistics ?? new List<StatisticUpdate>())
            {
                if (string.IsNullOrEmpty(update.StatisticName))
                {
                    Fail(errorCallback, PlayFabErrorCode.InvalidParams, "A statistic has no name.");
                    return;
                }
                // Each update overwrites the stored value, where the service combines it with the
                // old one by the statistic's aggregation method, such as keeping the maximum or
                // summing.
                player.Statistics[update.StatisticName] = update.Value;
            }
            LocalStore.SavePlayer(player);
            Answer(resultCallback, new UpdatePlayerStatisticsResult());
        }

        /// <summary>The top of the statistic's ranking over every stored player; no count means all.</summary>
        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                List<PlayerLeaderboardEntry> ranking = Ranking(request.StatisticName);
                // With no MaxResultsCount every ranked player comes back and nothing caps the
                // count, where the service defaults to 10 entries and allows at most 100.
                int count = Math.Min(request.MaxResultsCount ?? ranking.Count, ranking.Count);
                Answer(resultCallback, new GetLeaderboardResult { Leaderboard = ranking.GetRange(0, Math.Max(count, 0)) });
            }
        }

        /// <summary>
        /// The entries around the session's player (it in the middle where the ranking allows);
        /// empty when the player has no value for the statistic.
        /// </summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            List<PlayerLeaderboardEntry> ranking = Ranking(request.StatisticName);
            int index = ranking.FindIndex(entry => entry.PlayFabId == player.PlayFabId);
            var result = new GetLeaderboardAroundPlayerResult { Leaderboard = new List<PlayerLeaderboardEntry>() };
            if (index >= 0)
            {
                int count = Math.Max(Math.Min(request.MaxResultsCount ?? ranking.Count, ranking.Count), 1);
                int start = Math.Max(0, Math.Min(index - (count - 1) / 2, ranking.Count - count));
                result.Leaderboard = ranking.GetRange(start, count);
            }
            Answer(resultCallback, result);
        }

        /// <summary>Highest value first; equal values by id. Position counts from 0.</summary>
        private static List<PlayerLeaderboardEntry> Ranking(string statisticName)
        {
            var ranking = new List<PlayerLeaderboardEntry>();
            foreach (StoredPlayer player in LocalStore.AllPlayers())
            {
                int value;
                if (statisticName != null && player.Statistics.TryGetValue(statisticName, out value))
                {
                    ranking.Add(new PlayerLeaderboardEntry { PlayFabId = player.PlayFabId, StatValue = value });
                }
            }
            ranking.Sort((a, b) => a.StatValue != b.StatValue ? b.StatValue.CompareTo(a.StatValue) : string.CompareOrdinal(a.PlayFabId, b.PlayFabId));
            for (int i = 0; i < ranking.Count; i++)
            {
                ranking[i].Position = i;
            }
            return ranking;
        }

        #endregion

        #region Title data, news, catalog, inventory, receipts

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            TitleFile title;
            if (!Title(errorCallback, out title))
            {
                return;
            }
            var result = new GetTitleDataResult { Data = new Dictionary<string, string>() };
            foreach (var pair in title.Data)
            {
                if (request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(pair.Key))
                {
                    result.Data[pair.Key] = pair.Value;
                }
            }
            Answer(resultCallback, result);
        }

        public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            TitleFile title;
            if (Title(errorCallback, out title))
            {
                Answer(resultCallback, new GetTitleNewsResult { News = new List<TitleNewsItem>(title.News) });
            }
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            TitleFile title;
            if (!Title(errorCallback, out title))
            {
                return;
            }
            List<CatalogItem> catalog;
            // A null CatalogVersion looks up the catalog stored under the empty name, where the
            // service answers with the title's primary catalog.
            if (!title.Catalogs.TryGetValue(request.CatalogVersion ?? string.Empty, out catalog))
            {
                Fail(errorCallback, PlayFabErrorCode.ItemNotFound, "No catalog version " + request.CatalogVersion + ".");
                return;
            }
            Answer(resultCallback, new GetCatalogItemsResult { Catalog = new List<CatalogItem>(catalog) });
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                Answer(resultCallback, new GetUserInventoryResult { Inventory = new List<ItemInstance>(player.Inventory) });
            }
        }

        /// <summary>The items here have no uses to count: consuming removes the instance.</summary>
        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            // ConsumeCount is never read and the whole instance goes, where the service lowers the
            // item's remaining uses by that count.
            if (player.Inventory.RemoveAll(item => item.ItemInstanceId == request.ItemInstanceId) == 0)
            {
                Fail(errorCallback, PlayFabErrorCode.ItemNotFound, "The player has no item instance " + request.ItemInstanceId + ".");
                return;
            }
            LocalStore.SavePlayer(player);
            Answer(resultCallback, new ConsumeItemResult());
        }

        /// <summary>
        /// Every receipt here is refused as unpaid; nothing is sent to Apple or Google to be
        /// checked, so no purchase ever counts.
        /// </summary>
        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                Fail(errorCallback, PlayFabErrorCode.ReceiptNotPaid, "The receipt is not of a paid purchase.");
            }
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (Session(errorCallback, out player))
            {
                Fail(errorCallback, PlayFabErrorCode.ReceiptNotPaid, "The receipt is not of a paid purchase.");
            }
        }

        #endregion

        #region Cloud script

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            ExecuteCloudScript<object>(request, resultCallback, errorCallback, customData, extraHeaders);
        }

        /// <summary>The function's result is handed over as TOut (through its JSON form when it is not one).</summary>
        public static void ExecuteCloudScript<TOut>(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return;
            }
            // The function runs in-process at once, and SpecificRevision and
            // GeneratePlayStreamEvent are ignored, where the service runs the title's published
            // script on its servers.
            ExecuteCloudScriptResult result = CloudScript.Run(request, player);
            if (result == null)
            {
                Fail(errorCallback, PlayFabErrorCode.CloudScriptNotFound, "No cloud script function " + request.FunctionName + ".");
                return;
            }
            if (result.FunctionResult != null && !(result.FunctionResult is TOut))
            {
                try
                {
                    result.FunctionResult = JsonSerializer.Deserialize<TOut>(JsonSerializer.Serialize(result.FunctionResult, LocalStore.Json), LocalStore.Json);
                }
                catch (JsonException e)
                {
                    Fail(errorCallback, PlayFabErrorCode.InvalidParams, "The function's result is not a " + typeof(TOut).Name + ": " + e.Message);
                    return;
                }
            }
            Answer(resultCallback, result);
        }

        #endregion

        #region Helpers

        private static bool Session(Action<PlayFabError> errorCallback, out StoredPlayer player)
        {
            player = LocalStore.LoadPlayer(sessionPlayFabId);
            if (player == null)
            {
                // A call made before login fails through the error callback on the next frame; the
                // SDK instead throws a PlayFabException with NotLoggedIn from inside the call.
                Fail(errorCallback, sessionPlayFabId == null ? PlayFabErrorCode.NotLoggedIn : PlayFabErrorCode.AccountNotFound, "Must be logged in first.");
            }
            return player != null;
        }

        /// <summary>The session's player when the id is empty or its own, else the stored player of that id.</summary>
        private static bool FindPlayer(string playFabId, Action<PlayFabError> errorCallback, out StoredPlayer player)
        {
            if (!Session(errorCallback, out player) || string.IsNullOrEmpty(playFabId) || playFabId == player.PlayFabId)
            {
                return player != null;
            }
            player = LocalStore.LoadPlayer(playFabId);
            if (player == null)
            {
                Fail(errorCallback, PlayFabErrorCode.AccountNotFound, "No player " + playFabId + ".");
            }
            return player != null;
        }

        private static bool Title(Action<PlayFabError> errorCallback, out TitleFile title)
        {
            title = null;
            StoredPlayer player;
            if (!Session(errorCallback, out player))
            {
                return false;
            }
            title = LocalStore.LoadTitle();
            if (title == null)
            {
                Fail(errorCallback, PlayFabErrorCode.TitleDataNotFound, "No title data at " + LocalStore.TitleFilePath + ".");
            }
            return title != null;
        }

        /// <summary>
        /// The answer comes on the next frame, as a back end's reply would, never inside the call; a callback's own
        /// exception is logged.
        /// </summary>
        private static void Answer<TResult>(Action<TResult> callback, TResult result)
        {
            if (callback == null)
            {
                return;
            }
            if (answers == null)
            {
                UnityEngine.GameObject holder = new UnityEngine.GameObject("PlayFabAnswers");
                UnityEngine.Object.DontDestroyOnLoad(holder);
                answers = holder.AddComponent<Answers>();
            }
            answers.StartCoroutine(answers.NextFrame(() => callback(result)));
        }

        private static Answers answers;

        private class Answers : UnityEngine.MonoBehaviour
        {
            public System.Collections.IEnumerator NextFrame(Action deliver)
            {
                yield return null;
                try
                {
                    deliver();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                }
            }
        }

        private static void Fail(Action<PlayFabError> errorCallback, PlayFabErrorCode code, string message)
        {
            Answer(errorCallback, new PlayFabError(code, message));
        }

        #endregion
    }
}
