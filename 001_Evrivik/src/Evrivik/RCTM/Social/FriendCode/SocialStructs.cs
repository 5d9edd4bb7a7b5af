/*
 * Serializable data shapes for friend-code user data and CloudScript parameters. FriendRequestInfo
 * and FriendCodeFriendsInfo are filled by JsonUtility from stored JSON, and the two request-data
 * classes carry a friend id as FunctionParameter.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.RCTM.Social.FriendCode
{
    [Serializable]
    public class FriendRequestInfo
    {
        public List<FriendRequestInfoItem> Requests;

        /// <summary>
        /// Starting with an empty list means JSON that lacks the field still leaves a non-null list
        /// after FromJsonOverwrite.
        /// </summary>
        public FriendRequestInfo()
        {
            Requests = new List<FriendRequestInfoItem>();
        }
    }

    [Serializable]
    public class FriendRequestInfoItem
    {
        public string playerId;
        public string friendId;
        public string timestamp;
    }

    public class RejectFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }

    [Serializable]
    public class FriendCodeFriendsInfo
    {
        public List<string> friends;

        public FriendCodeFriendsInfo()
        {
            friends = new List<string>();
        }
    }

    public class RemoveFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }
}
