namespace Social.FriendCode
{
    /// <summary>
    /// NoError is first, so a default value of this enum means success.
    /// </summary>
    public enum FriendCodeErrors
    {
        NoError,
        InvalidPlayfabId,
        AlreadyFriends,
        RequestAlreadyExists,
        RequestNoLongerExists,
        NotFriendsWithPlayer,
        NonRecognizedError,
    }
}
