/*
 * Each click of the assigned button publishes an ATTACK_RESOLVED CombatEvent on the shared game
 * stream, which Start reads once.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;

[IntegrationTest.DynamicTestAttribute("Combat Text Test")]
public class CombatTextTest : MonoBehaviour {


	[SerializeField] Button button;



	void Start() {
		GameStream stream = Game.gameStream;
		button.OnClickAsObservable().Subscribe(e => {
			
			stream.Publish(new CombatEvent() {
				type = CombatEvent.EventType.ATTACK_RESOLVED
			});
			
		});
	}

	void Update() {
	}
}
