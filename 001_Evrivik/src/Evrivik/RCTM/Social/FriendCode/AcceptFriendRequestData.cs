namespace Evrivik.RCTM.Social.FriendCode
{
    /// <summary>
    /// Represents data to be minimally passed when accept a friend request.
    /// </summary>
    public class AcceptFriendRequestData : IFriendRequestData
    {
        /// <summary>
        /// Id of friend
        /// </summary>
        public string friendId;
    }
}
