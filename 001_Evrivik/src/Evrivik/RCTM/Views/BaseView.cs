/*
 * Base for views run by the view manager. It holds the id the manager assigns and ties the back
 * button to the view's lifetime. Entering sets the handler to OnBackButtonPressedAction and
 * subscribes it to InputSystem's static event. Leaving or losing focus unsubscribes it, and
 * gaining focus subscribes it again. A flag stops the handler from being added or removed twice. A
 * back press reaches OnBackButtonPressedCallBack only when the main canvas is active, the boarding
 * view is not active, and the tutorial state allows it.
 */
using System;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;

namespace Evrivik.RCTM.Views
{
	public class BaseView : MonoBehaviour, IView
	{
		private IComparable _viewID;

		protected InputSystem.BackButtonPressedHandler onBackButtonPressed;

		/// <summary>
		/// Tracks whether onBackButtonPressed is currently subscribed, so repeated register or
		/// unregister calls have no further effect.
		/// </summary>
		private bool backButtonRegistered = false;

		public IComparable viewID
		{
			get { return _viewID; }
		}

		protected InputSystem.BackButtonPressedHandler OnBackButtonPressed
		{
			get
			{
				return onBackButtonPressed;
			}
			set
			{
				// The old delegate is unsubscribed before it is replaced, so it does not stay
				// attached to the static event.
				UnregisterBackButtonAction();
				onBackButtonPressed = value;
				RegisterBackButtonAction();
			}
		}

		protected void RegisterBackButtonAction()
		{
			if (onBackButtonPressed != null && !backButtonRegistered)
			{
				backButtonRegistered = true;
				InputSystem.onBackButtonPressed += onBackButtonPressed;
			}
		}

		protected void UnregisterBackButtonAction()
		{
			if (onBackButtonPressed != null && backButtonRegistered)
			{
				backButtonRegistered = false;
				InputSystem.onBackButtonPressed -= onBackButtonPressed;
			}
		}

		public virtual void DestroyView()
		{
		}

		public void SetViewID(IComparable viewID)
		{
			_viewID = viewID;
		}

		public virtual void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = OnBackButtonPressedAction;
			onInComplete();
		}

		public virtual void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			UnregisterBackButtonAction();
			onOutComplete();
		}

		public virtual void UpdateView(System.Object data)
		{
		}

		public virtual void ViewLostFocus()
		{
			UnregisterBackButtonAction();
		}

		public virtual void ViewGainedFocus()
		{
			RegisterBackButtonAction();
		}

		public virtual void OnBackButtonPressedAction()
		{
			Canvas currentCanvas = ViewManager.Instance.GetMainCanvas();

			if (currentCanvas == null || !currentCanvas.gameObject.activeSelf)
			{
				return;
			}

			TutorialView tutorialView = null;

			if (TutorialManager.Instance.IsInSequence)
			{
				tutorialView = ViewManager.Instance.GetActiveView<TutorialView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.TutorialView);
			}

			// Passes when no tutorial sequence is running, or when the tutorial view was found
			// with its HUD inactive and no fade in progress.
			if (TutorialManager.Instance != null &&
				(!TutorialManager.Instance.IsInSequence ||
				(tutorialView != null &&
				tutorialView.IsHudActive == false &&
				ViewManager.Instance.IsFading() == false)))
			{
				if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.BoardingView))
				{
					OnBackButtonPressedCallBack();
				}
			}
		}

		/// <summary>
		/// Empty by default. Subclasses override it to react to an accepted back press.
		/// </summary>
		public virtual void OnBackButtonPressedCallBack() { }
	}
}
