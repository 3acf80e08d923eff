/*
 * Represents one cell of the world grid: it holds the elements standing in it and an active flag.
 * Activation has two phases: MarkActivate and MarkDeactivate only set flags, and Resolve applies
 * them, cancelling both when both are set. An element that joins a cell is told the cell's current
 * state at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldGridCell {

	public bool isActive { get; private set; }

	private List<IWorldGridCellElement> _elements = new List<IWorldGridCellElement>();
	public List<IWorldGridCellElement> elements { get { return _elements; } }

	public WorldGridCellCoord coords { get; private set; }

	private bool toBeActivated;
	private bool toBeDeactivated;

	public WorldGridCell(WorldGridCellCoord coords) {
		this.coords = coords;
	}


	/// <summary>
	/// The isActive check means elements receive OnGridCellBecameActive only when the state
	/// actually changes.
	/// </summary>
	private void Activate() {
		if(!this.isActive) {
			this.isActive = true;
			for(int i = 0, c = _elements.Count; i < c; i++) {
				_elements[i].OnGridCellBecameActive();
			}
		}
	}

	private void Deactivate() {
		if(this.isActive) {
			this.isActive = false;
			for(int i = 0, c = _elements.Count; i < c; i++) {
				_elements[i].OnGridCellBecameInactive();
			}
		}
	}

	public void AddElement(IWorldGridCellElement element) {
		element.cell = this;
		_elements.Add(element);
		if(this.isActive) {
			element.OnGridCellBecameActive();
		} else {
			element.OnGridCellBecameInactive();
		}
	}

	/// <summary>
	/// Removing an element sends it no notification; its cell stays null until it is added
	/// elsewhere.
	/// </summary>
	public void RemoveElement(IWorldGridCellElement element) {
		_elements.Remove(element);
		element.cell = null;
	}

	public void RemoveElements() {
		for(int i = 0, c = _elements.Count; i < c; i++) {
			_elements[i].cell = null;
		}
		_elements.Clear();
	}

	public void MarkActivate() {
		toBeActivated = true;
	}

	public void MarkDeactivate() {
		toBeDeactivated = true;
	}

	public void Resolve() {
		if(toBeActivated && toBeDeactivated) {
			toBeActivated = false;
			toBeDeactivated = false;
			return;
		}

		if(toBeDeactivated) {
			Deactivate();
			toBeDeactivated = false;
		}
		
		if(toBeActivated) {
			Activate();
			toBeActivated = false;
		}
	}

	/// <summary>
	/// Elements receive OnGridCellReset rather than OnGridCellBecameInactive before they are
	/// detached, and the cell is left inactive.
	/// </summary>
	public void Reset() {
		for(int i = 0, c = _elements.Count; i < c; i++) {
			_elements[i].OnGridCellReset();
		}
		RemoveElements();

		this.toBeActivated = false;
		this.toBeDeactivated = false;
		this.isActive = false;
	}



}
