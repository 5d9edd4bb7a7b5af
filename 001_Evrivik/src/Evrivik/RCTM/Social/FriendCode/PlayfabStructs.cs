using System;

namespace Evrivik.RCTM.Social.FriendCode
{
    /// <summary>
    /// Serializable so that the object can be sent as the cloud script FunctionParameter; friendId
    /// is the PlayFab id of the target player.
    /// </summary>
    [Serializable]
    public class AddFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }

    [Serializable]
    public class AcceptFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }

    public class DeleteFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }
}
