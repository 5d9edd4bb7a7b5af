using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Core.AI;
using AINode = Evrivik.RCTM.Core.AI.Node;

namespace Copper.Utils
{
	/// <summary>
	/// A* over the park grid: neighbour links and their step costs, blocked nodes skipped, the
	/// straight distance as the estimate.
	/// </summary>
	public class Pathfinder
	{
		/// <summary>Nodes expanded per frame by OptimizedAStar (a number chosen here: the code gives none).</summary>
		private const int NodesPerFrame = 200;

		private class Step
		{
			public GridNode node;
			public Step parent;
			public int cost;
			public float estimate;
		}

		public bool AreNodesConnectedUsingAStar(GridNode origin, GridNode destination)
		{
			Search search = new Search(origin, destination);
			while (search.Next())
			{
			}
			return search.found != null;
		}

		/// <summary>
		/// Searches over several frames, then calls onFinished with success, the path from origin
		/// to destination and its cost. A failed search hands over the path to the node that came
		/// closest.
		/// </summary>
		public IEnumerator OptimizedAStar(GridNode origin, GridNode destination, Action<bool, List<AINode>, int> onFinished)
		{
			Search search = new Search(origin, destination);
			int expanded = 0;
			while (search.Next())
			{
				if (++expanded % NodesPerFrame == 0)
				{
					yield return null;
				}
			}
			Step end = search.found ?? search.closest;
			List<AINode> path = new List<AINode>();
			for (Step step = end; step != null; step = step.parent)
			{
				path.Insert(0, step.node);
			}
			if (onFinished != null)
			{
				onFinished(search.found != null, path, end != null ? end.cost : 0);
			}
		}

		private class Search
		{
			private readonly GridNode destination;
			private readonly List<Step> open = new List<Step>();
			private readonly Dictionary<GridNode, Step> seen = new Dictionary<GridNode, Step>();
			private readonly HashSet<GridNode> closed = new HashSet<GridNode>();
			public Step found;
			public Step closest;

			public Search(GridNode origin, GridNode destination)
			{
				this.destination = destination;
				if (origin == null || destination == null)
				{
					return;
				}
				Step start = new Step { node = origin, estimate = origin.GetDistance(destination) };
				open.Add(start);
				seen[origin] = start;
				closest = start;
			}

			/// <summary>
			/// Expands one node; false once the search is over.
			/// </summary>
			public bool Next()
			{
				if (found != null || open.Count == 0)
				{
					return false;
				}
				int best = 0;
				for (int i = 1; i < open.Count; i++)
				{
					if (open[i].cost + open[i].estimate < open[best].cost + open[best].estimate)
					{
						best = i;
					}
				}
				Step current = open[best];
				open.RemoveAt(best);
				closed.Add(current.node);
				if (current.estimate < closest.estimate)
				{
					closest = current;
				}
				if (current.node == destination)
				{
					found = current;
					return false;
				}
				for (int i = 0; i < current.node.neighbors.Count; i++)
				{
					GridNode next = current.node.neighbors[i];
					if (next == null || closed.Contains(next) || (next.IsBlocked() && next != destination))
					{
						continue;
					}
					int cost = current.cost + current.node.neighborCosts[i];
					Step known;
					if (seen.TryGetValue(next, out known))
					{
						if (cost < known.cost)
						{
							known.cost = cost;
							known.parent = current;
						}
						continue;
					}
					Step step = new Step { node = next, parent = current, cost = cost, estimate = next.GetDistance(destination) };
					seen[next] = step;
					open.Add(step);
				}
				return true;
			}
		}
	}
}
