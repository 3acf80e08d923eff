/*
 * Save form of MewData's values: mode, modifiers, lives left and time played.
 */
using System;

[Serializable]
public class MewSaveObject {
	public bool isMewGame;
	// (int)MewGameModifiers
	public int modifiers;
	public int livesLeft;
	// seconds
	public float timePlayed;
}
