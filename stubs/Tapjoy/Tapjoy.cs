// Stand-in for the Tapjoy offer-wall SDK's pieces that the game's own Tapjoy files call: the callbacks base class and the scene hooks; there is no offer wall here, so nothing is shown or sent.
using System;

namespace TapjoyUnity
{
    public abstract class TapjoyRuntimeCallbacks
    {
        public virtual string GetFyberUserId() { return string.Empty; }
    }
}

namespace TapjoyUnity.Internal
{
    // The native Android binding: there is no Android runtime here to bind to.
    public static class ApiBindingAndroid
    {
        public static void Install() { }
    }

    // Scene hooks the SDK reads; with no SDK behind them, scene events are taken and dropped.
    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<int, object> GetSceneAt;
        public static Func<object, string> ToJson;

        public static void OnSceneLoaded(object scene, int buildIndex, string name, string path, int mode) { }

        public static void OnSceneUnloaded(object scene, int buildIndex, string name, string path) { }
    }
}
