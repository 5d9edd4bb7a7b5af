/*
 * Manages friend-code friendships through PlayFab. Each player action (add, accept, reject,
 * delete, remove) wraps a friend id in a request object and runs a named CloudScript function at a
 * fixed revision. Every success handler routes through ParseResult, which reads the script's
 * numeric return as a FriendCodeErrors value and raises OnSuccessCallback or OnFailCallback. The
 * sent requests, received requests and friend list are cached in static fields and refreshed from
 * three user-data keys by GetLatestFriendRequests, which UpdateFriendRequests throttles to one
 * call per interval. The add path checks these caches first, so duplicates are only caught once a
 * refresh has loaded them.
 */
using Evrivik.RCTM.Debugging;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Social.FriendCode
{
    public static class FriendCodeSystem
    {
        /// <summary>
        /// Names of the server CloudScript handlers. ExecuteCloudScript sends each name unchanged,
        /// so it must match a function in the pinned script revision.
        /// </summary>
        private static readonly string AddFriendRequestFunctionName = "AddFriendRequest";
        private static readonly string AcceptFriendRequestFunctionName = "AcceptFriendRequest";
        private static readonly string RejectFriendRequestFunctionName = "RejectFriendRequest";
        private static readonly string DeleteFriendRequestFunctionName = "DeleteFriendRequest";
        private static readonly string RemoveFriendRequestFunctionName = "RemoveFriend";
        /// <summary>
        /// Seconds between automatic refreshes in UpdateFriendRequests, compared against Time.time.
        /// </summary>
        private static readonly float UPDATE_REQUEST_INTERVAL = 300;
        /// <summary>
        /// Every CloudScript call is pinned to this revision through SpecificRevision.
        /// </summary>
        private static readonly int scriptRevision = 143;

        private static readonly string RECEIVED_REQUESTS_KEY = "ReceivedRequests";
        private static readonly string SENT_REQUESTS_KEY = "SentRequests";
        private static readonly string FRIEND_CODE_FRIENDS_KEY = "FriendCodeFriends";

        /// <summary>
        /// Index order matters: OnGetFriendRequestSuccess reads entry 0 as received requests, 1 as
        /// sent requests and 2 as friends.
        /// </summary>
        private static readonly List<string> FriendRequestsKeys = new List<string>() { RECEIVED_REQUESTS_KEY, SENT_REQUESTS_KEY, FRIEND_CODE_FRIENDS_KEY };

        /// <summary>
        /// Replaced with a new object on each refresh, so a reference taken from SentRequests or
        /// ReceivedRequests before a refresh keeps the old data.
        /// </summary>
        private static FriendRequestInfo sentRequests = new FriendRequestInfo();
        private static FriendRequestInfo receivedRequests = new FriendRequestInfo();
        /// <summary>
        /// Unlike the request caches, this list is cleared and refilled in place, so the instance
        /// returned by FriendCodeFriends stays current.
        /// </summary>
        private static List<string> friendCodeFriends = new List<string>();
        /// <summary>
        /// Holds the Time.time value after which the next UpdateFriendRequests call fetches again;
        /// the starting value of 0 lets the first call through.
        /// </summary>
        private static double updateRequestsTimer = 0;

        /// <summary>
        /// Both callbacks are invoked without a null check, so they must be assigned before any
        /// friend-code call runs or completes.
        /// </summary>
        public static Action<FriendCodeEvents, string> OnSuccessCallback;
        public static Action<FriendCodeErrors> OnFailCallback;

        public static FriendRequestInfo SentRequests
        {
            get
            {
                return sentRequests;
            }
        }

        public static FriendRequestInfo ReceivedRequests
        {
            get
            {
                return receivedRequests;
            }
        }

        public static List<string> FriendCodeFriends
        {
            get
            {
                return friendCodeFriends;
            }
        }

        /*
        ExecuteAddFriendRequestCloudScript
         
          Parameters:
                - friendId: Playfab Id of the user we intend to add 
         */
        public static void ExecuteAddFriendRequestCloudScript(string friendId)
        {
            // The local checks below reject the call before any server request is made; each one
            // reports through OnFailCallback and returns.
            if (SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId == friendId)
            {
                OnFailCallback(FriendCodeErrors.RequestAlreadyExists);
                return;
            }

            // Matches the id against both sent and received cached requests, so a pending request
            // in either direction blocks a new one.
            if (HasRequestForFriendAlready(friendId))
            {
                OnFailCallback(FriendCodeErrors.RequestAlreadyExists);
                return;
            }

            if (IsFriendCodeFriendssWithUser(friendId))
            {
                OnFailCallback(FriendCodeErrors.AlreadyFriends);
                return;
            }

            AddFriendRequestData jsonData = new AddFriendRequestData
            {
                friendId = friendId
            };

            // If the call reaches the server, ParseResult decides success or failure from the
            // script's return value; a transport failure goes to OnAddFriendRequestFail instead.
            ExecuteCloudScript(AddFriendRequestFunctionName, jsonData, OnAddFriendRequestSuccess, OnAddFriendRequestFail);
        }

        /// <summary>
        /// Linear scan with ordinal string equality over the cached list; it returns false until a
        /// refresh has filled the list.
        /// </summary>
        public static bool IsFriendCodeFriendssWithUser(string friendId)
        {
            foreach (string friend in friendCodeFriends)
            {
                if (friend == friendId)
                {
                    return true;
                }
            }

            return false;
        }

        private static void OnAddFriendRequestSuccess(ExecuteCloudScriptResult result)
        {
            // The request attached to the result carries the AddFriendRequestData that was sent,
            // so the cast recovers the friend id without the server echoing it.
            var requestData = result.Request as ExecuteCloudScriptRequest;
            var jsonData = (AddFriendRequestData)requestData.FunctionParameter;

            // Bundles the result with the friend id and with the event to report if the script
            // returned NoError.
            FriendCodeResult friendCodeResult = new FriendCodeResult(result, jsonData.friendId, FriendCodeEvents.AddFriendRequestSuccess);
            ParseResult(friendCodeResult);
        }

        private static void ParseResult(FriendCodeResult friendCodeResult)
        {
            ExecuteCloudScriptResult Result = friendCodeResult.result;
            // With no FunctionResult, only the CloudScriptAPIRequestError case reaches callers,
            // reported as InvalidPlayfabId. Any other error is only logged, and neither callback
            // fires.
            if (Result.FunctionResult == null)
            {
                if (Result.Error.Error == "CloudScriptAPIRequestError")
                {
                    OnFailCallback(FriendCodeErrors.InvalidPlayfabId);
                }

                DebugTools.LogError(Result.Error.Message);
                DebugTools.LogError(Result.Error.StackTrace);
                return;
            }

            // The script's return value is read as the number behind a FriendCodeErrors member.
            // Enum.ToObject throws if the value is not an integral type. A number with no matching
            // member still converts and goes to OnFailCallback.
            FriendCodeErrors friendCodeError = (FriendCodeErrors)Enum.ToObject(typeof(FriendCodeErrors), Result.FunctionResult);

            if (friendCodeError == FriendCodeErrors.NoError)
            {
                OnSuccessCallback(friendCodeResult.successCode, friendCodeResult.friendID);
            }
            else
            {
                OnFailCallback(friendCodeError);
            }
        }

        private static void OnAddFriendRequestFail(PlayFabError error)
        {
            SocialPlatformsUtil.displayPlayfabErrorMessage(error);
            // Any transport error on the add path is reported to callers as RequestNoLongerExists
            // after the message is displayed.
            OnFailCallback(FriendCodeErrors.RequestNoLongerExists);
        }

        /// <summary>
        /// Reads only the cached lists, so requests made since the last refresh are not seen.
        /// </summary>
        private static bool HasRequestForFriendAlready(string friendId)
        {
            foreach (var sent in SentRequests.Requests)
            {
                if (sent.friendId == friendId)
                {
                    return true;
                }
            }

            foreach (var received in ReceivedRequests.Requests)
            {
                if (received.friendId == friendId)
                {
                    return true;
                }
            }

            return false;
        }
        /*
        AcceptFriendRequest
         
          Please use this function NOT the playfab callback
         */

        public static void AcceptFriendRequest(string friendId)
        {
            AcceptFriendRequestData jsonData = new AcceptFriendRequestData
            {
                friendId = friendId
            };

            // Accept, reject, delete and remove follow the add flow but skip the local checks.
            // Their transport failures are only displayed and do not raise OnFailCallback.
            ExecuteCloudScript(AcceptFriendRequestFunctionName, jsonData, OnAcceptFriendRequestSuccess, OnAcceptFriendRequestFail);
        }

        private static void OnAcceptFriendRequestSuccess(ExecuteCloudScriptResult result)
        {
            var requestData = result.Request as ExecuteCloudScriptRequest;
            var jsonData = (AcceptFriendRequestData)requestData.FunctionParameter;

            FriendCodeResult friendCodeResult = new FriendCodeResult(result, jsonData.friendId, FriendCodeEvents.AcceptFriendRequestSuccess);
            ParseResult(friendCodeResult);
        }

        private static void OnAcceptFriendRequestFail(PlayFabError error)
        {
            SocialPlatformsUtil.displayPlayfabErrorMessage(error);
        }

        public static void RejectFriendRequest(string friendId)
        {
            RejectFriendRequestData jsonData = new RejectFriendRequestData
            {
                friendId = friendId
            };

            ExecuteCloudScript(RejectFriendRequestFunctionName, jsonData, OnRejectFriendRequestSuccess, OnRejectFriendRequestFail);
        }

        private static void OnRejectFriendRequestSuccess(ExecuteCloudScriptResult result)
        {
            var requestData = result.Request as ExecuteCloudScriptRequest;
            var jsonData = (RejectFriendRequestData)requestData.FunctionParameter;

            FriendCodeResult friendCodeResult = new FriendCodeResult(result, jsonData.friendId, FriendCodeEvents.RejectFriendRequestSuccess);
            ParseResult(friendCodeResult);
        }

        private static void OnRejectFriendRequestFail(PlayFabError error)
        {
            SocialPlatformsUtil.displayPlayfabErrorMessage(error);
        }

        public static void DeleteFriendRequest(string friendId)
        {
            DeleteFriendRequestData jsonData = new DeleteFriendRequestData
            {
                friendId = friendId
            };

            ExecuteCloudScript(DeleteFriendRequestFunctionName, jsonData, OnDeleteFriendRequestSuccess, OnDeleteFriendRequestFail);
        }

        private static void OnDeleteFriendRequestSuccess(ExecuteCloudScriptResult result)
        {
            var requestData = result.Request as ExecuteCloudScriptRequest;
            var jsonData = (DeleteFriendRequestData)requestData.FunctionParameter;

            FriendCodeResult friendCodeResult = new FriendCodeResult(result, jsonData.friendId, FriendCodeEvents.DeleteFriendRequestSuccess);
            ParseResult(friendCodeResult);
        }

        private static void OnDeleteFriendRequestFail(PlayFabError error)
        {
            SocialPlatformsUtil.displayPlayfabErrorMessage(error);
        }

        public static void RemoveFriendRequest(string friendId)
        {
            RemoveFriendRequestData jsonData = new RemoveFriendRequestData
            {
                friendId = friendId
            };

            ExecuteCloudScript(RemoveFriendRequestFunctionName, jsonData, OnRemoveFriendRequestSuccess, OnRemoveFriendRequestFail);
        }

        private static void OnRemoveFriendRequestSuccess(ExecuteCloudScriptResult result)
        {
            var requestData = result.Request as ExecuteCloudScriptRequest;
            var jsonData = (RemoveFriendRequestData)requestData.FunctionParameter;

            FriendCodeResult friendCodeResult = new FriendCodeResult(result, jsonData.friendId, FriendCodeEvents.RemoveFriendSuccess);
            ParseResult(friendCodeResult);
        }

        private static void OnRemoveFriendRequestFail(PlayFabError error)
        {
            SocialPlatformsUtil.displayPlayfabErrorMessage(error);
        }

        public static void GetLatestFriendRequests()
        {
            // Fetches only the three friend-code keys from the current player's own user data.
            GetUserDataRequest request = new GetUserDataRequest
            {
                PlayFabId = SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId,
                Keys = FriendRequestsKeys
            };

            PlayFabClientAPI.GetUserData(request, OnGetFriendRequestSuccess, OnGetFriendRequestFail);
        }

        public static void UpdateFriendRequests()
        {
            // With the 300-second interval, a call at Time.time 10 fetches and sets the timer to
            // 310. Calls until then do nothing, and the timer advances even if that fetch later
            // fails.
            if (Time.time > updateRequestsTimer)
            {
                GetLatestFriendRequests();
                updateRequestsTimer = Time.time + UPDATE_REQUEST_INTERVAL;
            }
        }

        private static void OnGetFriendRequestSuccess(GetUserDataResult result)
        {
            // Reset Data
            receivedRequests = new FriendRequestInfo();
            // All three caches are emptied before parsing, so a key missing from the result leaves
            // that cache empty rather than stale.
            sentRequests = new FriendRequestInfo();
            friendCodeFriends.Clear();

            // OnSuccessCallback fires only when at least one key came back. With no data, the
            // caches stay empty and callers get no event.
            if (result.Data != null && result.Data.Count != 0)
            {
                // Received
                if (result.Data.ContainsKey(FriendRequestsKeys[0]))
                {
                    FriendRequestInfo receivedInfo = new FriendRequestInfo();

                    string jsonString = result.Data[FriendRequestsKeys[0]].Value;
                    // Parsing overwrites a fresh instance, so if the JSON lacks the Requests
                    // field, the constructor's empty list remains instead of null.
                    JsonUtility.FromJsonOverwrite(jsonString, receivedInfo);

                    receivedRequests = receivedInfo;
                }

                // Sent
                if (result.Data.ContainsKey(FriendRequestsKeys[1]))
                {
                    FriendRequestInfo sentInfo = new FriendRequestInfo();

                    string jsonString = result.Data[FriendRequestsKeys[1]].Value;
                    JsonUtility.FromJsonOverwrite(jsonString, sentInfo);

                    sentRequests = sentInfo;
                }

                // FriendCodeFriends
                if (result.Data.ContainsKey(FriendRequestsKeys[2]))
                {
                    FriendCodeFriendsInfo friendCodeFriendsInfo = new FriendCodeFriendsInfo();

                    string jsonString = result.Data[FriendRequestsKeys[2]].Value;
                    JsonUtility.FromJsonOverwrite(jsonString, friendCodeFriendsInfo);

                    // Appends into the existing list instance that FriendCodeFriends exposes,
                    // rather than replacing it.
                    friendCodeFriends.AddRange(friendCodeFriendsInfo.friends);
                }

                OnSuccessCallback(FriendCodeEvents.GetFriendRequestSuccess, string.Empty);
            }
        }

        private static void OnGetFriendRequestFail(PlayFabError error)
        {
            SocialPlatformsUtil.displayPlayfabErrorMessage(error);
        }



        /// <summary>
        /// Shared request builder: the friend data object becomes FunctionParameter, the call is
        /// pinned to scriptRevision, and PlayFab is asked to emit a PlayStream event.
        /// </summary>
        private static void ExecuteCloudScript(string functionToExecute, IFriendRequestData jsonData, Action<ExecuteCloudScriptResult> successAction, Action<PlayFabError> failAction)
        {
            ExecuteCloudScriptRequest executeCloudScriptRequest = new ExecuteCloudScriptRequest
            {
                FunctionName = functionToExecute,
                FunctionParameter = jsonData,
                SpecificRevision = scriptRevision,
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(executeCloudScriptRequest, successAction, failAction);
        }

        /// <summary>
        /// Builds the same request as above but calls the SDK's generic overload with TResult as
        /// its type argument.
        /// </summary>
        private static void ExecuteCloudScript<TResult>(string functionToExecute, IFriendRequestData jsonData, Action<ExecuteCloudScriptResult> successAction, Action<PlayFabError> failAction)
        {
            ExecuteCloudScriptRequest executeCloudScriptRequest = new ExecuteCloudScriptRequest
            {
                FunctionName = functionToExecute,
                FunctionParameter = jsonData,
                SpecificRevision = scriptRevision,
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript<TResult>(executeCloudScriptRequest, successAction, failAction);
        }

        /// <summary>
        /// Carries the raw result, the friend id and the event to raise on success from a success
        /// handler into ParseResult.
        /// </summary>
        struct FriendCodeResult
        {
            public ExecuteCloudScriptResult result;
            public string friendID;
            public FriendCodeEvents successCode;

            public FriendCodeResult(ExecuteCloudScriptResult inResult, string inFriendID, FriendCodeEvents inSuccessCode)
            {
                result = inResult;
                friendID = inFriendID;
                successCode = inSuccessCode;
            }
        }
    }
}
