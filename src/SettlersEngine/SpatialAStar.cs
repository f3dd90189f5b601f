using System;
using System.Collections.Generic;

namespace SettlersEngine
{
	/// <summary>
	/// A* path finding over a 2D grid of nodes [x, y]; a node is passable when it is walkable for the
	/// given context. Steps go to the four neighbours; subclasses give the costs.
	/// </summary>
	public abstract class SpatialAStar<TPathNode, TUserContext> where TPathNode : IPathNode<TUserContext>
	{
		public class PathNode
		{
			public int X;
			public int Y;
			public TPathNode UserContext;
		}

		private PathNode[,] nodes;
		private static readonly int[] stepX = { 1, -1, 0, 0 };
		private static readonly int[] stepY = { 0, 0, 1, -1 };

		public SpatialAStar(TPathNode[,] inGrid)
		{
			nodes = new PathNode[inGrid.GetLength(0), inGrid.GetLength(1)];
			for (int x = 0; x < inGrid.GetLength(0); x++)
				for (int y = 0; y < inGrid.GetLength(1); y++)
					nodes[x, y] = new PathNode() { X = x, Y = y, UserContext = inGrid[x, y] };
		}

		protected abstract double Heuristic(PathNode inStart, PathNode inEnd);

		protected abstract double NeighborDistance(PathNode inStart, PathNode inEnd);

		/// <summary>
		/// The nodes from start to end, both included, or null when no walkable path joins them.
		/// </summary>
		public LinkedList<TPathNode> Search(int startX, int startY, int endX, int endY, TUserContext inContext)
		{
			PathNode start = nodes[startX, startY];
			PathNode end = nodes[endX, endY];
			Dictionary<PathNode, double> cost = new Dictionary<PathNode, double>();
			Dictionary<PathNode, PathNode> cameFrom = new Dictionary<PathNode, PathNode>();
			HashSet<PathNode> closed = new HashSet<PathNode>();
			PriorityQueue<PathNode, double> open = new PriorityQueue<PathNode, double>();

			cost[start] = 0;
			open.Enqueue(start, Heuristic(start, end));
			PathNode current;
			double priority;
			while (open.TryDequeue(out current, out priority))
			{
				if (current == end)
				{
					LinkedList<TPathNode> path = new LinkedList<TPathNode>();
					for (PathNode node = end; node != start; node = cameFrom[node])
						path.AddFirst(node.UserContext);
					path.AddFirst(start.UserContext);
					return path;
				}
				if (!closed.Add(current))
					continue;

				for (int i = 0; i < 4; i++)
				{
					int x = current.X + stepX[i], y = current.Y + stepY[i];
					if (x < 0 || y < 0 || x >= nodes.GetLength(0) || y >= nodes.GetLength(1))
						continue;
					PathNode next = nodes[x, y];
					if (closed.Contains(next) || !next.UserContext.IsWalkable(inContext))
						continue;
					double nextCost = cost[current] + NeighborDistance(current, next);
					double known;
					if (cost.TryGetValue(next, out known) && known <= nextCost)
						continue;
					cost[next] = nextCost;
					cameFrom[next] = current;
					open.Enqueue(next, nextCost + Heuristic(next, end));
				}
			}
			return null;
		}
	}
}
