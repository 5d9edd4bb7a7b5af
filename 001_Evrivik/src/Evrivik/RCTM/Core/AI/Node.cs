using UnityEngine;

namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// A node of the path finding graph: open to walkers or blocked.
	/// </summary>
	public abstract class Node
	{
		public enum NodeStatus
		{
			Open,
			Blocked
		}

		public NodeStatus status = NodeStatus.Open;

		public NodeStatus Status
		{
			get { return status; }
			set { status = value; }
		}

		public bool IsBlocked()
		{
			return status == NodeStatus.Blocked;
		}

		/// <summary>
		/// Where a walker stands on this node, in world space.
		/// </summary>
		public abstract Vector3 Get3DPosition();
	}
}
