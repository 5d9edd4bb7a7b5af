using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // Facebook from the start's flow, on players of this machine: each player is a data folder of its own, all share
    // one back end (PLAYFAB_BACKEND_PATH), and each start of a player runs in a test process of its own.
    public class FacebookTests
    {
        const string StepVariable = "FACEBOOK_TEST_STEP";

        // The starts, in order: (player, step). Each start enters the player's park, then runs its step.
        static void Starts(string test, Action<string> step, params (string player, string step)[] starts)
        {
            string current = Environment.GetEnvironmentVariable(StepVariable);
            if (current != null)
            {
                if (current.StartsWith(test + ":"))
                {
                    GameStart.Launch();
                    Until(() => ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark);
                    step(current.Substring(test.Length + 1));
                }
                return;
            }
            string root = Directory.CreateTempSubdirectory("facebook-").FullName;
            try
            {
                foreach (var start in starts)
                {
                    var info = new ProcessStartInfo("dotnet", $"test \"{typeof(FacebookTests).Assembly.Location}\" --filter FullyQualifiedName~{test}") { RedirectStandardOutput = true };
                    info.Environment[StepVariable] = test + ":" + start.step;
                    info.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(root, start.player);
                    info.Environment["PLAYFAB_BACKEND_PATH"] = Path.Combine(root, "backend");
                    using (Process process = Process.Start(info))
                    {
                        string output = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        Assert.True(process.ExitCode == 0, start.step + ": " + output.Substring(Math.Max(0, output.Length - 3000)));
                    }
                }
            }
            finally { Directory.Delete(root, true); }
        }

        static void Until(Func<bool> done, int frames = 3000)
        {
            for (int f = 0; f < frames && !done(); f += 30) GameStart.Run(30);
            Assert.True(done());
        }

        static SocialPlatformsManager Social => SocialPlatformsManager.Instance;

        static void ConnectFromThePopup()
        {
            var popup = (ConnectToFacebookPopupView)ViewManager.Instance.AddView(ViewEnum.FBConnect);
            popup.UI_ConnectToFacebook();
            Until(() => Social.IsFacebookConnected() && Social.CanManageFacebookConnection && !ViewManager.Instance.IsActiveView(ViewEnum.SocialBlocker));
        }

        // The Facebook user linked to the session's player, as the back end answers it.
        static string LinkedFacebookId()
        {
            string id = null;
            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), r => id = r.AccountInfo.FacebookInfo?.FacebookId, e => { });
            EngineLoop.RunFrames(2);
            return id;
        }

        // J02: the player connects Facebook from the connect popup; the account is linked, and the next start signs
        // in with Facebook and finds the same player.
        [Fact]
        public void FacebookLinkedFromThePopupFindsTheSamePlayerOnTheNextStart() =>
            Starts(nameof(FacebookLinkedFromThePopupFindsTheSamePlayerOnTheNextStart), Link, ("a", "connect"), ("a", "next start"));

        static void Link(string step)
        {
            if (step == "connect")
            {
                Assert.False(Social.IsFacebookConnected());
                ConnectFromThePopup();
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "player"), Social.PlayerBasicInfo.PlayfabId);
            }
            else
            {
                Assert.True(Social.IsFacebookConnected());
                Assert.Equal(File.ReadAllText(Path.Combine(Application.persistentDataPath, "player")), Social.PlayerBasicInfo.PlayfabId);
            }
            Assert.Equal(SPFacebook.Instance.UserId, LinkedFacebookId());
            Assert.Equal(SPFacebook.Instance.userInfo.FirstName, Social.GetPlayerName());
        }
    }
}
