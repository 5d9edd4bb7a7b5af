/*
 * Web request transport kinds, plus log levels defined as bit flags.
 */
using System;

namespace PlayFab
{
    public enum WebRequestType
    {
        UnityWww,
        HttpWebRequest,
        CustomHttp,
    }

    /// <summary>
    /// Each level owns one bit, so levels combine with | and are tested with &amp;. For example,
    /// All is 15 and Warning | Error is 12.
    /// </summary>
    [Flags]
    public enum PlayFabLogLevel
    {
        None = 0,
        Debug = 1 << 0,
        Info = 1 << 1,
        Warning = 1 << 2,
        Error = 1 << 3,
        All = Debug | Info | Warning | Error,
    }
}
