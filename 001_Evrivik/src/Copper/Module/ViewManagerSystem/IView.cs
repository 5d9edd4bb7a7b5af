using System;

namespace Copper.Module.ViewManagerSystem
{
	/// <summary>
	/// Called by the view manager when a view has finished its transition in or out.
	/// </summary>
	public delegate void ViewTransitionComplete();

	/// <summary>
	/// The entry points the view manager calls on a view (BaseView implements them).
	/// </summary>
	public interface IView
	{
		void SetViewID(IComparable viewID);
		void UpdateView(object data);
		void TransitionIn(ViewTransitionComplete onInComplete);
		void TransitionOut(ViewTransitionComplete onOutComplete);
		void ViewLostFocus();
		void ViewGainedFocus();
		void DestroyView();
	}
}
