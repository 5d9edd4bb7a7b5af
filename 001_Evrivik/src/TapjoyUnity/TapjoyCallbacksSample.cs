/*
 * Overrides the runtime callbacks so that the user id callback always answers with an empty
 * string.
 */
using UnityEngine;

namespace TapjoyUnity
{
    /// <summary>
    /// The TapjoyCallbacksSample class.
    /// </summary>
    public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
    {
        public override string GetFyberUserId()
        {
            return string.Empty;
        }
    }
}
