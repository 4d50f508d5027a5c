/*
 * A grid coordinate held as two shorts, with value equality, arithmetic, and implicit conversion
 * from Unity vectors. Float components are truncated when they become cells. The nested comparer
 * repeats the struct's own equality and hash, so hashed collections give the same results through
 * either path.
 */
using UnityEngine;
using System.Collections.Generic;

public struct Cell
{
	public short x;
	public short y;

	public Cell(short x, short y)
	{
		this.x = x;
		this.y = y;
	}

	public Cell(int x, int y)
	{
		this.x = (short)x;
		this.y = (short)y;
	}

	/// <summary>
	/// Casting float to short truncates toward zero, so (1.9, -1.9) becomes (1, -1).
	/// </summary>
	public Cell(Vector2 v)
	{
		x = (short)v.x;
		y = (short)v.y;
	}

	public override string ToString()
	{
		return $"({x}, {y})";
	}

	public override int GetHashCode()
	{
		// Equal cells always get equal hashes because the hash depends only on x and y.
		return (x.GetHashCode() * 7 + y.GetHashCode() * 13).GetHashCode();
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		if (obj.GetType() != GetType())
		{
			return false;
		}
		Cell cell = (Cell)obj;
		return cell.x == x && cell.y == y;
	}

	public static bool operator ==(Cell one, Cell two)
	{
		return one.x == two.x && one.y == two.y;
	}

	public static Cell operator +(Cell one, Cell two)
	{
		// The sums are computed as int and then cast to short, so a result above 32767 wraps.
		return new Cell(one.x + two.x, one.y + two.y);
	}

	public static Cell operator +(Cell one, Vector2 two)
	{
		return new Cell(one.x + (short)two.x, one.y + (short)two.y);
	}

	/// <summary>
	/// Each axis uses integer division, which truncates toward zero: (7, -7) / 2 gives (3, -3). A
	/// divisor of zero throws.
	/// </summary>
	public static Cell operator /(Cell one, int two)
	{
		return new Cell((short)(one.x / two), (short)(one.y / two));
	}

	public static bool operator !=(Cell x, Cell y)
	{
		return !(x == y);
	}

	/// <summary>
	/// The Vector2 conversion drops z, and the remaining x and y are then truncated.
	/// </summary>
	public static implicit operator Cell(Vector3 value)
	{
		return new Cell((Vector2)value);
	}

	public static implicit operator Cell(Vector2 value)
	{
		return new Cell(value);
	}

	/// <summary>
	/// This is Euclidean distance, so (0, 0) to (3, 4) gives 5.
	/// </summary>
	public static float Distance(Cell one, Cell two)
	{
		return Mathf.Sqrt(Mathf.Pow(one.x - two.x, 2f) + Mathf.Pow(one.y - two.y, 2f));
	}

	/// <summary>
	/// Compares by value in the same way as Equals and GetHashCode, for use in Dictionary or
	/// HashSet.
	/// </summary>
	public class CellComparer : IEqualityComparer<Cell>
	{
		public bool Equals(Cell c1, Cell c2)
		{
			return c1.x == c2.x && c1.y == c2.y;
		}

		public int GetHashCode(Cell c)
		{
			return (c.x.GetHashCode() * 7 + c.y.GetHashCode() * 13).GetHashCode();
		}
	}
}
