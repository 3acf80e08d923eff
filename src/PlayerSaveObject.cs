using System;

/// <summary>
/// Progress kept across games (player.dat): unlocked modes and which save file was written last.
/// </summary>
[Serializable]
public class PlayerSaveObject {
	[Flags]
	public enum Unlocks {
		None = 0,
		MewGame = 1
	}

	public int version;
	public Unlocks unlocks;
	// File name of the last written save (save.dat or mewsave.dat)
	public string lastSave;

	/// <summary>
	/// Brings a file of an older version up to version 1, the one SaveUtil.SavePlayer writes.
	/// </summary>
	public void Patch() {
		if (version < 1) {
			version = 1;
		}
	}
}
