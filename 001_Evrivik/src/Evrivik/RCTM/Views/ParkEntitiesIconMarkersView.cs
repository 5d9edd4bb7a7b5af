/*
 * Connects this view's lifecycle to the two icon-marker managers. Opening hands both managers this
 * view's GameObject, and closing notifies both. UpdateView forwards icon filters to the
 * park-entity manager only.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
	public class ParkEntitiesIconMarkersView : BaseView
	{
		/// <summary>
		/// UpdateView receives arrays of these values, which are passed to the marker manager as
		/// the filters to show.
		/// </summary>
		public enum IconMarkerTypeFilter
		{
			ShowBroken,
			ShowDisconnected,
			ShowCollect,
			ShowNotOpen,
			ShowGift,
			ShowNewFrame,
			ShowCollectAll,
			ShowMiniGame,
			ShowFireworksShow,
			ShowHearts
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			ParkEntitiesIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewOpened(gameObject);
			ParkExpansionIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewOpened(gameObject);
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			ParkEntitiesIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewClosed();
			ParkExpansionIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewClosed();
			base.TransitionOut(onOutComplete);
		}

		/// <summary>
		/// An array is forwarded as is and null is forwarded as null. Any other data is ignored.
		/// </summary>
		public override void UpdateView(object data)
		{
			if (data is IconMarkerTypeFilter[])
			{
				ParkEntitiesIconMarkerManager.Instance.UpdateShowIconFilters((IconMarkerTypeFilter[])data);
			}
			else if (data == null)
			{
				ParkEntitiesIconMarkerManager.Instance.UpdateShowIconFilters(null);
			}
		}
	}
}
