using System;
using System.IO;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

// The engine is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game booted as example/ boots it, with its data folder (saves) in a fresh temp folder.
/// Boot() again restarts the game on the same folder. Use one per test: using var game = new GameFixture();
/// </summary>
public sealed class GameFixture : IDisposable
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

	public void Publish(string evt) => Host.Publish(evt);

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
	}
}
