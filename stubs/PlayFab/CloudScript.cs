// Stand-in for the title's cloud-script functions on the PlayFab back end: the functions the game calls, run in-process on the local store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    internal static class CloudScript
    {
        // The friend functions return these numbers; the game reads them as its FriendCodeErrors.
        private const int NoError = 0;
        private const int AlreadyFriends = 2;
        private const int RequestAlreadyExists = 3;
        private const int RequestNoLongerExists = 4;
        private const int NotFriendsWithPlayer = 5;

        // The player's data keys the friend functions keep (read by the game with GetUserData).
        private const string ReceivedKey = "ReceivedRequests";
        private const string SentKey = "SentRequests";
        private const string FriendsKey = "FriendCodeFriends";

        private static readonly JsonSerializerOptions ValueJson = new JsonSerializerOptions { IncludeFields = true };

        private class RequestList { public List<RequestEntry> Requests = new List<RequestEntry>(); }
        private class RequestEntry { public string playerId; public string friendId; public string timestamp; }
        private class FriendList { public List<string> friends = new List<string>(); }

        /// <summary>Null when the title has no function of that name.</summary>
        internal static ExecuteCloudScriptResult Run(ExecuteCloudScriptRequest request, StoredPlayer caller)
        {
            JsonElement parameter = request.FunctionParameter == null
                ? default(JsonElement)
                : JsonSerializer.SerializeToElement(request.FunctionParameter, request.FunctionParameter.GetType(), ValueJson);
            var result = new ExecuteCloudScriptResult { Request = request };
            switch (request.FunctionName)
            {
                case "GetDateTime":
                    // The time is read from this machine's clock, not from a server's, so changing
                    // the device clock changes what the game is told.
                    result.FunctionResult = new JsonObject { { "messageValue", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture) } };
                    return result;
                case "AddFriendRequest":
                case "AcceptFriendRequest":
                case "RejectFriendRequest":
                case "DeleteFriendRequest":
                case "RemoveFriend":
                    StoredPlayer friend = OtherPlayer(Text(parameter, "friendId"), caller, result);
                    if (friend != null)
                    {
                        result.FunctionResult = FriendFunction(request.FunctionName, caller, friend);
                    }
                    return result;
                case "GiftCardPack":
                case "XmasGiftCardPack":
                    StoredPlayer target = OtherPlayer(Text(parameter, "targetPlayer"), caller, result);
                    if (target != null)
                    {
                        Grant(request.FunctionName, target, result);
                    }
                    return result;
                default:
                    return null;
            }
        }

        private static int FriendFunction(string name, StoredPlayer caller, StoredPlayer friend)
        {
            RequestList sent = Read<RequestList>(caller, SentKey);
            RequestList received = Read<RequestList>(caller, ReceivedKey);
            FriendList friends = Read<FriendList>(caller, FriendsKey);
            RequestList friendSent = Read<RequestList>(friend, SentKey);
            RequestList friendReceived = Read<RequestList>(friend, ReceivedKey);
            FriendList friendFriends = Read<FriendList>(friend, FriendsKey);
            string timestamp = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);

            switch (name)
            {
                case "AddFriendRequest":
                    if (friends.friends.Contains(friend.PlayFabId))
                    {
                        return AlreadyFriends;
                    }
                    if (Has(sent, friend.PlayFabId) || Has(received, friend.PlayFabId))
                    {
                        return RequestAlreadyExists;
                    }
                    sent.Requests.Add(new RequestEntry { playerId = caller.PlayFabId, friendId = friend.PlayFabId, timestamp = timestamp });
                    friendReceived.Requests.Add(new RequestEntry { playerId = friend.PlayFabId, friendId = caller.PlayFabId, timestamp = timestamp });
                    break;
                case "AcceptFriendRequest":
                case "RejectFriendRequest":
                    if (!Has(received, friend.PlayFabId))
                    {
                        return RequestNoLongerExists;
                    }
                    Drop(received, friend.PlayFabId);
                    Drop(friendSent, caller.PlayFabId);
                    if (name == "AcceptFriendRequest")
                    {
                        AddOnce(friends, friend.PlayFabId);
                        AddOnce(friendFriends, caller.PlayFabId);
                    }
                    break;
                case "DeleteFriendRequest":
                    if (!Has(sent, friend.PlayFabId))
                    {
                        return RequestNoLongerExists;
                    }
                    Drop(sent, friend.PlayFabId);
                    Drop(friendReceived, caller.PlayFabId);
                    break;
                default: // RemoveFriend
                    if (!friends.friends.Contains(friend.PlayFabId))
                    {
                        return NotFriendsWithPlayer;
                    }
                    friends.friends.Remove(friend.PlayFabId);
                    friendFriends.friends.Remove(caller.PlayFabId);
                    break;
            }

            Write(caller, SentKey, sent);
            Write(caller, ReceivedKey, received);
            Write(caller, FriendsKey, friends);
            Write(friend, SentKey, friendSent);
            Write(friend, ReceivedKey, friendReceived);
            Write(friend, FriendsKey, friendFriends);
            LocalStore.SavePlayer(caller);
            LocalStore.SavePlayer(friend);
            return NoError;
        }

        /// <summary>Gives the target one instance of the catalog item named like the function.</summary>
        private static void Grant(string itemId, StoredPlayer target, ExecuteCloudScriptResult result)
        {
            TitleFile title = LocalStore.LoadTitle();
            bool inCatalog = false;
            if (title != null)
            {
                foreach (List<CatalogItem> catalog in title.Catalogs.Values)
                {
                    inCatalog |= catalog.Exists(item => item.ItemId == itemId);
                }
            }
            if (!inCatalog)
            {
                Failed(result, "ItemNotFound", "No catalog item " + itemId + ".");
                return;
            }
            target.Inventory.Add(new ItemInstance { ItemId = itemId, ItemInstanceId = LocalStore.NewId() });
            LocalStore.SavePlayer(target);
        }

        /// <summary>Another stored player; a missing or own id fails the function as the game expects.</summary>
        private static StoredPlayer OtherPlayer(string playFabId, StoredPlayer caller, ExecuteCloudScriptResult result)
        {
            StoredPlayer other = playFabId == null ? null : LocalStore.LoadPlayer(playFabId.ToUpperInvariant());
            if (other == null || other.PlayFabId == caller.PlayFabId)
            {
                Failed(result, "CloudScriptAPIRequestError", "No other player " + playFabId + ".");
                return null;
            }
            return other;
        }

        private static void Failed(ExecuteCloudScriptResult result, string error, string message)
        {
            result.FunctionResult = null;
            result.Error = new ScriptExecutionError { Error = error, Message = message, StackTrace = string.Empty };
        }

        private static string Text(JsonElement parameter, string name)
        {
            JsonElement value;
            return parameter.ValueKind == JsonValueKind.Object && parameter.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }

        private static T Read<T>(StoredPlayer player, string key) where T : new()
        {
            StoredRecord record;
            return player.UserData.TryGetValue(key, out record)
                ? JsonSerializer.Deserialize<T>(record.Value, ValueJson)
                : new T();
        }

        private static void Write(StoredPlayer player, string key, object value)
        {
            player.UserData[key] = new StoredRecord { Value = JsonSerializer.Serialize(value, value.GetType(), ValueJson), Permission = UserDataPermission.Private };
        }

        private static bool Has(RequestList list, string friendId)
        {
            return list.Requests.Exists(entry => entry.friendId == friendId);
        }

        private static void Drop(RequestList list, string friendId)
        {
            list.Requests.RemoveAll(entry => entry.friendId == friendId);
        }

        private static void AddOnce(FriendList list, string friendId)
        {
            if (!list.friends.Contains(friendId))
            {
                list.friends.Add(friendId);
            }
        }
    }
}
