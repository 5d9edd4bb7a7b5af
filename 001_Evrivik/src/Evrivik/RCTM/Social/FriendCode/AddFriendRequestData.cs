namespace Evrivik.RCTM.Social.FriendCode
{
    /// <summary>
    /// Represents data to be minimally passed when add a friend request.
    /// </summary>
    public class AddFriendRequestData : IFriendRequestData
    {
        /// <summary>
        /// Id of friend
        /// </summary>
        public string friendId;
    }
}
