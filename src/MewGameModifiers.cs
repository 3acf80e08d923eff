using System;

// One bit per modifier; the bit position indexes MewGameManager's icon and key arrays and the
// order of the list in MewGamePanel. Saved as int.
[Flags]
public enum MewGameModifiers {
	None = 0,
	NineLives = 1 << 0,
	FurryArmored = 1 << 1,
	LevelOne = 1 << 2,
	NakedCat = 1 << 3,
	StrongerEnemies = 1 << 4,
}
