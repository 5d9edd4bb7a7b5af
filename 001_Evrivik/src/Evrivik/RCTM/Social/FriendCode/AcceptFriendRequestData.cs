namespace Evrivik.RCTM.Social.FriendCode
{
    /// <summary>
    /// Represents data to be minimally passed when accept a friend request.
    /// Serializable so that the object can be sent as the cloud script FunctionParameter; friendId
    /// is the PlayFab id of the target player.
    /// </summary>
    [System.Serializable]
    public class AcceptFriendRequestData : IFriendRequestData
    {
        /// <summary>
        /// Id of friend
        /// </summary>
        public string friendId;
    }
}
