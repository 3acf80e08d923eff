/*
 * When the cutscene ends, this pushes the Cutscene_EnterFelingard scene through the scene manager.
 */
using UnityEngine;

public class Cutscene_LeaveFoundersIsle : MonoBehaviour {

	public void OnCutsceneEnd() {
		Game.instance.sceneManager.PushScene("Cutscene_EnterFelingard");
	}
}
