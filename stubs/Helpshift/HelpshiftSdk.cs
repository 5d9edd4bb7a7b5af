// Stand-in for the Helpshift help-desk SDK (beside the game's own Helpshift interfaces): takes the calls, shows and sends nothing, and has no messages waiting.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static HelpshiftSdk instance;

        public static HelpshiftSdk getInstance()
        {
            if (instance == null) instance = new HelpshiftSdk();
            return instance;
        }

        public void install() { }

        public void registerDelegates() { }

        public int getNotificationCount(bool isAsync) { return 0; }

        public void showFAQs(Dictionary<string, object> configMap) { }
    }
}
