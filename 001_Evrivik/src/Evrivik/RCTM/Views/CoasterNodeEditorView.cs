/*
 * Hosts the coaster node-editing widgets inside the node editor view. Commands arrive as
 * CoasterNodeEditorData through UpdateView, which reparents a widget object under this view and
 * caches its CoasterNodeWidgets component, detaches it, or shows and hides it. The static helpers
 * build such commands and send them through the ViewManager only when NODE_EDITOR is the active
 * view. Leaving the view detaches every child first, so the widget object is unparented before the
 * base transition runs.
 */
using Copper;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
	public class CoasterNodeEditorView : BaseView
	{
		private CoasterNodeWidgets nodeWidgets;

		public override void UpdateView(object data)
		{
			if (data is CoasterNodeEditorView.CoasterNodeEditorData)
			{
				CoasterNodeEditorView.CoasterNodeEditorData coasterNodeEditorData = data as CoasterNodeEditorView.CoasterNodeEditorData;
				switch (coasterNodeEditorData.updateType)
				{
				case CoasterNodeEditorView.CoasterNodeEditorUpdateType.AttachNodeWidgets:
					// SetParent with its default worldPositionStays of true keeps the widget's
					// world position.
					coasterNodeEditorData.widgets.transform.SetParent(base.transform);
					this.nodeWidgets = coasterNodeEditorData.widgets.GetComponent<CoasterNodeWidgets>();
					break;
				case CoasterNodeEditorView.CoasterNodeEditorUpdateType.DetachNodeWidgets:
					// DetachChildren unparents every child of this view, not just the widget
					// object.
					base.transform.DetachChildren();
					this.nodeWidgets = null;
					break;
				case CoasterNodeEditorView.CoasterNodeEditorUpdateType.TurnOnNodeWidgets:
					// Turn-on and turn-off commands are ignored when no widgets are attached.
					if (this.nodeWidgets != null)
					{
						this.nodeWidgets.gameObject.SetActive(true);
					}
					break;
				case CoasterNodeEditorView.CoasterNodeEditorUpdateType.TurnOffNodeWidgets:
					if (this.nodeWidgets != null)
					{
						this.nodeWidgets.gameObject.SetActive(false);
					}
					break;
				}
				// After any node-editor command, the "SetCoaster" tutorial event is sent while the
				// first listed sequence is completed and the other two are not.
				if (TutorialManager.Instance.IsSequenceCompleted(8002) && !TutorialManager.Instance.IsSequenceCompleted(80022) && !TutorialManager.Instance.IsSequenceCompleted(8003))
				{
					EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "SetCoaster");
				}
			}
			// The base UpdateView receives every data object, including commands already handled
			// above.
			base.UpdateView(data);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			base.transform.DetachChildren();
			base.TransitionOut(onOutComplete);
		}

		/// <summary>
		/// Does nothing when the node editor is not the active view.
		/// </summary>
		public static void TurnOffNodeWidgets()
		{
			if (ViewManager.Instance.IsActiveView(ViewEnum.NODE_EDITOR))
			{
				CoasterNodeEditorView.CoasterNodeEditorData coasterNodeEditorData = new CoasterNodeEditorView.CoasterNodeEditorData();
				coasterNodeEditorData.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.TurnOffNodeWidgets;
				ViewManager.Instance.UpdateView(ViewEnum.NODE_EDITOR, coasterNodeEditorData);
			}
		}

		public static void TurnOnNodeWidgets()
		{
			if (ViewManager.Instance.IsActiveView(ViewEnum.NODE_EDITOR))
			{
				CoasterNodeEditorView.CoasterNodeEditorData coasterNodeEditorData = new CoasterNodeEditorView.CoasterNodeEditorData();
				coasterNodeEditorData.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.TurnOnNodeWidgets;
				ViewManager.Instance.UpdateView(ViewEnum.NODE_EDITOR, coasterNodeEditorData);
			}
		}

		public enum CoasterNodeEditorUpdateType
		{
			AttachNodeWidgets,
			DetachNodeWidgets,
			TurnOffNodeWidgets,
			TurnOnNodeWidgets
		}

		public class CoasterNodeEditorData
		{
			public CoasterNodeEditorView.CoasterNodeEditorUpdateType updateType;

			public GameObject widgets;

			public float value;
		}
	}
}
