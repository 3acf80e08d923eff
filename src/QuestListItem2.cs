/*
 * A quest board entry that shows one quest's required level, rewards and state, and reports
 * pointer activity to whatever owns it. SetData stores the quest and redraws everything from it. A
 * click on either the panel or the button then publishes a SELECT_QUEST town action for that
 * quest. Pointer enter, exit, down and up are raised again as C# events that carry the item
 * itself, so a parent list can react to hovering and pressing.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuestListItem2 : MonoBehaviour
{
	[SerializeField]
	Image panel;
	[SerializeField]
	Button button;
	[SerializeField]
	TextMeshProUGUI questLevelLabel;
	[SerializeField]
	TextMeshProUGUI title;
	[SerializeField]
	TextMeshProUGUI rewardLevelLabel;
	[SerializeField]
	GameObject rewardGroup;
	[SerializeField]
	GameObject goldGroup;
	[SerializeField]
	GameObject expGroup;
	[SerializeField]
	TextMeshProUGUI gold;
	[SerializeField]
	TextMeshProUGUI exp;
	[SerializeField]
	TextMeshProUGUI questLevel;
	[SerializeField]
	TextMeshProUGUI questLevelLocked;
	[SerializeField]
	Image underlay;
	[SerializeField]
	Image overlay;
	[SerializeField]
	Image notice;
	[SerializeField]
	GamepadButton gamepadHint;

	/// <summary>
	/// Only SetData assigns this, and the click handler in Start reads it, so SetData must run
	/// before the first click arrives.
	/// </summary>
	public Quest quest { get; private set; }

	Sprite completedSprite;
	Sprite lockedSprite;
	Sprite availableSprite;
    Color greenTextColor = default(Color);
    Color redTextColor = default(Color);
    Color brownTextColor = default(Color);

	public event System.Action<QuestListItem2> OnMouseOver;
	public event System.Action<QuestListItem2> OnMouseOut;
	public event System.Action<QuestListItem2> OnMouseDown;
	public event System.Action<QuestListItem2> OnMouseUp;

	void Awake()
	{
		// The sprites and colours are cached once here, and each SetData call picks among them.
		completedSprite = SpriteLoader.Get("Sprites/ui", "UI_questboard_paper_05");
		lockedSprite = SpriteLoader.Get("Sprites/ui", "UI_questboard_paper_04");
		availableSprite = SpriteLoader.Get("Sprites/ui", "UI_questboard_paper_03");

		greenTextColor = Game.instance.staticGameData.values.typography.mediumGreenTextColor;
		redTextColor = Game.instance.staticGameData.values.typography.redTextColor;
		brownTextColor = Game.instance.staticGameData.values.typography.brownTextColor;

		questLevelLabel.BindText(StringKey.QST_LEVEL_LABEL, FontType.Primary);
		rewardLevelLabel.BindText(StringKey.QST_REWARD_LABEL, FontType.Primary);
	}

	void Start()
	{
		// Either click source leads to the same handler, and AddTo ends the subscription when this
		// object is destroyed.
		Observable.Merge(
			panel.OnPointerClickAsObservable().AsUnitObservable(),
			button.OnClickAsObservable()
		).Subscribe(_ =>
		{
			// Locked or completed quests ignore clicks and play no sound; these are the same
			// states in which the overlay is shown.
			if (!quest.isUnlocked || quest.isComplete)
			{
				return;
			}

			Game.instance.audioManager.PlayButtonPress(false);
			Game.gameStream.Publish(
				new TownAction()
				{
					type = TownAction.ActionType.SELECT_QUEST,
					questId = quest.questId
				}
			);
		})
		.AddTo(this);

		panel.OnPointerEnterAsObservable().Subscribe((PointerEventData e) =>
		{
			OnMouseOver?.Invoke(this);
        });

		panel.OnPointerDownAsObservable().Subscribe((PointerEventData e) =>
		{
            OnMouseDown?.Invoke(this);

			// Each press arms a one-shot listener for the next release, so OnMouseUp fires once
			// per press and that listener then completes.
			panel.OnPointerUpAsObservable().Take(1)
				.SubscribeWithState(this, (e2, state) =>
			 	{
					OnMouseUp?.Invoke(state);
			 	});
		});

		panel.OnPointerExitAsObservable().Subscribe((PointerEventData e) =>
		{
			OnMouseOut?.Invoke(this);
        });
	}

	public void SetData(Quest quest)
	{
		this.quest = quest;

		gold.text = quest.reward.gold.ToString();
		goldGroup.SetActive(quest.reward.gold > 0);
		exp.text = quest.reward.exp.ToString();
		expGroup.SetActive(quest.reward.exp > 0);

		int playerLevelValue = Game.instance.gameData.player.progression.level.Value;

		// The level turns red while the player is below the prerequisite; for completed quests the
		// branch below replaces this colour and text.
		questLevel.color = quest.isLevelPrereqMet ? brownTextColor : redTextColor;

		questLevel.text = quest.prereq.level.ToString();

		rewardGroup.SetActive(!quest.isComplete);

		// Items are reused across quests, so any pulse left from a previous call is stopped, and
		// the scale is reset because a killed tween leaves it partway.
		notice.transform.DOKill();
		notice.transform.localScale = Vector3.one;

		// Every newly shown quest starts out unselected.
		SetSelected(false);

		if (quest.isComplete)
		{
			notice.sprite = completedSprite;
			title.text = quest.title.ToString();
			questLevel.color = greenTextColor;
			questLevel.text = LocalizationManager.instance.GetString(StringKey.GNR_COMPLETE);

			button.interactable = false;
		}
		else
		{
			notice.sprite = quest.isLevelPrereqMet ? availableSprite : lockedSprite;
			title.text = quest.title.ToString();

			button.interactable = true;

			if (!quest.isComplete)
			{
				// The notice pulses between scale 1 and 1.05 every half second and keeps looping
				// until the DOKill in the next SetData.
				notice.transform.DOScale(1.05f, 0.5f).SetLoops(-1, LoopType.Yoyo);
			}
		}

		overlay.gameObject.SetActive(!quest.isUnlocked || quest.isComplete);
	}

	public void SetSelected(bool selected)
	{
		// Pale tan marks an unselected item and strong yellow-orange a selected one.
		underlay.color = !selected ? 
			new Color32(235, 211, 156, 255) :
			new Color32(255, 199, 0, 255);
	}

	public Vector2 GetSizeDelta()
	{
		// Returns the item's RectTransform sizeDelta, which the caller can use to lay items out.
		return gameObject.GetComponent<RectTransform>().sizeDelta;
	}
}
