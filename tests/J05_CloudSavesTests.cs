using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class J05_CloudSavesTests
{
	[Fact]
	public void J05_CloudSaves()
	{
		using var game = new GameFixture();
		string save = game.DataFile("save.dat");
		string cloudSave = game.DataFile("cloud/save.dat");
		var events = GameFixture.Record<SaveEvent>();

		// Signed in at the start; with no cloud copy yet, the local player file is sent up.
		Assert.True(Social.localUser.authenticated);
		Assert.Equal("", game.Read<PlayerSaveObject>("cloud/player.dat").lastSave);
		Engine.ApplicationPause(true);
		game.Step(2);
		Assert.Empty(events);

		game.NewGame();
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		game.Step(1);
		Assert.True(File.Exists(save));
		Assert.False(File.Exists(cloudSave));

		// A catnap: the cat lies down, sleeps, and the game goes up to the cloud; the upload screen ends.
		events.Clear();
		game.Publish("PlayerAction CATNAP");
		Host.Send("Game/Player", "OnSleepAnimationEnd");
		game.Step(1.5f);
		Assert.Equal(File.ReadAllText(save), File.ReadAllText(cloudSave));
		Assert.Equal("save.dat", game.Read<PlayerSaveObject>("cloud/player.dat").lastSave);
		Assert.Equal(new[] { SaveEvent.EventType.CLOUD_UPLOAD, SaveEvent.EventType.CLOUD_UPLOADED },
			events.Select(e => e.type).Where(t => t.ToString().StartsWith("CLOUD_UPLOAD")));

		// The app goes to the background: both saves are sent; the missing bonus save reports an error.
		File.Delete(cloudSave);
		events.Clear();
		Engine.ApplicationPause(true);
		game.Step(1.5f);
		Assert.Equal(File.ReadAllText(save), File.ReadAllText(cloudSave));
		Assert.Equal(new[] { SaveEvent.EventType.CLOUD_UPLOAD, SaveEvent.EventType.CLOUD_UPLOAD_ERROR }, events.Select(e => e.type));
	}

	[Fact]
	public void FetchedPlayerFile_MergesUnlocks_KeepsLocalLastSave()
	{
		using var game = new GameFixture();
		File.WriteAllText(game.DataFile("cloud/player.dat"), "{\"version\":1,\"unlocks\":1,\"lastSave\":\"mewsave.dat\"}");
		File.WriteAllText(game.DataFile("player.dat"), "{\"version\":1,\"unlocks\":0,\"lastSave\":\"save.dat\"}");

		// Sign-in refused: nothing is fetched.
		Engine.Reset();
		Engine.SignInAnswer = false;
		Scenes.RegisterAll();
		Scenes.Boot();
		game.Step(1);
		Assert.Equal(PlayerSaveObject.Unlocks.None, game.Read<PlayerSaveObject>("player.dat").unlocks);

		game.Boot();
		foreach (var pso in new[] { game.Read<PlayerSaveObject>("player.dat"), game.Read<PlayerSaveObject>("cloud/player.dat"), Game.instance.saveManager.playerSaveObject })
		{
			Assert.Equal(PlayerSaveObject.Unlocks.MewGame, pso.unlocks);
			Assert.Equal("save.dat", pso.lastSave);
		}
		Assert.Empty(Engine.Errors);
	}
}
