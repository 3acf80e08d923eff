using System;

// Saved as int in SaveObject.unlocks.
[Flags]
public enum Unlockables {
	None = 0,
	Skills = 1 << 0,
	Flying = 1 << 1,
	GoldChest = 1 << 2,
}
