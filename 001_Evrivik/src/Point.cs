/*
 * Value type for grid coordinates, with component-wise addition and equality on both fields.
 */
using System;

/// <summary>
/// A cell position or size on the park grid.
/// </summary>
[Serializable]
public struct Point
{
	public int x;
	public int y;

	public static readonly Point zero = new Point(0, 0);

	public Point(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static Point operator +(Point a, Point b)
	{
		return new Point(a.x + b.x, a.y + b.y);
	}

	public static bool operator ==(Point a, Point b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(Point a, Point b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is Point && this == (Point)obj;
	}

	public override int GetHashCode()
	{
		// Mixes x with y so that swapped pairs differ: (1, 2) gives 397 ^ 2 = 399, while (2, 1)
		// gives 794 ^ 1 = 795.
		return x * 397 ^ y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
