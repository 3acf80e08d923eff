using UnityEngine;

/// <summary>
/// Something placed in a WorldGrid cell and told when its cell turns on, off or is reset.
/// </summary>
public interface IWorldGridCellElement
{
	WorldGridCell cell { get; set; }
	Vector3 GetPosition();
	void OnGridCellBecameActive();
	void OnGridCellBecameInactive();
	void OnGridCellReset();
}
