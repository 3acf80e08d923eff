using System;

/// <summary>
/// Size of the world grid: the world spans worldWidth to the right of x = 0 and worldHeight below
/// y = 0, cut into rows by columns cells.
/// </summary>
[Serializable]
public class WorldGridSettings
{
	public int rows = 1;
	public int columns = 1;
	public float worldWidth = 1;
	public float worldHeight = 1;
}
