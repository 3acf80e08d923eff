using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	const string Menu = "Title/Menu/Content/Normal/";

	[Fact]
	public void Start_ShowsTitleMenu_ContinueGreyedWithoutSave()
	{
		using var game = new GameFixture();
		Assert.Equal("New Game", game.Text(Menu + "NewGame").text);
		Assert.Equal("Settings", game.Text(Menu + "Settings").text);
		Assert.Equal(Color.gray, game.Text(Menu + "Continue").color);
		Assert.False(game.Find("Title/Menu/Content/Mew").activeSelf);
		Assert.True(Game.instance.IsPaused);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Start_NewGameReachesWorldMap_RestartContinuesSavedGame()
	{
		using var game = new GameFixture();
		game.Click(Menu + "NewGame");
		game.Step(2);
		var data = Game.instance.gameData;
		Assert.Equal(GardaroConstants.MainWorldMap, SceneManager.GetActiveScene().name);
		Assert.True(data.system.GameStarted);
		Assert.False(Game.instance.IsPaused);
		Assert.Equal(1, data.player.progression.level.Value);
		Assert.Equal("MainQuest_001", data.player.quest.currentMainQuest.id);
		Assert.Null(Host.Find("Title"));

		// A fresh game is written once it makes progress: here a quest taken at a town's board.
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		game.Step(1);
		Assert.True(File.Exists(Path.Combine(game.DataDir, SaveManager.SAVE_FILE_NAME)));

		game.Boot();
		Assert.NotEqual(Color.gray, game.Text(Menu + "Continue").color);
		game.Click(Menu + "Continue");
		game.Step(2);
		data = Game.instance.gameData;
		Assert.Equal(GardaroConstants.MainWorldMap, SceneManager.GetActiveScene().name);
		Assert.Equal("lost_kitten", data.player.quest.currentSideQuest.id);
		Assert.True(data.player.quest.isOnSideQuest.Value);
		Assert.Empty(Engine.Errors);
	}
}
