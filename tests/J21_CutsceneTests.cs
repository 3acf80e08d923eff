using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J21_CutsceneTests
{
	static void Change(GameFixture game, string scene)
	{
		Game.instance.sceneManager.ChangeScene(scene);
		game.Step(2);
	}

	// The cutscene's timeline ends.
	static void End(GameFixture game, string scene)
	{
		Host.Send(scene, "OnCutsceneEnd");
		game.Step(2);
	}

	[Fact]
	public void J21_CutscenesHandOnToLanguageSelection_ThePrologue_AndTheWorldMap()
	{
		using var game = new GameFixture();
		try
		{
			Change(game, "Cutscene_Gardaro");
			Assert.True(Game.instance.IsPaused);
			End(game, "Cutscene_Gardaro");
			Assert.Equal(new[] { "LanguageSelect" }, J07_SceneTests.Loaded());

			// A language chosen before.
			PlayerPrefs.SetString("Language", "French");
			Change(game, "Cutscene_Gardaro");
			End(game, "Cutscene_Gardaro");
			Assert.Equal(new[] { "Cutscene_Prologue" }, J07_SceneTests.Loaded());
			Assert.Equal(LanguageCode.French, LocalizationManager.instance.currentLanguage);

			Change(game, "Cutscene_LeaveFoundersIsle");
			End(game, "Cutscene_LeaveFoundersIsle");
			Assert.Equal(new[] { "Cutscene_LeaveFoundersIsle", "Cutscene_EnterFelingard" }, J07_SceneTests.Loaded());
			End(game, "Cutscene_EnterFelingard");
			Assert.Equal(new[] { GardaroConstants.MainWorldMap }, J07_SceneTests.Loaded());
			Assert.False(Game.instance.IsPaused);
			Assert.Empty(Engine.Errors);
		}
		finally
		{
			LocalizationManager.instance.SetLanguage("English");
		}
	}

	[Fact]
	public void Intro_SkippedOnlyAfterHoldingForPressDuration()
	{
		using var game = new GameFixture();
		Change(game, "Cutscene_Intro");
		var audio = Game.instance.audioManager;
		var hint = game.Find("Cutscene_Intro/BottomCenter").GetComponent<CanvasGroup>();
		Assert.Equal("drakoth", audio.currentMusic);
		Assert.Equal(0, hint.alpha);

		// Two presses that together last longer than pressDuration (1 s), each shorter.
		for (int i = 0; i < 2; i++)
		{
			Engine.SetMouseButton(0, true);
			game.Step(0.8f);
			Assert.Equal(1, hint.alpha);
			Engine.SetMouseButton(0, false);
			game.Step(0.6f);
			Assert.Equal(0, hint.alpha);
		}
		Assert.False(Game.instance.sceneManager.IsInTransition);
		Assert.Equal("drakoth", audio.currentMusic);

		Engine.SetMouseButton(0, true);
		game.Step(1.1f);
		Assert.True(Game.instance.sceneManager.IsInTransition);
		Assert.Equal(Color.white.b, game.Find("Game/GUI/Transition").GetComponent<SceneTransition>().maskColor.b);
		game.Step(1);
		Engine.SetMouseButton(0, false);
		game.Step(1);
		Assert.Equal(new[] { GardaroConstants.MainWorldMap }, J07_SceneTests.Loaded());
		Assert.Null(audio.currentMusic);
		Assert.Empty(Engine.Errors);
	}
}
