/*
 * Publishes a UI_SYSTEM_PAUSE player action once the button is pressed and then released; each
 * press arms a one-shot listener for the next release.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;

public class SettingsButton : MonoBehaviour {

	Button button;

	void Awake()
	{
		button = GetComponent<Button>();
	}

    void Start ()
    {
		button.OnPointerDownAsObservable().Subscribe((PointerEventData e) =>
	    {
			button.OnPointerUpAsObservable().Take(1).Subscribe( _=>{
				Game.gameStream.Publish(new PlayerAction()
				{
					type = PlayerAction.ActionType.UI_SYSTEM_PAUSE,
				});
			});
		});
    }
}
