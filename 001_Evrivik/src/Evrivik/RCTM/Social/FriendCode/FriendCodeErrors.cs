/*
 * Friend code outcomes: NoError is 0 and the default, and each error kind follows from 1.
 */
namespace Evrivik.RCTM.Social.FriendCode
{
    public enum FriendCodeErrors
    {
        NoError,
        InvalidPlayfabId,
        AlreadyFriends,
        RequestAlreadyExists,
        RequestNoLongerExists,
        NotFriendsWithPlayer,
        NonRecognizedError
    }
}
