/*
 * Shows a value as a foreground bar whose width is the value's share of the background bar's
 * width, set instantly or tweened, with optional text.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ResourceBar : MonoBehaviour
{
	[SerializeField]
	protected Image backgroundBar = null;
	[SerializeField]
	protected Image foregroundBar = null;
	[SerializeField]
	protected TextMeshProUGUI foregroundText = null;

	public void UpdateBar(int value, int max, bool animated = true)
	{
		// The share is clamped to 0..1, so an overflow draws a full bar: 30 of 50 gives 0.6, and a
		// 200-wide background gives a 120-wide bar.
		float percent = Mathf.Clamp01(value / (float)max);

		Rect bgRect = backgroundBar.rectTransform.rect;
		Vector2 dimensions = new Vector2(percent * bgRect.width, bgRect.height);
		if (animated)
		{
			foregroundBar.rectTransform.DOSizeDelta(dimensions, 0.2f);
		}
		else
		{
			foregroundBar.rectTransform.sizeDelta = dimensions;
		}

		UpdateBarText(value.ToString());

	}
	public void UpdateBarText(string value)
	{
		// The text is optional, so bars without a label skip it.
		if(null == foregroundText)
		{
			return;
		}

		foregroundText.text = value;
	}

	public void ChangeBar(Sprite sprite)
	{
		foregroundBar.sprite = sprite;
	}
}
