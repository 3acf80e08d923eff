using System;

/// <summary>
/// A collected chest, visited monument or completed cave in the live game data.
/// </summary>
public class CollectionData {
	public string id;
	public DateTime timestamp;
}
