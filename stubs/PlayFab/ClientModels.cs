// Stand-in for the PlayFab client SDK's request and result models (PlayFab.ClientModels): only the fields the game sets or reads.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private,
        Public
    }

    // Logins. CreateAccount lets a login make the player the first time.
    public class LoginWithCustomIDRequest { public string TitleId; public bool? CreateAccount; public string CustomId; }
    public class LoginWithAndroidDeviceIDRequest { public string TitleId; public bool? CreateAccount; public string AndroidDeviceId; }
    public class LoginWithIOSDeviceIDRequest { public string TitleId; public bool? CreateAccount; public string DeviceId; }
    public class LoginWithFacebookRequest { public string TitleId; public bool? CreateAccount; public string AccessToken; }
    public class LoginWithGoogleAccountRequest { public string TitleId; public bool? CreateAccount; public string ServerAuthCode; }
    public class LoginWithGameCenterRequest { public string TitleId; public bool? CreateAccount; public string PlayerId; }
    /// <summary>
    /// Only the player's id comes back here; the SDK's result also carries a session ticket and
    /// whether the account was newly created.
    /// </summary>
    public class LoginResult { public string PlayFabId; }

    // Links and unlinks.
    public class LinkCustomIDRequest { public string CustomId; public bool? ForceLink; }
    public class LinkCustomIDResult { }
    public class LinkAndroidDeviceIDRequest { public string AndroidDeviceId; public bool? ForceLink; }
    public class LinkAndroidDeviceIDResult { }
    public class LinkIOSDeviceIDRequest { public string DeviceId; public bool? ForceLink; }
    public class LinkIOSDeviceIDResult { }
    public class LinkFacebookAccountRequest { public string AccessToken; public bool? ForceLink; }
    public class LinkFacebookAccountResult { }
    public class LinkGoogleAccountRequest { public string ServerAuthCode; public bool? ForceLink; }
    public class LinkGoogleAccountResult { }
    public class LinkGameCenterAccountRequest { public string GameCenterId; public bool? ForceLink; }
    public class LinkGameCenterAccountResult { }
    public class UnlinkFacebookAccountRequest { }
    public class UnlinkFacebookAccountResult { }
    public class UnlinkGoogleAccountRequest { }
    public class UnlinkGoogleAccountResult { }
    public class UnlinkGameCenterAccountRequest { }
    public class UnlinkGameCenterAccountResult { }

    public class GetPlayFabIDsFromFacebookIDsRequest { public List<string> FacebookIDs; }
    public class GetPlayFabIDsFromFacebookIDsResult { public List<FacebookPlayFabIdPair> Data; }
    public class FacebookPlayFabIdPair { public string FacebookId; public string PlayFabId; }
    public class GetPlayFabIDsFromGameCenterIDsRequest { public List<string> GameCenterIDs; }
    public class GetPlayFabIDsFromGameCenterIDsResult { public List<GameCenterPlayFabIdPair> Data; }
    public class GameCenterPlayFabIdPair { public string GameCenterId; public string PlayFabId; }

    // Account and profile.
    public class GetAccountInfoRequest { public string PlayFabId; }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public UserFacebookInfo FacebookInfo; public UserGameCenterInfo GameCenterInfo; }
    public class UserFacebookInfo { public string FacebookId; public string FullName; }
    public class UserGameCenterInfo { public string GameCenterId; }
    public class GetPlayerProfileRequest { public string PlayFabId; public PlayerProfileViewConstraints ProfileConstraints; }
    public class PlayerProfileViewConstraints { public bool ShowTotalValueToDateInUsd; }
    public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }
    public class PlayerProfileModel { public uint? TotalValueToDateInUSD; }

    // User data (also used for publisher data).
    public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; public UserDataPermission? Permission; }
    public class UpdateUserDataResult { }

    // Statistics and leaderboards.
    public class GetPlayerStatisticsRequest { }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }
    public class StatisticValue { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }
    public class StatisticUpdate { public string StatisticName; public int Value; }
    /// <summary>
    /// This request has no StartPosition, which the SDK's request carries, so GetLeaderboard here
    /// always reads from the top of the ranking.
    /// </summary>
    public class GetLeaderboardRequest { public string StatisticName; public int? MaxResultsCount; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public int? MaxResultsCount; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class PlayerLeaderboardEntry { public string PlayFabId; public int StatValue; public int Position; }

    // Friends.
    public class GetFriendsListRequest { public bool? IncludeFacebookFriends; }
    public class GetFriendsListResult { public List<FriendInfo> Friends; }
    public class FriendInfo { public string FriendPlayFabId; public UserFacebookInfo FacebookInfo; }

    // Title data, news and catalog (from the stand-in's title.json).
    public class GetTitleDataRequest { public List<string> Keys; }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }
    public class GetTitleNewsRequest { }
    public class GetTitleNewsResult { public List<TitleNewsItem> News; }
    public class TitleNewsItem { public string NewsId; public string Title; public string Body; }
    public class GetCatalogItemsRequest { public string CatalogVersion; }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class CatalogItem
    {
        public string ItemId;
        public string DisplayName;
        public CatalogItemContainerInfo Container;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }
    public class CatalogItemContainerInfo { public List<string> ItemContents; public Dictionary<string, uint> VirtualCurrencyContents; }

    // Inventory.
    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult { public List<ItemInstance> Inventory; }
    public class ItemInstance { public string ItemId; public string ItemInstanceId; }
    public class ConsumeItemRequest { public string ItemInstanceId; public int ConsumeCount; }
    public class ConsumeItemResult { }

    // Cloud script.
    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public int? SpecificRevision;
        public bool? GeneratePlayStreamEvent;
    }
    public class ExecuteCloudScriptResult
    {
        /// <summary>The request this result answers, as the callers read it back.</summary>
        public object Request;
        public object FunctionResult;
        /// <summary>Set, with FunctionResult null, when the function itself failed.</summary>
        public ScriptExecutionError Error;
    }
    public class ScriptExecutionError { public string Error; public string Message; public string StackTrace; }

    // Events and receipts.
    public class WriteClientPlayerEventRequest { public string EventName; public Dictionary<string, object> Body; }
    public class WriteEventResponse { }
    public class ValidateIOSReceiptRequest { public string ReceiptData; public string CurrencyCode; public int PurchasePrice; }
    public class ValidateIOSReceiptResult { }
    public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson; public string Signature; public string CurrencyCode; public uint? PurchasePrice; }
    public class ValidateGooglePlayPurchaseResult { }
}
