using UnityEngine;
using DG.Tweening;

/// <summary>
/// An object in a scene that quests show and hide by id. Show and Hide animate and publish
/// OBJECT_SHOWN / OBJECT_HIDDEN when done; SetActive switches at once without events.
/// </summary>
public class QuestObject : MonoBehaviour {
	public string id;

	[SerializeField]
	private float duration = 0.35f;

	private Vector3 scale;
	private bool hasScale;

	public void Show() {
		CacheScale();
		transform.DOKill();
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		transform.DOScale(scale, duration).SetEase(Ease.OutBack).OnComplete(() => {
			Game.gameStream.Publish(new QuestEvent { type = QuestEvent.EventType.OBJECT_SHOWN });
		});
	}

	public void Hide() {
		CacheScale();
		transform.DOKill();
		transform.DOScale(Vector3.zero, duration).SetEase(Ease.InBack).OnComplete(() => {
			gameObject.SetActive(false);
			transform.localScale = scale;
			Game.gameStream.Publish(new QuestEvent { type = QuestEvent.EventType.OBJECT_HIDDEN });
		});
	}

	public void SetActive(bool active) {
		CacheScale();
		transform.DOKill();
		transform.localScale = scale;
		gameObject.SetActive(active);
	}

	// The authored scale, read on first use (the scene sets it after Awake)
	private void CacheScale() {
		if (!hasScale) {
			scale = transform.localScale;
			hasScale = true;
		}
	}
}
