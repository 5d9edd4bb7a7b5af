/*
 * Schedules the retention reminders after a login and checks what the device's notes plug-in
 * receives. The constructor clears the NotificationsManager and Localization singletons and
 * LocalNotifications.Scheduled, so earlier tests add nothing, and waits for the language to load.
 * The test expects five scheduled notes. The d1 note must be due one day after server time, be of
 * the Park type, and carry its localized text.
 */
using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.L10N;
using localnotifications.evrivik.com.localnotificationsmanager;
using PlayFab;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // The reminders that the hub schedules on the server's clock (one day, three days, ... later) reach the device's
    // notes plug-in through the Android bridge.
    public class PushNotesTests
    {
        public PushNotesTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("push-notes-").FullName;
            ConnectionManager.checkingDone = true;
            typeof(NotificationsManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LocalNotifications.Scheduled.Clear();
            typeof(Localization).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Localization.Instance.Initialize();   // the player's language, English here
            // Polls the language load for at most 10 steps.
            for (int i = 0; i < 10 && Localization.Instance.isLoadingLanguage; i++) EngineLoop.Step();
        }

        [Fact]
        public void ReminderScheduledAtTheHubReachesTheDevice()
        {
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "notes-phone", CreateAccount = true }, r => { }, e => { });
            EngineLoop.RunFrames(2);

            RetentionNotificationsScheduler.Schedule();
            // Steps until the first note appears, at most 20 times; all five are expected by then.
            for (int frame = 0; frame < 20 && LocalNotifications.Scheduled.Count == 0; frame++) EngineLoop.Step();

            Assert.Equal(5, LocalNotifications.Scheduled.Count);
            // Notes are keyed by the hash code of their string id.
            LocalNotifications.Note note = LocalNotifications.Scheduled["pushnotes__d1".GetHashCode()];
            DateTime due = DateTime.UnixEpoch.AddMilliseconds(note.triggerAtMillis);
            // triggerAtMillis counts milliseconds from the Unix epoch. The due time must fall
            // between server time plus one day minus 5 seconds, and local UTC now plus one day.
            Assert.InRange(due, TimeManager.Instance.GetDateTime().Value.AddDays(1).AddSeconds(-5), DateTime.UtcNow.AddDays(1));
            Assert.Equal((int)NotificationsManager.NotificationType.Park, note.type);
            Assert.True(Localization.Instance.GetLocalizedString("pushnotes__d1", true, out string text));   // the note's text, not its id
            Assert.Equal(text, note.text);
        }
    }
}
