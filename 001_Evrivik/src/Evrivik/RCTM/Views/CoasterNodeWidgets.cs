/*
 * Screen-space widget set that follows a coaster node. Each frame, Update projects the followed
 * node's world position through the main camera and moves this object there. The hit tests compare
 * a screen point against the rectangles of the move, twist and height widgets. SetMode chooses
 * which of the twist and rotate widgets are shown.
 */
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
	public class CoasterNodeWidgets : MonoBehaviour
	{
		public enum Mode
		{
			NodeEditing,
			InsertEditing
		}

		protected GameObject nodeToFollow;

		[SerializeField]
		private RectTransform twistWidget;

		[SerializeField]
		private RectTransform moveWidget;

		[SerializeField]
		private RectTransform heightWidget;

		[SerializeField]
		private RectTransform rotateWidget;

		private CoasterNodeWidgets.Mode mode;

		public void Awake()
		{
			this.nodeToFollow = null;
			this.mode = CoasterNodeWidgets.Mode.NodeEditing;
		}

		public void SetNodeToFollow(GameObject node)
		{
			this.nodeToFollow = node;
		}

		public void Update()
		{
			// Skipped when no node is set or no enabled camera is tagged MainCamera.
			if (this.nodeToFollow != null && Camera.main != null)
			{
				Vector3 position = Camera.main.WorldToScreenPoint(this.nodeToFollow.transform.position);
				// The z from WorldToScreenPoint is depth from the camera; it is zeroed so only the
				// screen x and y place the widget.
				position.z = 0f;
				base.transform.position = position;
			}
		}

		public bool IsMoveButtonPressed(Vector2 position)
		{
			Vector3 position2 = this.moveWidget.gameObject.transform.position;
			Vector2 a = new Vector2(position2.x, position2.y);
			Vector2 vector = position - a;
			// The transform position is treated as the centre, and a point hits when its offset is
			// strictly under half the width and half the height. For example, with the widget at
			// (100,200), width 80 and height 40, the point (130,215) hits, because 30<40 and
			// 15<20; the point (140,200) misses, because 40 is not less than 40.
			return Mathf.Abs(vector.x) < this.moveWidget.GetWidth() / 2f && Mathf.Abs(vector.y) < this.moveWidget.GetHeight() / 2f;
		}

		public bool IsTwistButtonPressed(Vector2 position)
		{
			Vector3 position2 = this.twistWidget.gameObject.transform.position;
			Vector2 a = new Vector2(position2.x, position2.y);
			Vector2 vector = position - a;
			return Mathf.Abs(vector.x) < this.twistWidget.GetWidth() / 2f && Mathf.Abs(vector.y) < this.twistWidget.GetHeight() / 2f;
		}

		public bool IsHeightButtonPressed(Vector2 position)
		{
			Vector3 position2 = this.heightWidget.gameObject.transform.position;
			Vector2 a = new Vector2(position2.x, position2.y);
			Vector2 vector = position - a;
			return Mathf.Abs(vector.x) < this.heightWidget.GetWidth() / 2f && Mathf.Abs(vector.y) < this.heightWidget.GetHeight() / 2f;
		}

		public void SetMode(CoasterNodeWidgets.Mode newMode, CoasterTypeEnum coasterType)
		{
			this.mode = newMode;
			if (this.mode == CoasterNodeWidgets.Mode.NodeEditing)
			{
				// In node editing, the twist widget is hidden while a water park is playing, and
				// the rotate widget is always hidden.
				this.twistWidget.gameObject.SetActive(!SystemManager.IsPlayingWaterPark());
				this.rotateWidget.gameObject.SetActive(false);
			}
			else if (this.mode == CoasterNodeWidgets.Mode.InsertEditing)
			{
				this.twistWidget.gameObject.SetActive(false);
				this.rotateWidget.gameObject.SetActive(true);
			}
		}
	}
}
