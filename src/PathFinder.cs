/*
 * Breadth-first search over a tile grid with four-direction moves, so the returned path has the
 * fewest steps and includes both ends. Null means the target is off the grid, not walkable or
 * unreachable.
 */
using System.Collections.Generic;

public class PathFinder
{
	private static readonly Point[] steps = new Point[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) };
	private Tile[,] tiles;

	public PathFinder(Tile[,] tiles)
	{
		this.tiles = tiles;
	}

	private bool IsWalkable(Point p)
	{
		if(p.x < 0 || p.y < 0 || p.x >= tiles.GetLength(0) || p.y >= tiles.GetLength(1))
		{
			return false;
		}
		Tile tile = tiles[p.x, p.y];
		return tile != null && tile.walkable;
	}

	public Point[] FindPath(Point from, Point to)
	{
		if(from == null || to == null || !IsWalkable(to))
		{
			return null;
		}
		Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
		Queue<Point> open = new Queue<Point>();
		// cameFrom doubles as the visited set, and the null entry ends the walk back at the start.
		// The start itself is never checked for walkability.
		cameFrom[from] = null;
		open.Enqueue(from);
		while(open.Count > 0)
		{
			Point current = open.Dequeue();
			if(current == to)
			{
				List<Point> path = new List<Point>();
				// From (0,0) to (2,0) on open tiles this collects (2,0),(1,0),(0,0), which is
				// reversed below. When from equals to, the path is a single point.
				for(Point p = current; p != null; p = cameFrom[p])
				{
					path.Add(p);
				}
				path.Reverse();
				return path.ToArray();
			}
			foreach(Point step in steps)
			{
				Point next = current + step;
				if(IsWalkable(next) && !cameFrom.ContainsKey(next))
				{
					cameFrom[next] = current;
					open.Enqueue(next);
				}
			}
		}
		return null;
	}
}
