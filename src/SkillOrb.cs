/*
 * A skill orb whose icon fills from the bottom as rage builds. UpdateButton assigns the skill and
 * hides the orb when there is none. A click publishes a USE skill action, and rage-generated or
 * used events refresh the fill and whether the button can be pressed.
 */
using DG.Tweening;
using UnityEngine.UI;
using UniRx;

public class SkillOrb : UnityEngine.MonoBehaviour
{
	Skill skill;

	[UnityEngine.SerializeField]
	Button button;
	[UnityEngine.SerializeField]
	RectMask2D mask;
	[UnityEngine.SerializeField]
	Image image;

	void Awake()
	{
		// The references are looked up here, which replaces any serialized assignments.
		image = gameObject.GetComponent<Image>();
		mask = gameObject.GetComponentInChildren<RectMask2D>();
		button = mask.gameObject.GetComponentInChildren<Button>();
	}

	void Start()
	{
		var stream = Game.gameStream;
		button.OnClickAsObservable().Subscribe(_ =>
		{
			if (skill == null) return;
			stream.Publish(new SkillAction
			{
				type = SkillAction.ActionType.USE,
				skill = skill
			});
		});

		// Events from any skill refresh this orb, because the event itself is not checked against
		// this orb's skill.
		stream.EventsOfType<SkillEvent>()
			  .Where(e => e.type == SkillEvent.EventType.RAGE_GENERATED || e.type == SkillEvent.EventType.USED)
			  .Subscribe(e =>
			  {
				  UpdateButtonRage();
			  }).AddTo(this);
	}

	public void UpdateButton(Skill skill)
	{
		this.skill = skill;

		gameObject.SetActive(skill != null);
		if (skill != null)
		{
			button.image.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.iconId);
			image.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.iconId);
			// The background copy of the icon is darkened to 30%, so the masked full-colour icon
			// on top shows how far it has filled.
			image.color = new UnityEngine.Color(0.3f, 0.3f, 0.3f);
			UpdateButtonRage();
		}
	}

	public void UpdateButtonRage()
	{
		if (skill != null)
		{
			// The button can be pressed only once rage reaches the skill's cost.
			button.interactable = skill.rage >= skill.data.rageCost;

			float percentFilled = (float)skill.rage / skill.data.rageCost;
			UnityEngine.Vector2 width = button.GetComponent<UnityEngine.RectTransform>().sizeDelta;
			// The mask height is 1 plus the filled fraction of the button's height: 5 rage of a 10
			// cost on a 100-high button gives 51, tweened over 0.25 seconds.
			mask.rectTransform.DOSizeDelta(new UnityEngine.Vector2(width.x, 1 + (percentFilled * width.y)), 0.25f);
		}
	}
}
