/*
 * When the cutscene ends, this changes to the main world map scene, passing null as the second
 * argument.
 */
using UnityEngine;

public class Cutscene_EnterFelingard : MonoBehaviour {

	public void OnCutsceneEnd() {
		Game.instance.sceneManager.ChangeScene(GardaroConstants.MainWorldMap, null);
	}
	
}
