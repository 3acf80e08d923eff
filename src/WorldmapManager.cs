using System;
using UnityEngine;

/// <summary>
/// Goes into a subscene pushed over the world map and back out of it. The player's world map
/// position is kept on the way in and restored on the way out.
/// </summary>
public class WorldmapManager : MonoBehaviour {
	[SerializeField] private Color transitionColor = Color.black;

	public bool IsInSubscene { get; private set; }
	public string currentSubscene { get; private set; }

	Vector3 returnPosition;

	public void EnterSubscene(string sceneName, Action onDone) {
		returnPosition = Game.instance.gameData.player.worldmap.position.Value;
		IsInSubscene = true;
		currentSubscene = sceneName;
		Game.instance.sceneManager.PushScene(sceneName, transitionColor, onDone);
	}

	/// <summary>
	/// onDone runs once the world map scene is active again.
	/// </summary>
	public void ExitSubscene(Action onDone) {
		Game.instance.sceneManager.PopScene(transitionColor, () => {
			IsInSubscene = false;
			currentSubscene = null;
			Game.instance.gameData.player.worldmap.position.Value = returnPosition;
			if (onDone != null) {
				onDone();
			}
		});
	}
}
