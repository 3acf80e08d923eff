using System;

/// <summary>
/// Row and column of a WorldGrid cell. A value type with value equality, so coordinates compare
/// and hash by r and c.
/// </summary>
public struct WorldGridCellCoord : IEquatable<WorldGridCellCoord>
{
	public static readonly WorldGridCellCoord origin = new WorldGridCellCoord { r = 0, c = 0 };

	public int r;
	public int c;

	public static WorldGridCellCoord operator +(WorldGridCellCoord a, WorldGridCellCoord b)
	{
		return new WorldGridCellCoord { r = a.r + b.r, c = a.c + b.c };
	}

	public bool Equals(WorldGridCellCoord other)
	{
		return r == other.r && c == other.c;
	}

	public override bool Equals(object obj)
	{
		return obj is WorldGridCellCoord other && Equals(other);
	}

	public override int GetHashCode()
	{
		return r * 397 ^ c;
	}
}
