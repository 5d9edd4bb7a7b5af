/*
 * Success and fail events for friend code requests, plus AddedSelf. There is no None member, so
 * the default value 0 is AddFriendRequestSuccess and an unset field reads as that event.
 */
namespace Evrivik.RCTM.Social.FriendCode
{
    public enum FriendCodeEvents
    {
        AddFriendRequestSuccess,
        AddFriendRequestFail,
        AcceptFriendRequestSuccess,
        AcceptFriendRequestFail,
        GetFriendRequestSuccess,
        RejectFriendRequestFail,
        RejectFriendRequestSuccess,
        DeleteFriendRequestFail,
        DeleteFriendRequestSuccess,
        RemoveFriendSuccess,
        RemoveFriendFail,
        AddedSelf
    }
}
