/*
 * Floats an interaction button over a GameTrigger in the world and moves it every LateUpdate by
 * converting the trigger's world position to a canvas point. ShowButton picks the sprite, sound,
 * cost or level text, pivot and clickability from the trigger's concrete type and whether it can
 * be entered. ShowButtonAnimated and HideButtonAnimated wrap it in DOTween scale tweens, and these
 * rely on the rectTransform and sprites that Awake sets up. Start subscribes to pause, pointer,
 * skill and combat streams and calls ShowButton again when combat state or altar skills change. A
 * pointer press followed by a release publishes an ENTER player action.
 */
using System;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WorldButton : MonoBehaviour
{
	
	private static readonly string string_Interact = "Interact";
	public Button button;
	public GamepadButton hint;

	/// <summary>
	/// Set only by ShowButton; while the object is active, UpdateButtonPosition dereferences it
	/// every frame.
	/// </summary>
	public GameTrigger trigger
	{
		get;
		private set;
	}

	private string soundId;

	[SerializeField]
	private IconText iconText;
	private Sprite goldIcon;

	[SerializeField]
	private LayoutElement layoutElement;

	private Sprite enterSprite;
	private Sprite buySprite;
	private Sprite talkSprite;
	private Sprite inspectSprite;
	private Sprite catnapSprite;
	private Sprite noKeySprite;
	private Sprite noEnterSprite;

	private RectTransform rectTransform;
	/// <summary>
	/// Base scale for all tweens: it is 1.3 on small devices, so the idle pulse peaks at 1.1 × 1.3
	/// = 1.43.
	/// </summary>
	private float desiredScale = 1f;

	[SerializeField]
	private CanvasGroup cg;

	private bool canClick;

	public event Action OnButtonPress;

	public void ShowButtonAnimated(GameTrigger trigger, bool canEnter)
	{
		ShowButton(trigger, canEnter);

		gameObject.SetActive(true);

		// Stops a running hide or pulse tween without completing it, so a pending hide's
		// OnComplete cannot deactivate the button after it has been shown again.
		rectTransform.DOKill(false);
		rectTransform.localScale = Vector3.zero;
		rectTransform.DOScale(desiredScale, 0.25f).SetEase(Ease.OutBack).OnComplete(delegate
		{
			// Snaps to the exact scale after the OutBack overshoot, so the endless yoyo swings
			// between desiredScale and 1.1 × desiredScale.
			rectTransform.localScale = Vector3.one * desiredScale;

			// Looping after entry finishes
			rectTransform.DOScale(1.1f * desiredScale, 0.5f).SetLoops(-1, LoopType.Yoyo);
		});
	}

	public void HideButtonAnimated()
	{
		// An inactive button is left as it is; an active one deactivates only once the 0.25 s
		// shrink has finished.
		if (gameObject.activeInHierarchy)
		{
			rectTransform.DOKill(false);
			
			rectTransform.DOScale(0f, 0.25f).SetEase(Ease.InExpo).OnComplete(delegate
			{
				gameObject.SetActive(false);
			});
		}
	}

	/// <summary>
	/// Hides at once with no tween, leaving zero scale so a later animated show grows from nothing.
	/// </summary>
	public void HideButton()
	{
		rectTransform.DOKill(false);
		rectTransform.localScale = Vector3.zero;
		gameObject.SetActive(false);
	}

	public void ShowButton(GameTrigger trigger, bool canEnter)
	{
		this.trigger = trigger;
		UpdateButtonPosition();

		// Clears the sound, icon and text so nothing from the previous trigger carries over.
		soundId = null;
		iconText.SetIcon(null);
		layoutElement.enabled = false;
		iconText.SetText(string.Empty);

		// Chest Tweaks
		ChestTrigger chest = trigger as ChestTrigger;
		var hasGoldKey = false;
		// Outside the KitCat and MewGameEnd scenes, a gold chest stays locked until GoldChest is
		// unlocked; canEnter is then forced false and hasGoldKey selects noKeySprite further down.
		if (chest != null && Game.instance.sceneManager.currentScene.type != SceneType.KitCat && Game.instance.sceneManager.currentScene.type != SceneType.MewGameEnd)
		{
			if (chest.type == ChestType.Gold && !Game.instance.IsUnlocked(Unlockables.GoldChest))
			{
				canEnter = false;
				hasGoldKey = true;
			}
		}

		ArcaneAltarTrigger arcaneAltarTrigger = trigger as ArcaneAltarTrigger;
		if (arcaneAltarTrigger != null)
		{
			var skill = Game.instance.skillManager.GetSkill(arcaneAltarTrigger.skillId);
			// An altar at max level shows the MAX text; that text is kept because canEnter is
			// false, which skips the branch that would overwrite it with a cost.
			if (skill.level >= skill.data.maxLevel)
			{
				iconText.SetIcon(null);
				layoutElement.enabled = false;
				iconText.SetText(LocalizationManager.instance.GetString(StringKey.GNR_MAX));
				canEnter = false;
			}
		}

		TownTrigger town = trigger as TownTrigger;
		CaveTrigger cave = trigger as CaveTrigger;
		CatnapTrigger catnap = trigger as CatnapTrigger;

		// The first matching trigger type wins, in this order: message, chest, altar, town,
		// catnap, then everything else, caves included.
		if (canEnter)
		{
			MessageTrigger message = trigger as MessageTrigger;
			if (message != null)
			{
				if (message.metaType == MetaType.Monument)
				{
					button.image.sprite = inspectSprite;
				}
				else
				{
					button.image.sprite = talkSprite;
				}

				soundId = SoundEffect.InteractGeneral;
			}
			else if (chest != null)
			{
				// In the KitCat scene chests are bought, so the cost is shown next to the gold
				// icon.
				var isKitCat = (Game.instance.sceneManager.currentScene.type == SceneType.KitCat);

				if (isKitCat)
				{
					button.image.sprite = buySprite;
					iconText.SetIcon(goldIcon);
					layoutElement.enabled = true;
					iconText.SetText(Game.instance.chestManager.GetChestCost(chest.type));
				}
				else
				{
					button.image.sprite = inspectSprite;
				}

				soundId = SoundEffect.InteractChestTrigger;
			}
			else if (arcaneAltarTrigger != null)
			{
				button.image.sprite = buySprite;

				var skill = Game.instance.skillManager.GetSkill(arcaneAltarTrigger.skillId);
				iconText.SetIcon(goldIcon);
				layoutElement.enabled = true;
				iconText.SetText(Game.instance.skillManager.GetSkillUpgradeCost(skill));

				soundId = SoundEffect.InteractGeneral;
			}
			else if (town != null)
			{
                button.image.sprite = inspectSprite;
			}
			else if (catnap != null)
			{
                button.image.sprite = catnapSprite;
				soundId = SoundEffect.InteractGeneral;
			}
			else
			{   
				// Caves show their scene level; every other trigger falls through to the plain
				// enter sprite with no sound.
				if (cave != null)
				{
					iconText.SetText(string.Format(LocalizationManager.instance.GetString(StringKey.GNR_LEVEL_FORMAT), Game.instance.sceneManager.GetSceneInfo(cave.caveId).level));
				}
                button.image.sprite = enterSprite;
			}

			// A bottom-centre pivot makes an enterable button sit above its anchor, while disabled
			// buttons are centred on it.
			rectTransform.pivot = new Vector2(0.5f, 0f);
		}
		else
		{
            button.image.sprite = hasGoldKey ? noKeySprite : noEnterSprite;
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
		}

		// Turning off both the raycast target and interactable means a disabled button neither
		// takes clicks nor receives pointer highlight events.
		button.image.raycastTarget = canEnter;
		button.interactable = canEnter;
		hint.gameObject.SetActive(false);
	}

	public void PlayButtonSound()
	{
		// Triggers that set no sound, such as town, cave and disabled buttons, play nothing.
		if (!string.IsNullOrEmpty(soundId))
		{
			Game.instance.audioManager.PlayEffect(soundId);
		}
	}

	private void Awake()
	{
		rectTransform = button.transform as RectTransform;

		if (Game.instance.gameData.system.IsSmallDevice)
		{
			desiredScale = 1.3f;
		}

		hint.gameObject.SetActive(false);

		goldIcon = SpriteLoader.Get("Sprites/ui", "UI_iconGold");
		enterSprite = SpriteLoader.Get("Sprites/ui", "UI_enter_button");
		buySprite = SpriteLoader.Get("Sprites/ui", "UI_buy_button");
		talkSprite = SpriteLoader.Get("Sprites/ui", "UI_talk_button");
		inspectSprite = SpriteLoader.Get("Sprites/ui", "UI_inspect_button");
		catnapSprite = SpriteLoader.Get("Sprites/ui", "UI_catnap_button");
		noKeySprite = SpriteLoader.Get("Sprites/ui", "UI_no_key_button");
		noEnterSprite = SpriteLoader.Get("Sprites/ui", "UI_enter_not_button");

        button.image.material = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;
	}

	private void Start()
	{
		// Pausing fades the button out and blocks input; unpausing restores both.
		Game.instance.gameData.system.IsPaused.Subscribe(delegate(bool v)
		{
			cg.interactable = !v;
			cg.blocksRaycasts = !v;
			cg.DOFade(v ? 0f : 1f, 0.3f);
		}).AddTo(this);

		button.OnPointerEnterAsObservable().Subscribe(delegate(PointerEventData e)
		{
			var c = Game.instance.staticGameData.values.tints.buttonHighlightTint;
			// Copies the current alpha so the hover tint changes only RGB and does not undo the
			// pause fade.
			c.a = button.image.GetAlpha();
			button.image.color = c;
		}).AddTo(this);

		button.OnPointerExitAsObservable().Subscribe(delegate(PointerEventData e)
		{
			var c = Color.black;
			c.a = button.image.GetAlpha();
			button.image.color = c;
		}).AddTo(this);

		button.OnPointerDownAsObservable().Subscribe(delegate (PointerEventData e)
		{
			
		}).AddTo(this);

		button.OnPointerUpAsObservable().Subscribe(delegate(PointerEventData e)
		{
			var c = Color.black;
			c.a = button.image.GetAlpha();
			button.image.color = c;

		}).AddTo(this);

		// Each press arms a one-shot release subscription, so one press and its release publish
		// exactly one ENTER action.
		button.OnPointerDownAsObservable().SubscribeWithState(button, delegate(PointerEventData _, Button wb)
		{
			button.OnPointerUpAsObservable().Take(1).Subscribe(delegate (PointerEventData __)
			{
				// Button is clicked!
				Game.gameStream.Publish(new PlayerAction
				{
					type = PlayerAction.ActionType.ENTER
				});
			});
		});

		// While an altar button is visible, obtaining or upgrading a skill rebuilds it so the
		// price or MAX text refreshes; it stays enterable only if the Triggers feature flag is on
		// and the player is out of combat.
		Game.gameStream.EventsOfType<SkillEvent>().Where((SkillEvent e) => gameObject.activeInHierarchy && trigger != null && trigger is ArcaneAltarTrigger).Where((SkillEvent e) => e.type == SkillEvent.EventType.OBTAINED || e.type == SkillEvent.EventType.UPGRADED).SubscribeWithState(this, delegate(SkillEvent e, WorldButton wb)
		{
			var isInCombat = Game.instance.HasFeatureControlFlag(FeatureControls.Triggers) && !Game.instance.gameData.player.combat.isInCombat.Value;
			wb.ShowButton(trigger, isInCombat);
		}).AddTo(this);

		// Entering combat disables a visible button and leaving combat re-enables it, both through
		// ShowButton's canEnter.
		Game.instance.gameData.player.combat.isInCombat.Subscribe(delegate(bool v)
		{
			if (gameObject.activeInHierarchy)
			{
				ShowButton(trigger, !v);
			}
		}).AddTo(this);
	}

	private void UpdateButtonPosition()
	{
		Vector3 position = Game.instance.guiSystem.WorldToCanvasPoint(trigger.transform.position);
		// Lifts the button 0.55 canvas units above the trigger's projected point.
		position.y += 0.55f;
		rectTransform.position = position;
	}

	/// <summary>
	/// Runs after the frame's movement, so the button tracks the trigger without lagging a frame
	/// behind.
	/// </summary>
	private void LateUpdate()
	{
		this.UpdateButtonPosition();
	}
}
