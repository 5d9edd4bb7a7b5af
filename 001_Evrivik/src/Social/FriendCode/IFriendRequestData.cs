using Evrivik.RCTM.Social.FriendCode;

namespace Social.FriendCode
{
    /// <summary>
    /// friendId identifies the other player in the request.
    /// </summary>
    public class DeleteFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }

    public class RejectFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }

    public class RemoveFriendRequestData : IFriendRequestData
    {
        public string friendId;
    }
}
