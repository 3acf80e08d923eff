/*
 * For each Button under the canvas, the number shown in its child Text is used as an effect id. On
 * click, that effect plays five times at random points within 0.5 units of the player's world-map
 * position, each with a random boolean.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Rewired;

#pragma warning disable 0649

[IntegrationTest.DynamicTestAttribute("VFXSystem")]
public class VFXSystemTest : MonoBehaviour {

	public Canvas canvas;




	// Use this for initialization
	void Start () {

		var buttonArray = canvas.GetComponentsInChildren<Button>();

		Debug.Log(buttonArray);

		buttonArray.ToObservable().Subscribe(btn => {
			Debug.Log(btn);
			btn.OnClickAsObservable().Subscribe(_ => {
				// int.Parse throws if the button label is not an integer.
				int id = int.Parse(btn.GetComponentInChildren<Text>().text);

				for(int i = 0; i < 5; i++) {
					var pos = UnityEngine.Random.insideUnitCircle * 0.5f;
					var offset = new Vector3(pos.x, pos.y, 0);
					var targetPos = (Game.instance.gameData.player.worldmap.position.Value + offset);

					VFXSystem.current.Play(id, targetPos, UnityEngine.Random.value < 0.5f);
				}
				


			});
		});
	}
	




}
