// Stand-in for the AppsFlyer attribution SDK: takes the calls and sends nothing.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { }

    public static void setAppID(string appleAppId) { }

    public static void init(string devKey) { }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
}
