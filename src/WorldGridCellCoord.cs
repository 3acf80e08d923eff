/// <summary>
/// Row and column of a WorldGrid cell. A value type, so coordinates compare by r and c.
/// </summary>
public struct WorldGridCellCoord
{
	public static readonly WorldGridCellCoord origin = new WorldGridCellCoord { r = 0, c = 0 };

	public int r;
	public int c;

	public static WorldGridCellCoord operator +(WorldGridCellCoord a, WorldGridCellCoord b)
	{
		return new WorldGridCellCoord { r = a.r + b.r, c = a.c + b.c };
	}
}
