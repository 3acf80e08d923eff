using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Controller input: the keys of the controller layout are turned into player actions on the game
/// stream, and HasController tells whether the player is playing with the controller (since the
/// last controller key) rather than the pointer (since the last mouse click).
/// </summary>
public class InputHandler : MonoBehaviour {
	/// <summary>
	/// Controller buttons; the value indexes the glyphs.
	/// </summary>
	public enum Button {
		None,
		Confirm,
		Cancel,
		Left,
		Right,
		PageLeft,
		PageRight,
		Minimap,
	}

	static readonly Dictionary<KeyCode, Button> keyLayout = new Dictionary<KeyCode, Button> {
		{ KeyCode.Return, Button.Confirm },
		{ KeyCode.Space, Button.Confirm },
		{ KeyCode.Escape, Button.Cancel },
		{ KeyCode.LeftArrow, Button.Left },
		{ KeyCode.RightArrow, Button.Right },
		{ KeyCode.Q, Button.PageLeft },
		{ KeyCode.E, Button.PageRight },
		{ KeyCode.M, Button.Minimap },
	};

	const string GlyphSheet = "Sprites/glyphs";

	readonly BoolReactiveProperty hasController = new BoolReactiveProperty(false);
	public IReadOnlyReactiveProperty<bool> HasController {
		get { return hasController; }
	}

	bool confirmationOpen;

	void Start() {
		Game.gameStream.EventsOfType<SystemEvent>().Subscribe(e => {
			if (e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED) confirmationOpen = true;
			if (e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED) confirmationOpen = false;
		}).AddTo(this);
	}

	void Update() {
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
			hasController.Value = false;
		}
		foreach (var pair in keyLayout) {
			if (Input.GetKeyDown(pair.Key)) {
				hasController.Value = true;
				Press(pair.Value);
			}
		}
	}

	void Press(Button button) {
		switch (button) {
			case Button.Confirm:
				// Answers yes to an open confirmation window; otherwise accepts in menus and panels
				// and enters the trigger under a world button.
				if (confirmationOpen) {
					Publish(PlayerAction.ActionType.UI_YES);
					break;
				}
				Publish(PlayerAction.ActionType.UI_NEXT);
				Publish(PlayerAction.ActionType.ENTER);
				break;
			case Button.Cancel:
				Publish(PlayerAction.ActionType.UI_CLOSE);
				break;
			case Button.Left:
				Publish(PlayerAction.ActionType.UI_LEFT);
				break;
			case Button.Right:
				Publish(PlayerAction.ActionType.UI_RIGHT);
				break;
			case Button.PageLeft:
				Publish(PlayerAction.ActionType.UI_PAGE_LEFT);
				break;
			case Button.PageRight:
				Publish(PlayerAction.ActionType.UI_PAGE_RIGHT);
				break;
			case Button.Minimap:
				Publish(PlayerAction.ActionType.TOGGLE_MINIMAP);
				break;
		}
	}

	static void Publish(PlayerAction.ActionType type) {
		Game.gameStream.Publish(new PlayerAction { type = type });
	}

	/// <summary>
	/// The glyph of a button (missing art: placeholders named after the button in Sprites/glyphs);
	/// null for None.
	/// </summary>
	public Sprite GetGlyph(int buttonId) {
		var button = (Button)buttonId;
		if (button == Button.None) {
			return null;
		}
		return SpriteLoader.Get(GlyphSheet, button.ToString());
	}
}
