using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Screen-space bar over an enemy; the foreground snaps to the new fill and the midground trails
/// behind it, showing the amount just lost.
/// </summary>
public class EnemyHpBar : MonoBehaviour
{
	[SerializeField] protected Image backgroundBar;
	[SerializeField] protected Image foregroundBar;
	[SerializeField] protected Image midgroundBar;
	[SerializeField] protected Image icon;

	private RectTransform rectTransform;
	private Canvas canvas;
	private RectTransform iconRectTransform;
	private Vector3 cachedIconScale;

	/// <summary>
	/// The width to size ratio.
	/// </summary>
	public static float widthToSizeRatio = 44;

	void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		canvas = GetComponent<Canvas>();

		iconRectTransform = icon.rectTransform;
		cachedIconScale = iconRectTransform.localScale;
	}

	/// <summary>
	/// Updates the position.
	/// </summary>
	/// <param name="position">Position.</param>
	public void UpdatePosition(Vector3 position)
	{
		var guiPoint = Game.instance.guiSystem.WorldToCanvasPoint(position);
		// The anchors are on TOP of the bar so account for that here
		guiPoint.y -= 0.2f;

		rectTransform.position = guiPoint;
	}

	/// <summary>
	/// Updates the size.
	/// </summary>
	/// <param name="size">Size.</param>
	public void UpdateSize(float size)
	{
		// Width scales with size, height stays at 16; e.g. size 2 gives 88 by 16 at the default
		// ratio of 44.
		rectTransform.sizeDelta = new Vector2(widthToSizeRatio * size, 16);

		// Update the background bar too
		backgroundBar.rectTransform.sizeDelta = rectTransform.sizeDelta;
	}

	/// <summary>
	/// Updates the bar.
	/// </summary>
	/// <param name="value">Value.</param>
	/// <param name="max">Max.</param>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	public void UpdateBar(int value, int max, bool animated = true)
	{
		// Ratio is clamped to 0..1 so overheal or negative values never overflow the bar. A max of
		// 0 is not guarded here.
		float ratio = Mathf.Clamp01(value / (float)max);
		var rect = rectTransform.rect;
		// Uses the outer rect's current width, so UpdateSize should run before this for the fill
		// to match the new size.
		Vector2 sizeDelta = new Vector2(ratio * rect.width, rect.height);

		if (animated)
		{
			var fg = foregroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);

			var mg = midgroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);
			// Midground starts 0.4s later and ends 0.6s in, leaving a visible trail of the change
			// after the foreground has settled.
			mg.SetDelay(0.4f);
		}
		else
		{
			// Pending tweens of an earlier animated update would overwrite the fill set here.
			foregroundBar.rectTransform.DOKill();
			midgroundBar.rectTransform.DOKill();
			foregroundBar.rectTransform.sizeDelta = sizeDelta;
			midgroundBar.rectTransform.sizeDelta = sizeDelta;
		}
	}

	/// <summary>
	/// Shows or hides the icon and tweens it.
	/// </summary>
	public void ShowIcon(bool show)
	{
		icon.gameObject.SetActive(show);

		// Tween icon
		iconRectTransform.localScale = cachedIconScale;
		// Kills any running pulse first, so repeated calls don't stack scale tweens on the reset
		// scale.
		iconRectTransform.DOKill();
		// Loops forever, pulsing the scale by 0.2 and back every 0.25s, until the next ShowIcon
		// kills it.
		iconRectTransform.DOBlendableScaleBy(new Vector3(0.2f, 0.2f, 0f), 0.25f).SetLoops(-1, LoopType.Yoyo);
	}
}
