namespace Evrivik.RCTM.Social.FriendCode
{
    /// <summary>
    /// The data of a friend request, passed as the cloud script FunctionParameter (see FriendCodeSystem).
    /// </summary>
    public interface IFriendRequestData
    {
    }
}
