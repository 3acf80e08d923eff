using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Set or read only the alpha of a colour, keeping its rgb.
/// </summary>
public static class AlphaExtensions {
	public static void SetAlpha(this Graphic graphic, float alpha) {
		Color c = graphic.color;
		c.a = alpha;
		graphic.color = c;
	}

	public static float GetAlpha(this Graphic graphic) {
		return graphic.color.a;
	}

	public static void SetAlpha(this SpriteRenderer renderer, float alpha) {
		Color c = renderer.color;
		c.a = alpha;
		renderer.color = c;
	}
}
