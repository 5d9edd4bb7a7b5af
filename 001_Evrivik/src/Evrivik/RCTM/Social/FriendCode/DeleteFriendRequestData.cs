namespace Evrivik.RCTM.Social.FriendCode
{
    /// <summary>
    /// Represents data to be minimally passed when delete a friend request.
    /// </summary>
    public class DeleteFriendRequestData : IFriendRequestData
    {
        /// <summary>
        /// Id of friend
        /// </summary>
        public string friendId;
    }
}
