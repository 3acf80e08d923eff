using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprites by sheet and name, cached: a sprite the host registered in Resources as
/// "&lt;sheet&gt;/&lt;name&gt;", else (missing art) a blank placeholder with that name. The same sheet and
/// name always give the same sprite.
/// </summary>
public static class SpriteLoader {
	static readonly Dictionary<string, Dictionary<string, Sprite>> sheets = new Dictionary<string, Dictionary<string, Sprite>>();

	public static void LoadSpriteSheet(string sheet) {
		if (!sheets.ContainsKey(sheet)) {
			sheets.Add(sheet, new Dictionary<string, Sprite>());
		}
	}

	public static Sprite Get(string sheet, string name) {
		if (string.IsNullOrEmpty(name)) {
			return null;
		}
		LoadSpriteSheet(sheet);
		Dictionary<string, Sprite> sprites = sheets[sheet];
		Sprite sprite;
		if (!sprites.TryGetValue(name, out sprite)) {
			sprite = Resources.Load<Sprite>(sheet + "/" + name);
			if (sprite == null) {
				sprite = new Sprite { name = name };
			}
			sprites.Add(name, sprite);
		}
		return sprite;
	}
}
