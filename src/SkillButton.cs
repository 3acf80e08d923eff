/*
 * Copies two flags into the button's animator parameters every frame; the parameter hashes are
 * computed once in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;

public class SkillButton : MonoBehaviour
{
	[SerializeField]
	Button button;
	[SerializeField]
	Animator buttonAnimator;
	[SerializeField]
	Image icon;
	[SerializeField]
	TextMeshProUGUI manaCostText;

	int equippedHash;
	int usableHash;
	bool equipped;
	bool usable;

	void Awake()
	{
	}

	void Start()
	{
		// The hashes are computed once, so Update does not hash the strings on each SetBool call.
		equippedHash = Animator.StringToHash("Equipped");
		usableHash = Animator.StringToHash("Usable");
	}

	void Update()
	{
		buttonAnimator.SetBool(equippedHash, equipped);
		buttonAnimator.SetBool(usableHash, usable);
	}

	public void UpdateButton(Skill skill)
	{
	}
}
