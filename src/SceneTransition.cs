/*
 * A full-screen mask Image used for scene transitions. Setting maskValue changes the mask's alpha
 * and fades the loading texts and icon with it. While the object is enabled, the texts reveal in
 * turn like dots and the icon pulses. OnDisable stops both and resets them.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SceneTransition : MonoBehaviour
{
	float _maskValue;
	Image panel;

	TMPro.TextMeshProUGUI[] loadingText;
	[SerializeField]
	Image loadingIcon;

	CompositeDisposable sub = new CompositeDisposable();

	public Color maskColor
	{
		get
		{
			return panel.color;
		}
		set
		{
			panel.color = value;
		}
	}

	public float maskValue
	{
		get { return _maskValue; }
		set
		{
			var c = panel.color;
			c.a = _maskValue = value;
			panel.color = c;
			for (int i = 0; i < loadingText.Length; ++i)
			{
				// Each text takes the inverse of the mask colour so it stands out against the
				// mask, so a black mask gives white text at the same alpha.
				loadingText[i].color = new Color(1 - c.r, 1 - c.g, 1 - c.b, value);
			}
			loadingIcon.color = new Color(1 - c.r, 1 - c.g, 1 - c.b, value);
		}
	}

	void Awake()
	{
		panel = GetComponent<Image>();

		// Inactive children are included, so texts that start hidden are still collected.
		loadingText = GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
		loadingIcon.enabled = false;
	}

	void OnEnable()
	{
		int cur = 0;
		for (int i = 0; i < loadingText.Length; ++i)
		{
			loadingText[i].enabled = false;
		}

		// The timer is unscaled, so the dots keep animating even when timeScale is 0.
		Observable.Interval(TimeSpan.FromSeconds(0.3f), Scheduler.MainThreadIgnoreTimeScale).Subscribe(_ =>
		{
			loadingText[0].enabled = true;
			if (cur == 0)
			{
				for (int i = 1; i < loadingText.Length; ++i)
				{
					loadingText[i].enabled = false;
				}
			}
			else
			{
				loadingText[cur].enabled = true;
			}
			// cur cycles 0,1,2,3: at 0 only the first text stays visible, and steps 1 to 3 each
			// add the next text.
			cur = ++cur % 4;
		}).AddTo(sub);

		loadingIcon.enabled = true;
		loadingIcon.rectTransform.DOKill();
		loadingIcon.rectTransform.DOScale(new Vector3(1.25f, 1.25f, 1.0f), 0.3f).SetLoops(-1, LoopType.Yoyo);
	}

	void OnDisable()
	{
		// Clearing disposes the interval, so enabling the object again does not stack a second
		// timer.
		sub.Clear();
		for (int i = 0; i < loadingText.Length; ++i)
		{
			loadingText[i].enabled = false;
		}

		loadingIcon.rectTransform.DOKill();
		loadingIcon.rectTransform.localScale = new Vector3(1, 1, 1);
		loadingIcon.enabled = false;
	}
}
