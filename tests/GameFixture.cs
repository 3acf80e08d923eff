using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game booted as example/ boots it, with its data folder (saves) in a fresh temp folder.
/// Boot() again restarts the game on the same folder. Use one per test: using var game = new GameFixture();
/// </summary>
public class GameFixture : IDisposable
{
	public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public GameFixture()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Boot();
	}

	public void Boot()
	{
		Engine.Reset();
		Scenes.RegisterAll();
		Scenes.Boot();
		Step(1);
	}

	/// <summary>
	/// Runs frames at 60 per second.
	/// </summary>
	public void Step(float seconds) => Host.Step(seconds);

	public void Click(string path) => Assert.True(Host.Click(path), path + " is not active");

	public GameObject Find(string path) => Host.Find(path);

	public TextMeshProUGUI Text(string path) => Find(path).GetComponent<TextMeshProUGUI>();

	public string Sprite(string path) => Find(path).GetComponent<UnityEngine.UI.Image>().sprite?.name;

	public void Publish(string evt) => Host.Publish(evt);

	/// <summary>
	/// New game from the title menu: on the world map.
	/// </summary>
	public GameFixture NewGame()
	{
		Click("Title/Menu/Content/Normal/NewGame");
		Step(2);
		return this;
	}

	/// <summary>
	/// The scene changed to through the scene stack, as the game's parts change it.
	/// </summary>
	public GameFixture Open(string scene)
	{
		Game.instance.sceneManager.ChangeScene(scene);
		Step(2);
		Assert.Equal(scene, SceneManager.GetActiveScene().name);
		return this;
	}

	/// <summary>
	/// The panel system closes the message on screen (times messages, one after the other).
	/// </summary>
	public void CloseMessage(int times = 1)
	{
		for (int i = 0; i < times; i++)
		{
			Publish("PanelSystemEvent MESSAGE_HIDDEN");
			Step(0.5f);
		}
	}

	/// <summary>
	/// The player enters (or leaves) the world trigger Triggers/id.
	/// </summary>
	public void Enter(string trigger, bool exit = false)
	{
		Host.Trigger("Triggers/" + trigger, exit);
		Step(0.5f);
	}

	/// <summary>
	/// The events of type T published on the game stream from now on.
	/// </summary>
	public static List<T> Record<T>()
	{
		var list = new List<T>();
		Game.gameStream.EventsOfType<T>().Subscribe(list.Add);
		return list;
	}

	/// <summary>
	/// The loaded scenes that hold objects, bottom first.
	/// </summary>
	public static string[] Loaded() => Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
		.Where(s => s.rootCount > 0).Select(s => s.name).ToArray();

	public string DataFile(string name) => Path.Combine(DataDir, name);

	/// <summary>
	/// A save file of the data folder (save.dat, player.dat, cloud/...).
	/// </summary>
	public T Read<T>(string file) => JsonUtility.FromJson<T>(File.ReadAllText(DataFile(file)));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
	}
}

/// <summary>
/// A new game on the world map, with what the tests of J13, J14 and J19 need: the events
/// published (as the host prints them), the world buttons showing and pressing.
/// </summary>
sealed class WorldMap : GameFixture
{
	public const string Buttons = "Game/GUI/HUD/WorldButtons";
	public readonly List<string> Events = new List<string>();

	public WorldMap()
	{
		NewGame();
		Game.gameStream.EventsOfType<object>().Subscribe(e => Events.Add(Host.Describe(e)));
	}

	// A press of the world button's key, as a player with a controller gives it.
	public void Press()
	{
		Host.Key(KeyCode.Return);
		Step(0.5f);
	}

	// The triggers of the buttons on screen.
	public string[] Shown() => Find(Buttons).GetComponentsInChildren<WorldButton>(true)
		.Where(b => b.gameObject.activeSelf).Select(b => b.trigger.name).ToArray();

	public WorldButton Button(string trigger) => Find(Buttons).GetComponentsInChildren<WorldButton>(true)
		.Single(b => b.gameObject.activeSelf && b.trigger.name == trigger);

	public int Count(string evt) => Events.Count(e => e == evt);
}
