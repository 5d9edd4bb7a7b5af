// Stand-in for the game's Android notes plug-in (Java class localnotifications.evrivik.com.localnotificationsmanager.LocalNotifications, reached through AndroidJavaClass.CallStatic): keeps the notes it is given to schedule, drops the ones cancelled, and shows none.
using System.Collections.Generic;

namespace localnotifications.evrivik.com.localnotificationsmanager
{
    public static class LocalNotifications
    {
        public class Note
        {
            public int id;
            public long triggerAtMillis;
            public string text;
            public int type;
        }

        // The notes waiting on the device, by id; a note given again under its id replaces the first.
        public static readonly Dictionary<int, Note> Scheduled = new Dictionary<int, Note>();

        public static void Init(object activity) { }

        public static void ScheduleNotification(int id, long triggerAtMillis, string text, int type)
        {
            Scheduled[id] = new Note { id = id, triggerAtMillis = triggerAtMillis, text = text, type = type };
        }

        public static void CancelNotification(int id)
        {
            Scheduled.Remove(id);
        }
    }
}
