/*
 * Links this view to PeepsThoughtsDisplayManager. Enabling it passes the manager this GameObject
 * and subscribes to taps, which are forwarded to the manager. Disabling it notifies the manager
 * and unsubscribes, so handlers do not pile up across enable cycles.
 */
using Copper.Module.ViewManagerSystem;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    #region Restricted
    public class ThoughtBubblesView : BaseView
    {
        public ThoughtBubblesView()
        { }

        public void OnEnable()
        {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewOpened(gameObject);

            InputSystem.onTap += OnTapHandler;
        }

        public void OnDisable()
        {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewClosed();

            InputSystem.onTap -= OnTapHandler;
        }

        private void OnTapHandler(Vector2 tapPosition)
        {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        }
    }
    #endregion
}
