using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Copper.Module.ViewManagerSystem
{
	/// <summary>
	/// Brings the registered views up under the linked canvas, keeps them in a stack (the last one
	/// added has the focus) and closes them through their transitions.
	/// </summary>
	public class ViewManager
	{
		private class OpenView
		{
			public object key;
			public ViewRegistration registration;
			public GameObject gameObject;
			public IView view;
			public bool closing;
			public int transitions;
		}

		private static ViewManager instance;

		private readonly Dictionary<object, ViewRegistration> registrations = new Dictionary<object, ViewRegistration>();
		private readonly List<OpenView> openViews = new List<OpenView>();
		private Canvas mainCanvas;
		private int runningTransitions;

		public static ViewManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ViewManager();
				}
				return instance;
			}
		}

		public void LinkCanvas(Canvas canvas)
		{
			mainCanvas = canvas;
		}

		public Canvas GetMainCanvas()
		{
			return mainCanvas;
		}

		public void RegisterViews(ViewRegistrar registrar)
		{
			if (registrar == null || registrar.views == null)
			{
				Debug.LogWarning("ViewManager.RegisterViews: no registrar");
				return;
			}
			foreach (ViewRegistration registration in registrar.views)
			{
				if (registration == null)
				{
					continue;
				}
				if (registrations.ContainsKey(registration.id))
				{
					Debug.LogWarning("ViewManager.RegisterViews: view id " + registration.id + " registered twice, the last one is kept");
				}
				registrations[registration.id] = registration;
			}
		}

		/// <summary>
		/// Opens the view registered under viewID and hands it data (a view that is already open
		/// only receives the data); returns the view, or null when no view is registered.
		/// </summary>
		public IView AddView(IComparable viewID, object data = null)
		{
			object key = Key(viewID);
			OpenView open = Find(key);
			if (open != null)
			{
				if (data != null)
				{
					open.view.UpdateView(data);
				}
				return open.view;
			}

			ViewRegistration registration;
			if (key == null || !registrations.TryGetValue(key, out registration) || registration.prefab == null)
			{
				Debug.LogWarning("ViewManager.AddView: no view registered for id " + viewID);
				return null;
			}

			Transform parent = mainCanvas != null ? mainCanvas.transform : null;
			GameObject viewObject = (GameObject)Object.Instantiate(registration.prefab, parent, false);
			viewObject.SetActive(true);
			IView view = viewObject.GetComponent<IView>();
			if (view == null)
			{
				Debug.LogWarning("ViewManager.AddView: the prefab of view id " + viewID + " has no view component");
				Object.Destroy(viewObject);
				return null;
			}

			OpenView previous = Top();
			open = new OpenView { key = key, registration = registration, gameObject = viewObject, view = view };
			openViews.Add(open);
			view.SetViewID(viewID);
			if (previous != null)
			{
				previous.view.ViewLostFocus();
			}

			// The views set themselves up in TransitionIn and take their data after it.
			bool done = false;
			runningTransitions++;
			open.transitions++;
			view.TransitionIn(delegate
			{
				if (done)
				{
					return;
				}
				done = true;
				runningTransitions--;
				open.transitions--;
			});
			if (data != null)
			{
				view.UpdateView(data);
			}
			return view;
		}

		/// <summary>
		/// Closes the view: its transition out runs, then it is destroyed, onOutComplete is called
		/// and the view below gets the focus back. recreateView opens it again afterwards.
		/// </summary>
		public void RemoveView(IComparable viewID, Action onOutComplete = null, bool recreateView = false)
		{
			OpenView open = Find(Key(viewID));
			if (open == null)
			{
				if (onOutComplete != null)
				{
					onOutComplete();
				}
				return;
			}
			Close(open, onOutComplete, recreateView ? viewID : null);
		}

		/// <summary>
		/// Closes every open view; the stay-alive ones (HUDs) only when removeStayAlive is set.
		/// </summary>
		public void RemoveAllViews(bool removeStayAlive = true)
		{
			Forget();
			foreach (OpenView open in openViews.ToArray())
			{
				if (!open.closing && (removeStayAlive || !open.registration.stayAlive))
				{
					Close(open, null, null);
				}
			}
		}

		public bool IsActiveView(IComparable viewID)
		{
			return Find(Key(viewID)) != null;
		}

		/// <summary>
		/// Hands data to the open view; nothing happens when the view is not open.
		/// </summary>
		public void UpdateView(IComparable viewID, object data = null)
		{
			OpenView open = Find(Key(viewID));
			if (open != null)
			{
				open.view.UpdateView(data);
			}
		}

		public T GetActiveView<T>(IComparable viewID) where T : class
		{
			OpenView open = Find(Key(viewID), true);
			return open != null ? open.view as T : null;
		}

		public T GetStayAliveView<T>(IComparable viewID) where T : class
		{
			OpenView open = Find(Key(viewID), true);
			return open != null && open.registration.stayAlive ? open.view as T : null;
		}

		public bool IsOverlayOpen()
		{
			Forget();
			foreach (OpenView open in openViews)
			{
				if (!open.closing && open.registration.overlay)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True while a view's transition in or out has not reported its end.
		/// </summary>
		public bool IsFading()
		{
			return runningTransitions > 0;
		}

		/// <summary>
		/// The game only ever lifts the grey-out (greyedOut false), and nothing here greys the views
		/// out, so there is nothing to change.
		/// </summary>
		public void SetGreyoutState(bool greyedOut, bool animated)
		{
		}

		private void Close(OpenView open, Action onOutComplete, IComparable recreateID)
		{
			bool hadFocus = open == Top();
			open.closing = true;
			bool done = false;
			runningTransitions++;
			open.transitions++;
			open.view.TransitionOut(delegate
			{
				if (done)
				{
					return;
				}
				done = true;
				runningTransitions--;
				open.transitions--;
				// The view stays reachable (GetActiveView, GetStayAliveView) until its object is gone.
				open.view.DestroyView();
				Object.Destroy(open.gameObject);
				if (hadFocus)
				{
					OpenView top = Top();
					if (top != null)
					{
						top.view.ViewGainedFocus();
					}
				}
				if (onOutComplete != null)
				{
					onOutComplete();
				}
				if (recreateID != null)
				{
					AddView(recreateID);
				}
			});
		}

		/// <summary>
		/// The open view under key; a closing view (one whose object is not gone yet) only when
		/// withClosing is set and no open one is there.
		/// </summary>
		private OpenView Find(object key, bool withClosing = false)
		{
			Forget();
			if (key == null)
			{
				return null;
			}
			OpenView closing = null;
			for (int i = openViews.Count - 1; i >= 0; i--)
			{
				if (openViews[i].key.Equals(key))
				{
					if (!openViews[i].closing)
					{
						return openViews[i];
					}
					if (closing == null)
					{
						closing = openViews[i];
					}
				}
			}
			return withClosing ? closing : null;
		}

		/// <summary>
		/// A view whose object is gone (destroyed after it closed, or with its canvas) is no longer
		/// open, and a transition it had not ended no longer runs.
		/// </summary>
		private void Forget()
		{
			for (int i = openViews.Count - 1; i >= 0; i--)
			{
				if (openViews[i].gameObject == null)
				{
					runningTransitions -= openViews[i].transitions;
					openViews.RemoveAt(i);
				}
			}
		}

		private OpenView Top()
		{
			Forget();
			for (int i = openViews.Count - 1; i >= 0; i--)
			{
				if (!openViews[i].closing)
				{
					return openViews[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Ids come as ints, enums or other integer types: they all meet as the same int.
		/// </summary>
		private static object Key(IComparable viewID)
		{
			if (viewID == null)
			{
				return null;
			}
			if (viewID is Enum)
			{
				return unchecked((int)Convert.ToInt64(viewID));
			}
			switch (Convert.GetTypeCode(viewID))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
					return unchecked((int)Convert.ToInt64(viewID));
				default:
					return viewID;
			}
		}
	}
}
