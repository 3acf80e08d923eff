/*
 * Tests that open cutscene scenes through a GameFixture and end them by sending OnCutsceneEnd.
 * They then check which scenes GameFixture.Loaded lists, the pause state, the chosen language and
 * the music. The intro test holds and releases the mouse button for measured times to check its
 * skip.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class J21_CutsceneTests
{
	// The cutscene's timeline ends.
	static void End(GameFixture game, string scene)
	{
		Host.Send(scene, "OnCutsceneEnd");
		// Two seconds let the following scene change finish before Loaded is read.
		game.Step(2);
	}

	[Fact]
	public void J21_CutscenesHandOnToLanguageSelection_ThePrologue_AndTheWorldMap()
	{
		using var game = new GameFixture();
		try
		{
			game.Open("Cutscene_Gardaro");
			Assert.True(Game.instance.IsPaused);
			End(game, "Cutscene_Gardaro");
			// With no saved language, the first cutscene hands on to language selection.
			Assert.Equal(new[] { "LanguageSelect" }, GameFixture.Loaded());

			// A language chosen before.
			PlayerPrefs.SetString("Language", "French");
			game.Open("Cutscene_Gardaro");
			End(game, "Cutscene_Gardaro");
			Assert.Equal(new[] { "Cutscene_Prologue" }, GameFixture.Loaded());
			Assert.Equal(LanguageCode.French, LocalizationManager.instance.currentLanguage);

			game.Open("Cutscene_LeaveFoundersIsle");
			End(game, "Cutscene_LeaveFoundersIsle");
			// Ending this cutscene leaves it loaded while the next one loads beside it.
			Assert.Equal(new[] { "Cutscene_LeaveFoundersIsle", "Cutscene_EnterFelingard" }, GameFixture.Loaded());
			End(game, "Cutscene_EnterFelingard");
			Assert.Equal(new[] { GardaroConstants.MainWorldMap }, GameFixture.Loaded());
			Assert.False(Game.instance.IsPaused);
			Assert.Empty(Engine.Errors);
		}
		finally
		{
			// English is restored even when an assertion fails, so the French choice made here
			// does not stay set.
			LocalizationManager.instance.SetLanguage("English");
		}
	}

	[Fact]
	public void Intro_SkippedOnlyAfterHoldingForPressDuration()
	{
		using var game = new GameFixture();
		game.Open("Cutscene_Intro");
		var audio = Game.instance.audioManager;
		var hint = game.Find("Cutscene_Intro/BottomCenter").GetComponent<CanvasGroup>();
		Assert.Equal("drakoth", audio.currentMusic);
		Assert.Equal(0, hint.alpha);

		// Two presses that together last longer than pressDuration (1 s), each shorter.
		for (int i = 0; i < 2; i++)
		{
			Engine.SetMouseButton(0, true);
			// Each press lasts 0.8 s, under the 1 s duration, so the two together reach 1.6 s
			// without skipping. The time held does not add up across presses.
			game.Step(0.8f);
			Assert.Equal(1, hint.alpha);
			Engine.SetMouseButton(0, false);
			game.Step(0.6f);
			Assert.Equal(0, hint.alpha);
		}
		Assert.False(Game.instance.sceneManager.IsInTransition);
		Assert.Equal("drakoth", audio.currentMusic);

		Engine.SetMouseButton(0, true);
		// A single 1.1 s hold passes the duration and starts the transition.
		game.Step(1.1f);
		Assert.True(Game.instance.sceneManager.IsInTransition);
		Assert.Equal(Color.white.b, game.Find("Game/GUI/Transition").GetComponent<SceneTransition>().maskColor.b);
		game.Step(1);
		Engine.SetMouseButton(0, false);
		game.Step(1);
		Assert.Equal(new[] { GardaroConstants.MainWorldMap }, GameFixture.Loaded());
		// Reaching the world map from the intro leaves no music playing.
		Assert.Null(audio.currentMusic);
		Assert.Empty(Engine.Errors);
	}
}
