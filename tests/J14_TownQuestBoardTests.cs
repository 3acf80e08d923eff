/*
 * Tests for a town's quest board, opened as a player does through the village's world-map button.
 * Listed reads the quest ids of the QuestListItem2 rows in child order. The tests cover row
 * contents, selecting and abandoning a side quest, SetData's filtering and scrolling, the pressed
 * highlight, the complete and all-done states, and a board destroyed while its list is still
 * referenced.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class J14_TownQuestBoardTests
{
	const string Board = "Game/GUI/TownBoard/Panel";
	const string Items = Board + "/QuestList/Viewport/Content";

	// The village's board, opened as a player does: the town's button on the world map.
	static WorldMap OpenVillageBoard()
	{
		var w = new WorldMap();
		w.Enter("town_village");
		w.Press();
		return w;
	}

	/// <summary>
	/// The order of the ids is the order of the rows under Content.
	/// </summary>
	static string[] Listed(WorldMap w) => w.Find(Items).GetComponentsInChildren<QuestListItem2>().Select(i => i.quest.id).ToArray();

	[Fact]
	public void J14_TownQuestBoard()
	{
		using var w = OpenVillageBoard();
		Assert.Contains("TownAction ENTER townId=village", w.Events);
		Assert.Equal(new[] { "lost_kitten" }, Listed(w));
		Assert.Equal("The Lost Kitten", w.Text(Items + "/#0/Title").text);
		Assert.Equal("30", w.Text(Items + "/#0/Reward/Gold/Text").text);

		// Clicking a row's Panel publishes SELECT_QUEST. The half-second step lets the list hide
		// and the background appear.
		w.Click(Items + "/#0/Panel");
		Assert.Contains("TownAction SELECT_QUEST questId=lost_kitten", w.Events);
		w.Step(0.5f);
		// On a side quest the board offers to abandon it.
		Assert.False(w.Find(Board + "/QuestList").activeSelf);
		Assert.Equal("Abandon quest", w.Text(Board + "/Background/Title").text);
		w.Click(Board + "/Background/Abandon");
		Assert.Contains("TownAction ABANDON_QUEST", w.Events);
		// Abandoning publishes ABANDON_QUEST, then brings the list back and hides the background.
		w.Step(0.5f);
		Assert.True(w.Find(Board + "/QuestList").activeSelf);
		Assert.False(w.Find(Board + "/Background").activeSelf);

		// The Close button switches the board off at once, with no step needed.
		w.Click(Board + "/Close");
		Assert.False(w.Find(Board).activeSelf);
	}

	[Fact]
	public void ListsUnlockedQuests_ScrollsToTheLastOpenOne_AllDoneWhenNoneIsUnlocked()
	{
		using var w = OpenVillageBoard();
		var panel = w.Find(Board).GetComponent<TownPanel>();
		var content = panel.contentTransform;
		// Called as the panel system calls it for a town; waters_one waits for MainQuest_001.
		var town = new StaticTownData { questIds = new[] { "lost_kitten", "MainQuest_001", "waters_one", "MainQuest_012" } };
		panel.SetData(town);
		w.Step(0.1f);
		// waters_one is left out because it is still locked.
		Assert.Equal(new[] { "lost_kitten", "MainQuest_001", "MainQuest_012" }, Listed(w));
		// The list scrolls to the last open row, #2, at 175. Once that quest is complete it
		// scrolls to #1, at 75, so one row is 100.
		Assert.Equal(175f, content.anchoredPosition.y);
		// Above the player's level: the level in red on the locked paper.
		Assert.Equal(Game.instance.staticGameData.values.typography.redTextColor, w.Text(Items + "/#2/Level").color);
		Assert.Equal("UI_questboard_paper_04", w.Sprite(Items + "/#2/Notice"));
		// An item is highlighted while pressed.
		var underlay = w.Find(Items + "/#2/Underlay").GetComponent<Image>();
		var press = new PointerEventData(null);
		ExecuteEvents.Execute(w.Find(Items + "/#2/Panel"), press, ExecuteEvents.pointerDownHandler);
		// The underlay turns gold while pressed and goes back to paper beige on release.
		Assert.Equal((Color)new Color32(255, 199, 0, 255), underlay.color);
		ExecuteEvents.Execute(w.Find(Items + "/#2/Panel"), press, ExecuteEvents.pointerUpHandler);
		Assert.Equal((Color)new Color32(235, 211, 156, 255), underlay.color);

		Game.instance.questManager.GetQuest("MainQuest_012").SetIsComplete(true);
		panel.SetData(town);
		Assert.Equal(75f, content.anchoredPosition.y);
		// A completed quest shows "Complete" under its overlay, and clicking it selects nothing.
		Assert.Equal("Complete", w.Text(Items + "/#2/Level").text);
		Assert.True(w.Find(Items + "/#2/Overlay").activeSelf);
		w.Click(Items + "/#2/Panel");
		Assert.DoesNotContain(w.Events, e => e.StartsWith("TownAction SELECT_QUEST"));

		// When no listed quest is unlocked, the board shows its all-done background without the
		// Abandon button.
		panel.SetData(new StaticTownData { questIds = new[] { "waters_one" } });
		Assert.Empty(Listed(w));
		Assert.Equal("All quests completed", w.Text(Board + "/Background/Title").text);
		Assert.True(w.Find(Board + "/Background").activeSelf);
		Assert.False(w.Find(Board + "/Background/Abandon").activeSelf);
		Assert.False(w.Find(Board + "/QuestList").activeSelf);
	}

	[Fact]
	public void ADestroyedBoard_NoLongerFollowsTheSideQuest()
	{
		using var w = OpenVillageBoard();
		var questList = w.Find(Board + "/QuestList");
		Object.Destroy(w.Find(Board));
		// The step lets the destroy happen before the event is published. The side-quest flag is
		// still set, but the list held here is not hidden by the destroyed board.
		w.Step(0.1f);
		w.Publish("TownAction START_QUEST questId=lost_kitten");
		Assert.True(Game.instance.gameData.player.quest.isOnSideQuest.Value);
		Assert.True(questList.activeSelf);
	}
}
