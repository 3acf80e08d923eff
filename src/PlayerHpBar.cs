/*
 * Draws the player's health and defence bars. Each bar's foreground tweens to the new fill in 0.2
 * s and its midground follows after a 0.4 s delay, so a loss stays visible briefly. Start
 * subscribes to the combat values: a change to a current or maximum value redraws that bar from
 * both current values. The icon uses a defence sprite while defence is above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class PlayerHpBar : MonoBehaviour
{
	[SerializeField] private Image icon = null;
	[SerializeField] private Image backgroundBar = null;
	[SerializeField] private Image hpMidgroundBar = null;
	[SerializeField] private Image hpForegroundBar = null;
	[SerializeField] private Image defMidgroundBar = null;
	[SerializeField] private Image defForegroundBar = null;

	private void Start()
	{
		var combat = Game.instance.gameData.player.combat;

		combat.currentDefence.Subscribe(def => {
			icon.sprite = def > 0 ?
				SpriteLoader.Get("Sprites/ui_undithered", "UI_statDef") :
				SpriteLoader.Get("Sprites/ui_undithered", "UI_iconHealth");
		});

		Observable.Merge(combat.currentDefence, combat.defence)
			.Subscribe(def => UpdateDefBar(combat.currentDefence.Value, combat.defence.Value));

		Observable.Merge(combat.currentHealth, combat.hp)
			.Subscribe(hp => UpdateHpBar(combat.currentHealth.Value, combat.hp.Value));
	}

	public void UpdateDefBar(int value, int max, bool animated = true)
	{
		// A zero maximum gives an empty defence bar instead of dividing by zero.
		float ratio = max != 0 ? Mathf.Clamp01(value / (float)max) : 0f;
		var rect = backgroundBar.rectTransform.rect;
		// The width is a fraction of the background bar: 30 of 120 with a 200-wide background
		// gives 0.25 × 200 = 50.
		Vector2 sizeDelta = new Vector2(ratio * rect.width, rect.height);

		if (animated)
		{
			var fg = defForegroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);

			var mg = defMidgroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);
			mg.SetDelay(0.4f);
		}
		else
		{
			defForegroundBar.rectTransform.sizeDelta = sizeDelta;
		}
	}

	public void UpdateHpBar(int value, int max, bool animated = true)
	{
		float ratio = Mathf.Clamp01(value / (float)max);
		var rect = backgroundBar.rectTransform.rect;
		Vector2 sizeDelta = new Vector2(ratio * rect.width, rect.height);

		if (animated)
		{
			var fg = hpForegroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);

			var mg = hpMidgroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);
			mg.SetDelay(0.4f);
		}
		else
		{
			hpForegroundBar.rectTransform.sizeDelta = sizeDelta;
		}
	}
}
