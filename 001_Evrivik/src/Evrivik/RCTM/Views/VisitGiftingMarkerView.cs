/*
 * Opening this view registers its game object with the icon-marker manager, refreshes the
 * manager's filters, hides the entrance marker and repositions markers. Closing it tells the
 * manager the view closed. Both do the manager work before running the base transition.
 */
using Copper.Module.ViewManagerSystem;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    public class VisitGiftingMarkerView : BaseView
    {
        public override void TransitionIn(ViewTransitionComplete onInComplete = null)
        {
            var parkEntitiesIconMarkerManager = ParkEntitiesIconMarkerManager.Instance;
            parkEntitiesIconMarkerManager.OnParkEntitiesIconMarkersViewOpened(gameObject);
            parkEntitiesIconMarkerManager.UpdateShowIconFilters();
            parkEntitiesIconMarkerManager.HideEntranceIconMarker();
            parkEntitiesIconMarkerManager.UpdateParkEntitiesIconMarkerPosition();
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete = null)
        {
            var parkEntitiesIconMarkerManager = ParkEntitiesIconMarkerManager.Instance;
            parkEntitiesIconMarkerManager.OnParkEntitiesIconMarkersViewClosed();
            base.TransitionOut(onOutComplete);
        }
           
    }   
}
