/*
 * Enums for view filters, modes and commands. Three of them put None last, so their default value
 * 0 is Track, Color or Main rather than None, and SocialViewFilters defaults to FacebookFriends.
 */
namespace Evrivik.RCTM.Views
{
    public enum CoasterColorPartFilters
    {
        Track,
        Train,
        Station,
        None
    }

    public enum CustomizationMode
    {
        Color,
        Skin,
        None
    }

    public enum ColorSelectionViewCommand
    {
        InitializeView,
        UpdateViewUI
    }

    public enum EntityColorParts
    {
        Main,
        Secondary,
        Detail,
        None
    }

    public enum SocialViewFilters
    {
        FacebookFriends,
        GlobalLeaderboard,
        LocalLeaderboard,
        FriendCodeFriends,
        FriendRequests
    }
}
