/*
 * Shows an upgraded skill's icon and name, counts the level text up from the previous level to the
 * new one with a color highlight, and bobs an arrow up and down. Each left mouse press while the
 * panel updates publishes UI_NEXT on the game stream.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using Image = UnityEngine.UI.Image;
using Vector2 = UnityEngine.Vector2;

public class SkillUpgradedPanel : MonoBehaviour {
  [SerializeField] private Image panel;
  [SerializeField] private Image icon;

  [FormerlySerializedAs("name")] [SerializeField]
  private TextMeshProUGUI skillName;

  [SerializeField] private TextMeshProUGUI level;
  [SerializeField] private Image arrow;
  [SerializeField] private TextMeshProUGUI hint;

  string equipSkillHintText;

  Vector2 cachedArrowPosition;

  void Awake() {
    equipSkillHintText = LocalizationManager.instance.GetString(StringKey.GNR_EQUIP_SKILL_HINT);
    // Stored so each SetData can put the arrow back at its resting spot before starting a new
    // bounce.
    cachedArrowPosition = arrow.rectTransform.anchoredPosition;
  }

  void Update() {
    if (Input.GetMouseButtonDown(0)) {
      Game.gameStream.Publish(new PlayerAction() {
        type = PlayerAction.ActionType.UI_NEXT
      });
    }
  }

  public void SetData(Skill skill) {
    // Kills the previous endless yoyo tween first; otherwise each call would stack another one on
    // the arrow.
    arrow.rectTransform.DOKill();
    arrow.rectTransform.anchoredPosition = cachedArrowPosition;
    arrow.rectTransform.DOLocalMoveY(-15, 0.2f).SetLoops(-1, LoopType.Yoyo);

    skillName.text = skill.data.name.ToString();
    icon.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.iconId);

    Color stand = Game.instance.staticGameData.values.typography.brownTextColor;
    Color highlight = Game.instance.staticGameData.values.typography.mediumGreenTextColor;

    // Starts one below the new level, so level 3 shows 2 before AnimateText moves it to 3.
    level.text = (skill.level - 1).ToString();
    AnimationUtils
        .AnimateText(ref level, skill.level, 0.5f, 0.5f, stand, highlight);
  }
}
