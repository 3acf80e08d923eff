/*
 * Draws the player's mana as a fraction of the background bar's width. It redraws whenever current
 * or maximum mana changes, with the foreground tweening to the new fill and the midground
 * following after a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class PlayerManaBar : MonoBehaviour
{
	[SerializeField] private Image icon = null;
	[SerializeField] private Image backgroundBar = null;
	[SerializeField] private Image midgroundBar = null;
	[SerializeField] private Image foregroundBar = null;

	private void Start()
	{
		var combat = Game.instance.gameData.player.combat;

		// A change to either current or max mana redraws the bar.
		Observable.Merge(combat.currentMana, combat.maxMana)
			.Subscribe(mana => UpdateManaBar(combat.currentMana.Value, Game.instance.gameData.player.combat.maxMana.Value));
	}

	public void UpdateManaBar(int value, int max, bool animated = true)
	{
		// Clamp01 keeps the fill within the bar, so 150 of 100 mana still fills it exactly and a
		// negative value empties it.
		float ratio = Mathf.Clamp01(value / (float)max);
		var rect = backgroundBar.rectTransform.rect;
		Vector2 sizeDelta = new Vector2(ratio * rect.width, rect.height);

		if (animated)
		{
			var fg = foregroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);
			var mg = midgroundBar.rectTransform.DOSizeDelta(sizeDelta, 0.2f);
			mg.SetDelay(0.4f);
		}
		else
		{
			foregroundBar.rectTransform.sizeDelta = sizeDelta;
		}
	}
}
