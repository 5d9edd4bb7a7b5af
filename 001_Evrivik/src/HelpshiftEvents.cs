/*
 * Persistent object that registers with the Helpshift SDK and turns its notification and
 * session-end callbacks into a badge refresh event, ignoring the message count passed in.
 */
using Helpshift;

using UnityEngine;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Events;

public class HelpshiftEvents : MonoBehaviour
{

    private HelpshiftSdk help;
    void Awake()
    {

        DontDestroyOnLoad(gameObject);

        help = HelpshiftSdk.getInstance();
        help.registerDelegates();
    }

    public void didReceiveNotification ( string newMessagesCount )
    {
        EventSystem.Dispatch<UIEvent> ( UIEvent.UpdateRedBadgeSettings ) ;
    }

    public void helpshiftSessionEnded ( string newMessagesCount )
    {
        EventSystem.Dispatch<UIEvent> ( UIEvent.UpdateRedBadgeSettings ) ;
    }
}
