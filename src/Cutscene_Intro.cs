/*
 * Plays the intro music and lets the player skip the cutscene by holding the left mouse button for
 * pressDuration seconds. Pressing fades the bottom-center group in over half a second. Releasing
 * fades it out and restarts the count. OnCutsceneEnd stops the music over half a second and
 * changes to the main world map with Color.white.
 */
using UnityEngine;
using DG.Tweening;

public class Cutscene_Intro : MonoBehaviour {
	private bool skipping;
	private bool skipped;
	private float pressTimeElapsed;

	[SerializeField] private CanvasGroup bottomCenterGroup;
	[SerializeField] private GamepadButton buttonHint;

	public float pressDuration = 1f;

	void Awake() {
		Game.instance.audioManager.PlayMusic("drakoth");
		bottomCenterGroup.alpha = 0f;
	}

	void Start() {
		buttonHint.gameObject.SetActive(false);
	}



	void Update() {
		bool mouseDown = Input.GetMouseButtonDown(0);
		bool mouseUp = Input.GetMouseButtonUp(0);
		bool clicking = Input.GetMouseButton(0);

		if(mouseDown) {
			skipping = true;
			pressTimeElapsed = 0f;

			bottomCenterGroup.DOFade(1f, 0.5f);
		}

		if(mouseUp) {
			skipping = false;
			pressTimeElapsed = 0f;

			bottomCenterGroup.DOFade(0f, 0.5f);
		}

		// skipped keeps OnCutsceneEnd from running again on later frames while the button is still
		// held.
		if(skipping && !skipped) {
			if(clicking) {
				pressTimeElapsed += Time.deltaTime;
				if(pressTimeElapsed >= pressDuration) {
					OnCutsceneEnd();
				}
			}

		}
	}

	public void FadeMusic(float duration) {
		Game.instance.audioManager.StopMusic(duration);
	}

	public void OnCutsceneEnd() {
		skipped = true;
		Game.instance.audioManager.StopMusic(0.5f);

		Game.instance.sceneManager.ChangeScene(GardaroConstants.MainWorldMap, Color.white);
	}
}
