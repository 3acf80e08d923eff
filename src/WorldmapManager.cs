using System;
using UnityEngine;

/// <summary>
/// Goes into a subscene pushed over the world map and back out of it.
/// </summary>
public class WorldmapManager : MonoBehaviour {
	public void EnterSubscene(string sceneName, Action onDone) {
		Game.instance.sceneManager.PushScene(sceneName, onDone);
	}

	/// <summary>
	/// onDone runs once the world map scene is active again.
	/// </summary>
	public void ExitSubscene(Action onDone) {
		Game.instance.sceneManager.PopScene(onDone);
	}
}
