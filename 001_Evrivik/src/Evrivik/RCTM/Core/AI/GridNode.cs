using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// A square node of the park grid: its centre in world units (x and z on the ground),
	/// its index in the grid, and its neighbours by connection name ("North", "South", ...) with the
	/// cost of the step to each.
	/// </summary>
	public class GridNode : Node
	{
		public Point position;
		public Point index;

		public readonly List<GridNode> neighbors = new List<GridNode>();
		public readonly List<int> neighborCosts = new List<int>();
		private readonly Dictionary<string, GridNode> connections = new Dictionary<string, GridNode>();

		public GridNode(Point position, Point dimension, Point index)
		{
			this.position = position;
			this.index = index;
		}

		/// <summary>
		/// Links the neighbour one way; adding the same connection name again replaces it.
		/// </summary>
		public void AddNeighbor(GridNode neighbor, int cost, string connectionName)
		{
			GridNode previous;
			if (connections.TryGetValue(connectionName, out previous))
			{
				int previousIndex = neighbors.IndexOf(previous);
				neighbors.RemoveAt(previousIndex);
				neighborCosts.RemoveAt(previousIndex);
			}
			connections[connectionName] = neighbor;
			neighbors.Add(neighbor);
			neighborCosts.Add(cost);
		}

		/// <summary>
		/// The neighbour linked under that name, or null.
		/// </summary>
		public GridNode GetNeighborAtConnection(string connectionName)
		{
			GridNode neighbor;
			connections.TryGetValue(connectionName, out neighbor);
			return neighbor;
		}

		public Point Get2DPosition()
		{
			return position;
		}

		public override Vector3 Get3DPosition()
		{
			return new Vector3(position.x, 0f, position.y);
		}

		/// <summary>
		/// Where a walker enters the node: its centre on the ground.
		/// </summary>
		public Vector3 GetEntrancePosition()
		{
			return Get3DPosition();
		}

		/// <summary>
		/// Distance between the two centres, in world units.
		/// </summary>
		public float GetDistance(GridNode other)
		{
			return Mathf.Sqrt(GetSqrDistance(other));
		}

		public int GetSqrDistance(GridNode other)
		{
			int dx = position.x - other.position.x;
			int dy = position.y - other.position.y;
			return dx * dx + dy * dy;
		}
	}
}
