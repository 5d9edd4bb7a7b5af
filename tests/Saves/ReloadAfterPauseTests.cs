using System.Reflection;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Player;
using UnityEngine;
using Xunit;

namespace Game.Tests.Saves
{
    // A pause longer than the reload limit (five minutes): the park is left and loaded again on resume, and the last
    // change made before the pause is still there.
    public class ReloadAfterPauseTests
    {
        [Fact]
        public void AReloadAfterALongPauseKeepsTheLastChange() => InThePark.Run(nameof(AReloadAfterALongPauseKeepsTheLastChange), Reload);

        // The engine's pause message, to each behaviour that takes it.
        static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                behaviour.GetType().GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(behaviour, new object[] { paused });
        }

        static void Reload()
        {
            Wallet.Instance.AddSoftCurrency(5);
            ulong coins = Wallet.Instance.SoftCurrency;
            GameStart.Run(30);
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddSeconds(-301));   // the pause taken 301 s before the resume
            Pause(true);
            GameStart.Run(1);
            Pause(false);
            for (int f = 0; f < 300 && ParkManager.currentPark?.IsCurrentlyInPark == true; f++) GameStart.Run(1);
            Assert.False(ParkManager.currentPark?.IsCurrentlyInPark == true);
            for (int f = 0; f < 3000 && ParkManager.currentPark?.IsCurrentlyInPark != true; f += 30) GameStart.Run(30);
            Assert.True(ParkManager.currentPark.IsCurrentlyInPark);
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
        }
    }
}
