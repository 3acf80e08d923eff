using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
/// <summary>
/// This class exists to work around the fact that dotween and rect masks dont play well and use unique material values
/// </summary>
public class MaskedButton : MonoBehaviour
{
	[SerializeField] private Image baseImage = null;
	[SerializeField] private RectMask2D mask = null;
	[SerializeField] private Button button = null;
	
	/// <summary>
	/// Grows the mask's height from 1 toward the button's height; e.g. t 0.5 on a 100-high button
	/// gives 51.
	/// </summary>
	public void UpdateButton(float t)
	{
		//could be problematic if Reset() not digested before this but probably not a concern honestly
		var size = button.GetComponent<RectTransform>().sizeDelta;
		// Reads the button's size at call time, so resizing the button while the tween runs is not
		// followed.
		mask.rectTransform.DOSizeDelta(new Vector2(size.x, 1 + (t * size.y)), 0.35f, false);
	}

	public void Reset()
	{
		// the rect masks dont like being unmasked at all, so we just get rid of the top bit
		var size = button.GetComponent<RectTransform>().sizeDelta;
		// Height 1 rather than 0, since the mask must never be fully collapsed.
		mask.rectTransform.sizeDelta = new Vector2(size.x, 1);
	}
}
