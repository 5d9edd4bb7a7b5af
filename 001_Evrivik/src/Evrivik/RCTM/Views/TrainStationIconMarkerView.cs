/*
 * Ties this view's lifecycle to LandmarksIconMarkerManager. On opening it passes the view's
 * GameObject to the manager before the base transition runs, and on closing it notifies the
 * manager before the base transition-out.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;

namespace Evrivik.RCTM.Views
{
    public class TrainStationIconMarkerView : BaseView
    {
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            LandmarksIconMarkerManager.Instance.OnTrainStationIconMarkersViewOpened(gameObject);
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            LandmarksIconMarkerManager.Instance.OnTrainStationIconMarkersViewClosed();
            base.TransitionOut(onOutComplete);
        }
    }
}
