/*
 * Checks the scene manager in three areas: the fade with loading dots on a scene change, pushing a
 * scene over another and popping back to the very objects left below, and the scene info lookup
 * that falls back to the name prefix when a scene is not in the database.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J07_SceneTests
{
	[Fact]
	public void J07_ChangeSceneFadesTheMaskWithLoadingDots()
	{
		using var game = new GameFixture();
		var scenes = Game.instance.sceneManager;
		var effect = game.Find("Game/GUI/Transition").GetComponent<SceneTransition>();
		var dots = effect.GetComponentsInChildren<TextMeshProUGUI>(true);
		Assert.False(effect.enabled);

		game.Click("Title/Menu/Content/Normal/NewGame");
		// 0.35 s into the change, the mask is between half and nearly full and one dot shows; 0.3
		// s later a second dot shows.
		game.Step(0.35f);
		Assert.True(scenes.IsInTransition);
		Assert.True(effect.enabled);
		Assert.InRange(effect.maskValue, 0.5f, 0.99f);
		Assert.Equal(Color.black.r, effect.maskColor.r);
		Assert.Equal(1, dots.Count(d => d.enabled));
		game.Step(0.3f);
		Assert.Equal(2, dots.Count(d => d.enabled));

		// One more second ends the transition: effect off, mask back to 0, no dots, only the world
		// map loaded, and the game unpaused.
		game.Step(1);
		Assert.False(scenes.IsInTransition);
		Assert.False(effect.enabled);
		Assert.Equal(0, effect.maskValue);
		Assert.DoesNotContain(dots, d => d.enabled);
		Assert.Equal(new[] { GardaroConstants.MainWorldMap }, GameFixture.Loaded());
		Assert.Equal(SceneType.Overworld, scenes.currentScene.type);
		Assert.False(Game.instance.IsPaused);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PushThenPop_ReturnsToTheSceneBelowAsItWas()
	{
		using var game = new GameFixture().NewGame();
		var scenes = Game.instance.sceneManager;
		var events = GameFixture.Record<SceneEvent>();
		var worldMap = SceneManager.GetActiveScene();
		var triggers = game.Find("Triggers");
		var cave = game.Find("Triggers/cave_001");

		scenes.PushScene("Cave_001");
		game.Step(2);
		Assert.Equal(new[] { GardaroConstants.MainWorldMap, "Cave_001" }, GameFixture.Loaded());
		Assert.Equal("Cave_001", SceneManager.GetActiveScene().name);
		// While the cave is on top, every root object of the world map is inactive.
		Assert.DoesNotContain(worldMap.GetRootGameObjects(), r => r.activeSelf);
		Assert.Equal(SceneType.Cave, scenes.currentScene.type);
		Assert.Equal(5, scenes.currentScene.level);

		scenes.PopScene();
		game.Step(2);
		Assert.Equal(new[] { GardaroConstants.MainWorldMap }, GameFixture.Loaded());
		Assert.Equal(worldMap, SceneManager.GetActiveScene());
		Assert.All(worldMap.GetRootGameObjects(), r => Assert.True(r.activeSelf));
		// Popping must reactivate the same objects and keep their own states: the cave trigger is
		// on and goto_village is still off.
		Assert.Same(triggers, game.Find("Triggers"));
		Assert.True(cave.activeSelf);
		Assert.False(game.Find("Triggers/goto_village").activeSelf);
		Assert.Equal(SceneType.Overworld, scenes.currentScene.type);
		Assert.False(Game.instance.IsPaused);
		Assert.False(scenes.IsInTransition);
		// A push and a pop each give a started event, then entered or exited, then completed.
		Assert.Equal(new[] {
			SceneEvent.EventType.TransitionStarted, SceneEvent.EventType.Entered, SceneEvent.EventType.TransitionCompleted,
			SceneEvent.EventType.TransitionStarted, SceneEvent.EventType.Exited, SceneEvent.EventType.TransitionCompleted }, events.Select(e => e.type));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PushFromTheTitle_ThenPop_ShowsTheTitleAgain()
	{
		using var game = new GameFixture();
		var scenes = Game.instance.sceneManager;
		scenes.PushScene("KitCat");
		game.Step(2);
		Assert.False(game.Find("Title").activeSelf);

		scenes.PopScene();
		game.Step(2);
		Assert.True(game.Find("Title").activeSelf);
		// Popping back to the title restores the loader scene, so the game is paused again.
		Assert.True(game.Find("Loading").activeSelf);
		Assert.Equal(SceneType.Loader, scenes.currentScene.type);
		Assert.True(Game.instance.IsPaused);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SceneNamesMissingFromTheDatabase_FallBackByPrefix()
	{
		using var game = new GameFixture();
		var scenes = Game.instance.sceneManager;
		var cases = new Dictionary<string, SceneType> {
			{ "Subscene_Bakery", SceneType.Subscene }, { "Cave_042", SceneType.Cave }, { "Cutscene_Ending", SceneType.Cutscene },
			{ "Dungeon_7", SceneType.Dungeon }, { "Town_Felingard", SceneType.Overworld },
			// The database comes first.
			{ "Subscene_MewGameEnd", SceneType.MewGameEnd }, { "LanguageSelect", SceneType.Menu } };
		foreach (var c in cases) Assert.Equal(c.Value, scenes.GetSceneInfo(c.Key).type);
		// A scene found only by its prefix has no filename, while one in the database keeps its
		// own.
		Assert.Null(scenes.GetSceneInfo("Cave_042").filename);
		Assert.Equal("Cave_001", scenes.GetSceneInfo("Cave_001").filename);
		// The boot scene is a loader: the game stays paused on the title.
		Assert.Equal(SceneType.Loader, scenes.currentScene.type);
		Assert.True(Game.instance.IsPaused);
	}
}
