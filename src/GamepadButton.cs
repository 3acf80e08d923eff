/*
 * Picks the sprite for a button-prompt image from the input system's glyphs. A button listed for
 * the running platform takes priority; otherwise the glyph depends on whether a controller is
 * attached. Awake keeps the image's starting sprite as the fallback, and Start deactivates the
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GamepadButton : MonoBehaviour
{
	[SerializeField] InputHandler.Button buttonId = InputHandler.Button.None;

	// Used when there is no controller attached
	[SerializeField] private bool overrideIfNoController;
	[SerializeField] private InputHandler.Button overrideButtonId;
	[SerializeField] private Sprite overrideSprite;

	[SerializeField] private bool hideIfNoController;
	[SerializeField] private bool hideIfController;
	[SerializeField] private bool hideIfInCombat;

	[Header("Platform Overrides")]
	[SerializeField] private PlatformType[] platforms;
	[SerializeField] private InputHandler.Button[] buttonIds;

	private Image icon;
	private Sprite originalSprite;

	private void Awake()
	{
		icon = GetComponent<Image>();
		originalSprite = icon.sprite;
	}

	private void Start()
	{
		icon.gameObject.SetActive(false);
	}

	private void UpdateGlyph(bool hasController)
	{
		// If we have a custom platform override use that butotn ID
		if (platforms != null && buttonIds != null)
		{
			// The platforms and buttonIds arrays are paired by index. The first entry that matches
			// the running platform sets the sprite and returns, which skips the visibility and
			// native-size steps below.
			for (int i = 0; i < platforms.Length; i++)
			{
				var platform = platforms[i];
				var overrideButton = buttonIds[i];

				switch (platform)
				{
					case PlatformType.Switch:
                        if (Application.platform == RuntimePlatform.Switch)
                        {
                            icon.sprite = Game.instance.input.GetGlyph((int)overrideButton);
                            return;
                        }
                        break;
					case PlatformType.PS4:
                        if (Application.platform == RuntimePlatform.PS4)
                        {
                            // On PS4 a None entry restores the editor-assigned sprite instead of
                            // looking up a glyph.
                            if (overrideButton == InputHandler.Button.None)
                            {
                                icon.sprite = originalSprite;
                            }
                            else
                            {
                                icon.sprite = Game.instance.input.GetGlyph((int)overrideButton);
                            }
                            return;
                        }
                        break;

                    case PlatformType.PC:
						if( Application.platform == RuntimePlatform.WindowsPlayer ||
						    Application.platform == RuntimePlatform.WindowsEditor ||
						    Application.platform == RuntimePlatform.OSXPlayer ||
						    Application.platform == RuntimePlatform.OSXEditor ||
						    Application.platform == RuntimePlatform.LinuxPlayer)
						{
							icon.sprite = Game.instance.input.GetGlyph((int)overrideButton);
							return;
						}
						break;
				}
			}
		}

		// default to original sprite
		Sprite sprite = originalSprite;

		// Without a controller, an assigned override sprite wins, otherwise the glyph for
		// overrideButtonId is used. With a controller, buttonId's glyph is used unless it is None,
		// which keeps the original sprite.
		if (!hasController && overrideIfNoController)
		{
            sprite = overrideSprite != null ? sprite = overrideSprite : Game.instance.input.GetGlyph((int)overrideButtonId);
		}
		else if (buttonId != InputHandler.Button.None)
		{
			sprite = Game.instance.input.GetGlyph((int)buttonId);
		}

		icon.sprite = sprite;
		// The image shows with a controller unless hideIfController is set, and without one unless
		// hideIfNoController is set.
		icon.enabled = (hasController && !hideIfController) || (!hasController && !hideIfNoController);
		// This resizes the rect to the chosen sprite's pixel size.
		icon.SetNativeSize();
	}
}
