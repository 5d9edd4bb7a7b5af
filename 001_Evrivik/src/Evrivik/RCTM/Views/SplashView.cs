/*
 * Shows the splash screen for about one second, then removes itself. TransitionIn starts a
 * stopwatch and a coroutine that checks the elapsed time once per frame and asks the view manager
 * to remove this view after 1000 ms. TransitionOut then unloads the two logo sprites and the
 * background sprite and discards the stopwatch.
 */
using System.Collections;
using System.Diagnostics;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class SplashView : BaseView
    {
        private const float SPLASH_TIMEOUT_MILLISECONDS = 1000f;

        [SerializeField]
        private Image logo1 = null;

        [SerializeField]
        private Image logo2 = null;

        [SerializeField]
        private Image bg = null;

        private Stopwatch splashStopwatch;

        #region View adding/removing
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            splashStopwatch = new Stopwatch();
            splashStopwatch.Start();

            CoroutineRunner.RunCoroutine(CloseSplashOnTimeout());

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            UnityEngine.Resources.UnloadAsset(logo1.sprite);
            UnityEngine.Resources.UnloadAsset(logo2.sprite);
            UnityEngine.Resources.UnloadAsset(bg.sprite);

            splashStopwatch.Stop();
            splashStopwatch = null;

            base.TransitionOut(onOutComplete);
        }
        #endregion

        /// <summary>
        /// Yielding null waits one frame between checks, so the removal happens on the first frame
        /// at or after 1000 ms, not at exactly 1000 ms.
        /// </summary>
        private IEnumerator CloseSplashOnTimeout()
        {
            while (splashStopwatch.ElapsedMilliseconds < SPLASH_TIMEOUT_MILLISECONDS)
            {
                yield return null;
            }

            ViewManager.Instance.RemoveView(viewID);
        }
    }
}
