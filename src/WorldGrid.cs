/*
 * Splits a rectangular world into a rows-by-columns grid of cells and keeps a small set of cells
 * around the player active. Columns grow along positive x and rows grow downward along negative y,
 * and a position maps to a cell by dividing by the cell size. When the player's cell changes, the
 * old active set is marked for deactivation and the new set for activation, then every marked cell
 * is resolved, so cells in both sets keep their state. Elements are placed in the cell under their
 * position and moved between cells as they travel.
 */
using UnityEngine;

public class WorldGrid {

	public int rows { get; private set; }
	public int columns { get; private set; }
	public float worldWidth { get; private set;}
	public float worldHeight { get; private set;}
	public float cellWidth { get; private set;}
	public float cellHeight {get; private set;}

	/// <summary>
	/// Cells are stored in row-major order, so index = row * columns + column; the constructor
	/// fills the array once.
	/// </summary>
	WorldGridCell[] cells;



	/// <summary>
	/// The count 12 is the player's cell plus the 11 offsets. The offsets reach two rows above the
	/// player (a smaller row means a higher y) and one row below.
	/// </summary>
	private const int MAX_ACTIVE_CELLS = 12;
	private WorldGridCell[] adjacentCells = new WorldGridCell[MAX_ACTIVE_CELLS];
	private int adjacentCellCount;
	private WorldGridCell[] activeCells = new WorldGridCell[MAX_ACTIVE_CELLS];
	private int activeCellCount;
	private int cellChangeCount;
	/// <summary>
	/// The buffer is twice the active limit because a cell change can queue up to 12 old cells and
	/// 12 new ones.
	/// </summary>
	private WorldGridCell[] cellChangeBuffer = new WorldGridCell[MAX_ACTIVE_CELLS * 2];
	
	/// <summary>
	/// This is the player's cell at the last update; UpdatePlayerPosition does nothing while the
	/// coordinate stays equal to it.
	/// </summary>
	private WorldGridCellCoord lastCoord = WorldGridCellCoord.origin;
	
	//Offsets for adjacent cells (not including the top rows and bottom rows)
	private WorldGridCellCoord[] offsets = new WorldGridCellCoord[] {
		new WorldGridCellCoord() { r = -2, c =  -1},
		new WorldGridCellCoord() { r = -2, c =  0 },
		new WorldGridCellCoord() { r = -2, c =  1 },


		new WorldGridCellCoord() { r = -1, c =  -1},
		new WorldGridCellCoord() { r = -1, c =  0},
		new WorldGridCellCoord() { r = -1, c =   1},

		new WorldGridCellCoord() { r =  0, c = -1},
		new WorldGridCellCoord() { r =  0, c =  1},

		new WorldGridCellCoord() { r =  1, c =  -1},
		new WorldGridCellCoord() { r =  1, c = 0},
		new WorldGridCellCoord() { r =  1, c =  1},
	};

	private bool isInit;

	public WorldGrid(WorldGridSettings settings) : this (settings.rows, settings.columns, (float) settings.worldWidth, (float) settings.worldHeight) {

	}

	/// <summary>
	/// Cell sizes use float division: a world height of 100 over 10 rows gives a cellHeight of 10.
	/// </summary>
	public WorldGrid(int rows, int columns, float worldWidth, float worldHeight) {
		this.rows = rows;
		this.columns = columns;
		this.worldWidth = worldWidth;
		this.worldHeight = worldHeight;

		this.cellHeight = worldHeight/rows;
		this.cellWidth = worldWidth/columns;


		//Initialize Cells
		this.cells = new WorldGridCell[rows * columns];

		for(int i = 0; i < cells.Length; i++) {
			// Each cell keeps its own coordinate, recovered from its index: with 5 columns, index
			// 7 gives row 1, column 2.
			cells[i] = new WorldGridCell(CoordFromIndex(i));
		}
	}

	/// <summary>
	/// Init records the starting cell and activates it and its neighbours at once. It is needed
	/// because UpdatePlayerPosition activates nothing until the cell coordinate changes.
	/// </summary>
	public void Init(Vector3 playerPos) {
		WorldGridCellCoord coord = FromPosition(playerPos);
		lastCoord = coord;
		UpdateActiveCells(coord);

		
		for(int i = 0; i < activeCellCount; i++) {
			activeCells[i].MarkActivate();
			activeCells[i].Resolve();
		}

	}

	/// <summary>
	/// Reset clears every cell's elements and flags and empties the active list but leaves
	/// lastCoord as it was. Cells become active again through Init or once the player's cell
	/// changes.
	/// </summary>
	public void Reset() {

		for(int i = 0; i < cells.Length; i++) {
			cells[i].Reset();
		}
		activeCellCount = 0;
	}

	//=========================================================================
	//								Public Methods
	//=========================================================================

	public WorldGridCell GetCellAt(WorldGridCellCoord coord) {
		return GetCellAt(coord.r, coord.c);
	}


	/// <summary>
	/// There is no bounds check here, so callers must pass a row and column inside the grid;
	/// FromPosition's clamping ensures this for positions.
	/// </summary>
	public WorldGridCell GetCellAt(int row, int column) {
		return cells[ToIndex(row, column)];
	}
	public WorldGridCell GetCellAt(int index) {
		return cells[index];
	}

	public void UpdatePlayerPosition(Vector3 pos) {
		WorldGridCellCoord coord = FromPosition(pos);

		// All old cells are marked before the new set is computed because UpdateActiveCells
		// overwrites activeCells in place.
		if(!WorldGridCellCoord.Equals(coord, lastCoord)) {
			cellChangeCount = 0;
			for(int i = 0; i < activeCellCount; i++) {
				activeCells[i].MarkDeactivate();
				cellChangeBuffer[cellChangeCount++] = activeCells[i];
			}

			UpdateActiveCells(coord);

			for(int i = 0; i < activeCellCount; i++) {
				activeCells[i].MarkActivate();
				cellChangeBuffer[cellChangeCount++] = activeCells[i];
			}

			// A cell kept across the move appears twice with both marks. Its first Resolve clears
			// the marks without a state change, and its second entry does nothing.
			for(int i = 0; i < cellChangeCount; i++) {
				cellChangeBuffer[i].Resolve();
			}


		}
		lastCoord = coord;

	}

	/// <summary>
	/// The element must already have a cell from AddElement, because its previous cell is asked to
	/// remove it when the cells differ.
	/// </summary>
	public void UpdateElementPosition(IWorldGridCellElement element) {

		WorldGridCellCoord coord = FromPosition(element.GetPosition());
		WorldGridCell newCell = GetCellAt(coord.r, coord.c);
		WorldGridCell prevCell = element.cell;

		if(newCell != prevCell) {
			prevCell.RemoveElement(element);
			// Besides placing the element, AddElement tells it whether its new cell is active.
			newCell.AddElement(element);
		}

	}

	public void AddElement(IWorldGridCellElement element) {
		WorldGridCellCoord coord = FromPosition(element.GetPosition());

		WorldGridCell cell = GetCellAt(coord.r, coord.c);
		cell.AddElement(element);
	}



	//=========================================================================
	//								Private Methods
	//=========================================================================

	private void UpdateAdjacentCells(WorldGridCellCoord coord) {
		this.adjacentCellCount = 0; //Reset
		// Offsets that fall outside the grid are skipped, so a player at row 0, column 0 gets only
		// three neighbours: (0,1), (1,0) and (1,1).
		for(int i = 0; i < offsets.Length; i++) {
			WorldGridCellCoord adjacent = coord + offsets[i];
			if(adjacent.c >= 0 && adjacent.c < this.columns && adjacent.r >= 0 &&
				adjacent.r < this.rows) {
				adjacentCells[adjacentCellCount++] = GetCellAt(adjacent);
			}
		}

	}

	/// <summary>
	/// The active set is the player's cell first, followed by its in-grid neighbours, and it is
	/// rewritten from index 0 on each call.
	/// </summary>
	private void UpdateActiveCells(WorldGridCellCoord coord) {
		activeCellCount = 0;
		if(coord.c >= 0 && coord.c < this.columns && coord.r >= 0 &&
				coord.r < this.rows) {
			activeCells[activeCellCount++] = GetCellAt(coord);
		}


		UpdateAdjacentCells(coord);
		for(int i = 0; i < adjacentCellCount; i++)
		{
			activeCells[activeCellCount++] = adjacentCells[i];
		}
	}




	private WorldGridCellCoord FromPosition(Vector3 pos) {
		// With a world height of 100 and 10 rows, a y of -35 gives row 3. A y of 5 clamps to row 0
		// and a y of -150 clamps to 90, which is row 9, so positions off the world map to edge
		// cells.
		int row = Mathf.FloorToInt(Mathf.Clamp(-pos.y, 0, (worldHeight - cellHeight))/cellHeight);
		int column = Mathf.FloorToInt(Mathf.Clamp(pos.x, 0, (worldWidth - cellWidth))/cellWidth);

		return new WorldGridCellCoord() { r = row, c = column};
	}

	private int ToIndex(int row, int column) {
		return (row * columns) + column;

	}

	private WorldGridCellCoord CoordFromIndex(int index)
	{
		return new WorldGridCellCoord() { r = index / columns, c = index % columns };
	}

	//=========================================================================
	//								Debugging
	//=========================================================================

	public void DrawDebugGrid() {


		
		// Grid lines follow FromPosition's layout: x runs from 0 to columns * cellWidth and y from
		// 0 down to -rows * cellHeight.
		for(int i = 0; i <= columns; i++) {
			float xOffset = i * cellWidth;
			Debug.DrawLine(new Vector3(xOffset, 0), new Vector3(xOffset, rows * -cellHeight), Color.white);
		}
		
		for(int i = 0; i <= rows; i++) {
			float yOffset = i * cellHeight;
			Debug.DrawLine(new Vector3(0, -yOffset), new Vector3(columns * cellWidth, -yOffset), Color.white);
		}
		
		for(int i = 0; i < cells.Length; i++) {
			WorldGridCell cell = cells[i];

			float x = cell.coords.c * cellWidth;
			float y = cell.coords.r * -cellHeight;
			// Each cell is outlined in green if active and red otherwise, and Enemy elements in it
			// are circled in the same colour.
			Color color = (cell.isActive) ? Color.green : Color.red;
			Debug.DrawLine(new Vector3(x, y), new Vector3(x + cellWidth, y), color);
			Debug.DrawLine(new Vector3(x, y), new Vector3(x, y - cellHeight), color);
			Debug.DrawLine(new Vector3(x + cellWidth, y), new Vector3(x + cellWidth, y - cellHeight), color);
			Debug.DrawLine(new Vector3(x, y - cellHeight), new Vector3(x + cellWidth, y - cellHeight), color);


			foreach(IWorldGridCellElement element in cell.elements) {
				Enemy e = element as Enemy;
				if(e != null) {
					DebugExtension.DebugCircle(element.GetPosition(), Vector3.back, color, 0.3f);

				}
					
			}

		}
	}
}
