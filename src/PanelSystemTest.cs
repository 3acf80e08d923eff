/*
 * Drives panel and event checks by hand. Space publishes a QuestEvent that shows three messages,
 * and key 1 publishes a chest INSPECT action. UpdatePanel runs when the inspector-assigned place
 * changes.
 */
using UnityEngine;

public class PanelSystemTest : MonoBehaviour {


	public StaticPlaceData place;
	private StaticPlaceData prevPlace;

	private GameStream stream;

	// Use this for initialization
	void Start() {
		stream = Game.gameStream;
	}

	// Update is called once per frame
	void Update() {

		if(Input.GetKeyDown(KeyCode.Space)) {
			var messages = new string[] {
				"a", "b", "c"
			};
			Game.gameStream.Publish(new QuestEvent() {
				type = QuestEvent.EventType.SHOW_MESSAGE,
				messages = messages
			});
		}

		
		// UpdatePanel runs every frame while no previous place is recorded, for example while
		// place stays null. After that it runs only when place changes.
		if(prevPlace == null) {
			UpdatePanel(place);
		}

		if(prevPlace != null && place != prevPlace) {
			UpdatePanel(place);
		}

		prevPlace = place;

		//Chest testing
		if(Input.GetKeyDown(KeyCode.Alpha1)) {


			stream.Publish(new ChestAction() { type = ChestAction.ActionType.INSPECT});
		}
		
	}

	private void UpdatePanel(StaticPlaceData place) {
	}
}
