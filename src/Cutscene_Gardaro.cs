/*
 * When the cutscene ends, players with no saved language go to language selection; otherwise the
 * saved language is applied and the prologue opens.
 */
using UnityEngine;

public class Cutscene_Gardaro : MonoBehaviour {





	// Use this for initialization
	void Start () {
	
	}
	
	public void OnCutsceneEnd() {
		string language = PlayerPrefs.GetString("Language");
		// PlayerPrefs.GetString returns an empty string for a missing key, so a first run takes
		// this branch.
		if(string.IsNullOrEmpty(language)) {
			Game.instance.sceneManager.ChangeScene("LanguageSelect", Color.black);
		} else {
			LocalizationManager.instance.SetLanguage(language);
			Game.instance.sceneManager.ChangeScene("Cutscene_Prologue", Color.black);
		}
	}
}
