using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

// The town quest board on the GUI canvas (Game/GUI/TownBoard/Panel, items under
// Panel/QuestList/Viewport/Content), opened by the panel system's part for towns (TownBoardHost).
public static partial class Scenes
{
	static void BuildTownBoard(GameObject gui)
	{
		var board = Obj("TownBoard", gui, true);
		var root = Obj("Panel", board, true);
		var list = Obj("QuestList", root, true);
		var viewport = Obj("Viewport", list, true);
		var content = Obj("Content", viewport, true);
		var scroll = Add<ScrollRect>(list, "viewport", viewport.transform, "content", content.transform);
		var background = Obj("Background", root, true);

		var item = Prefab("QuestListItem");
		((RectTransform)item.transform).sizeDelta = new Vector2(400, 100);
		var reward = Obj("Reward", item, true);
		var gold = Obj("Gold", reward, true);
		var exp = Obj("Exp", reward, true);
		Add<QuestListItem2>(item, "panel", Image("Panel", item), "button", Button("Button", item),
			"questLevelLabel", Text("LevelLabel", item, ""), "title", Text("Title", item, ""), "rewardLevelLabel", Text("RewardLabel", reward, ""),
			"rewardGroup", reward, "goldGroup", gold, "expGroup", exp, "gold", Text("Text", gold, ""), "exp", Text("Text", exp, ""),
			"questLevel", Text("Level", item, ""), "underlay", Image("Underlay", item),
			"overlay", Image("Overlay", item), "notice", Image("Notice", item));

		var panel = Add<TownPanel>(root, "scrollRect", scroll, "contentTransform", content.transform,
			"backgroundLayout", background, "backgroundText", Text("Title", background, ""), "backgroundTextParagraph", Text("Paragraph", background, ""),
			"backgroundButton", Button("Abandon", background), "foregroundLayout", Obj("Foreground", root, true), "questList", list,
			"questListItemPrefab", item, "closeAction", Image("Close", root));
		root.SetActive(false);
		Add<TownBoardHost>(board, "panel", panel, "towns", new Dictionary<string, StaticTownData> {
			{ "village", new StaticTownData { questIds = new[] { "lost_kitten", "waters_one" } } } });
	}
}

/// <summary>
/// The panel system's part for towns (not written in src), as the host plays it: TownAction ENTER
/// opens the town's quest board (TownPanel.SetData), UI_CLOSE closes it; a selected quest is
/// started and ABANDON_QUEST abandons the side quest (the player's confirmation taken as yes).
/// </summary>
public class TownBoardHost : MonoBehaviour
{
	public TownPanel panel;
	public Dictionary<string, StaticTownData> towns;

	void Start()
	{
		var towns = Game.gameStream.EventsOfType<TownAction>();
		towns.Where(a => a.type == TownAction.ActionType.ENTER).Subscribe(a => {
			panel.gameObject.SetActive(true);
			panel.SetData(this.towns[a.townId]);
		}).AddTo(this);
		towns.Where(a => a.type == TownAction.ActionType.SELECT_QUEST)
			.Subscribe(a => Game.gameStream.Publish(new TownAction { type = TownAction.ActionType.START_QUEST, questId = a.questId })).AddTo(this);
		towns.Where(a => a.type == TownAction.ActionType.ABANDON_QUEST).Subscribe(_ => Game.instance.questManager.AbandonSideQuest()).AddTo(this);
		Game.gameStream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_CLOSE)
			.Subscribe(_ => panel.gameObject.SetActive(false)).AddTo(this);
	}
}
