/*
 * Wraps an icon image and a TextMeshPro label. Each can be set directly or faded in with DOTween,
 * and a change of the label's value can be animated with a scale-and-colour pop.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class IconText : MonoBehaviour
{
	[SerializeField] private Image icon = null;
	[SerializeField] private TextMeshProUGUI text = null;

	/// <summary>
	/// A zero duration makes the icon appear at full alpha straight away.
	/// </summary>
	public void Set(Sprite sprite, string text)
	{
		SetIcon(sprite, 0);
		SetText(text);
	}

	public void SetIcon(Sprite sprite)
	{
		// A null sprite hides the image instead of clearing its sprite.
		if (sprite == null)
		{
			icon.enabled = false;
		}
		else
		{
			icon.enabled = true;
			icon.sprite = sprite;
		}
	}

	public void SetIcon(Sprite sprite, float duration)
	{
		if (sprite == null)
		{
			icon.enabled = false;
		}
		else
		{
			icon.enabled = true;
			icon.sprite = sprite;
			icon.SetAlpha(0);
			icon.DOFade(1, duration);
		}
	}

	public void SetText(string text)
	{
		this.text.text = text;
	}

	public void SetTextColor(Color color)
	{
		text.color = color;
	}

	public void SetText<T>(T value)
	{
		text.text = value.ToString();
	}

	public void SetText(string text, float duration)
	{
		this.text.text = text;
		// Sets the text's alpha to 0 and fades it in.
		this.text.alpha = 0;
		this.text.DOFade(1, duration);
	}
	
	public void SetTextAnimated<T>(T value, float duration, Color fromColor, Color toColor)
	{
		text.color = fromColor;

		var sequence = DOTween.Sequence();

		// The sequence waits two durations, then grows the text to 1.5× while the colour and text
		// change together, then shrinks back in half a duration. For example, a duration of 0.2
		// gives 0.4 + 0.2 + 0.1 = 0.7 s in total.
		sequence.AppendInterval(duration * 2);
		sequence.Append(text.transform.DOScale(new Vector3(1.5f, 1.5f, 1), duration).SetEase(Ease.InOutExpo));
		sequence.Join(text.DOBlendableColor(toColor, duration));
		sequence.Join(text.DOText(value.ToString(), duration));
		sequence.Append(text.transform.DOScale(new Vector3(1, 1, 1), duration * 0.5f).SetEase(Ease.Linear));

		sequence.Play();
	}
}
