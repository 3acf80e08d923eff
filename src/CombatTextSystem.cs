using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Numbers that pop up over the world (gold, experience, healing), rise and fade out.
/// </summary>
public class CombatTextSystem : MonoBehaviour {
	public enum TextType {
		GOLD,
		EXP,
		HEALING,
	}

	public static CombatTextSystem current;

	[SerializeField] private Color goldColor = new Color32(255, 210, 60, 255);
	[SerializeField] private Color expColor = new Color32(110, 200, 255, 255);
	[SerializeField] private Color healingColor = new Color32(80, 230, 90, 255);
	// World units the text rises over its lifetime.
	[SerializeField] private float rise = 0.5f;
	[SerializeField] private float duration = 1f;

	ObjectPool pool;

	void Awake() {
		current = this;
		// The copies sit on the canvas under this object.
		var prefab = new GameObject("CombatText");
		prefab.AddComponent<TextMeshProUGUI>();
		prefab.transform.SetParent(transform, false);
		prefab.SetActive(false);
		pool = ObjectPool.Create(prefab, new ObjectPool.Settings {
			initialSize = 4,
			canGrow = true,
			OnCreate = obj => obj.transform.SetParent(transform, false),
			IsActive = obj => obj.activeSelf,
			OnReset = obj => {
				obj.transform.DOKill();
				obj.GetComponent<TextMeshProUGUI>().DOKill();
				obj.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Shows the text at the world position, at the given scale, coloured by type.
	/// </summary>
	public void ShowText(TextType type, string text, Vector3 worldPosition, float scale) {
		GameObject obj = pool.Get();
		var label = obj.GetComponent<TextMeshProUGUI>();
		label.text = text;
		label.color = ColorOf(type);
		GUISystem gui = Game.instance.guiSystem;
		Vector3 start = gui.WorldToCanvasPoint(worldPosition);
		obj.transform.position = start;
		obj.transform.localScale = Vector3.one * scale;
		obj.SetActive(true);

		// Rises by `rise` world units, measured on the canvas.
		Vector3 end = gui.WorldToCanvasPoint(worldPosition + Vector3.up * rise);
		obj.transform.DOBlendableMoveBy(end - start, duration).SetEase(Ease.OutCubic);
		label.DOFade(0f, duration).SetEase(Ease.InCubic).OnComplete(() => obj.SetActive(false));
	}

	Color ColorOf(TextType type) {
		switch (type) {
			case TextType.GOLD:
				return goldColor;
			case TextType.EXP:
				return expColor;
			default:
				return healingColor;
		}
	}
}
