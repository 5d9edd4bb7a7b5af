/*
 * Groups three small social enums, each starting at 0, so their defaults are None, Timestamp and
 * Global.
 */
namespace Evrivik.RCTM.Social
{
    public enum SocialNetworkType
    {
        None,
        GamingNetwork,
        Facebook,
        FriendCode
    }

    public enum PlayerSaveGameKeyType
    {
        Timestamp,
        Checksum
    }

    public enum LeaderboardType
    {
        Global,
        Local
    }

}
