/*
 * Declares ErrorCallback, a void delegate that receives a PlayFabError.
 */
namespace PlayFab
{
    public delegate void ErrorCallback(PlayFabError error);
}
