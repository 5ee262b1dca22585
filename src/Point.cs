/*
 * Mutable integer grid coordinate with value equality, so separate instances with the same x and y
 * match as dictionary keys, which PathFinder relies on.
 */
using UnityEngine;

[System.Serializable]
public class Point
{
	public int x;
	public int y;

	public Point()
	{
	}

	public Point(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public float length
	{
		// (3,4) gives sqrLength 25 and length 5.
		get { return Mathf.Sqrt(sqrLength); }
	}

	public int sqrLength
	{
		get { return x * x + y * y; }
	}

	public static Point operator +(Point a, Point b)
	{
		return new Point(a.x + b.x, a.y + b.y);
	}

	public static Point operator -(Point a, Point b)
	{
		return new Point(a.x - b.x, a.y - b.y);
	}

	public static bool operator ==(Point a, Point b)
	{
		if(ReferenceEquals(a, b))
		{
			return true;
		}
		if(ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(Point a, Point b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as Point);
	}

	public override int GetHashCode()
	{
		// Equal points get equal hashes. Changing x or y on a point that is already used as a key
		// breaks lookups.
		return x * 7919 + y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
