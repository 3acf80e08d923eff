using DG.Tweening;
using UnityEngine;

/// <summary>
/// The tint of an entity's body sprites. Their material treats black as "no tint", so Reset
/// stops any running tint tween and sets the colour back to black, keeping each sprite's alpha.
/// </summary>
public class BodyTint
{
	private readonly SpriteRenderer[] sprites;

	public BodyTint(ref SpriteRenderer[] sprites)
	{
		this.sprites = sprites;
	}

	public void Reset()
	{
		for (int i = 0; i < sprites.Length; i++)
		{
			sprites[i].DOKill(false);
			var c = Color.black;
			c.a = sprites[i].color.a;
			sprites[i].color = c;
		}
	}
}
