using UnityEngine;

/// <summary>
/// Data that does not change while the game runs.
/// </summary>
public class StaticGameData {
	public GameValues values = new GameValues();

	public StaticGameData() {
		// Missing art: a plain material stands for the tinting sprite material.
		if (values.materials.enemyBodySpriteMaterial == null) {
			values.materials.enemyBodySpriteMaterial = new Material { name = "SpriteTint" };
		}
	}
}
