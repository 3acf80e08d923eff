using System.Collections.Generic;
using System.IO;
using StandIn;
using UniRx;
using UnityEngine;
using Xunit;

public class J05_CloudSavesTests
{
	static PlayerSaveObject ReadPlayer(GameFixture game, string name)
		=> JsonUtility.FromJson<PlayerSaveObject>(File.ReadAllText(J04_SaveAndLoadTests.DataFile(game, name)));

	[Fact]
	public void J05_CloudSaves()
	{
		using var game = new GameFixture();
		string save = J04_SaveAndLoadTests.DataFile(game, "save.dat");
		string cloudSave = J04_SaveAndLoadTests.DataFile(game, "cloud/save.dat");
		var events = new List<SaveEvent.EventType>();
		Game.gameStream.EventsOfType<SaveEvent>().Subscribe(e => events.Add(e.type));

		// Signed in at the start; with no cloud copy yet, the local player file is sent up.
		Assert.True(Social.localUser.authenticated);
		Assert.Equal("", ReadPlayer(game, "cloud/player.dat").lastSave);
		Engine.ApplicationPause(true);
		game.Step(2);
		Assert.Empty(events);

		J04_SaveAndLoadTests.NewGame(game);
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		game.Step(1);
		Assert.True(File.Exists(save));
		Assert.False(File.Exists(cloudSave));

		// A catnap: the cat lies down, sleeps, and the game goes up to the cloud.
		game.Publish("PlayerAction CATNAP");
		Host.Send("Game/Player", "OnSleepAnimationEnd");
		game.Step(1);
		Assert.Equal(File.ReadAllText(save), File.ReadAllText(cloudSave));
		Assert.Equal("save.dat", ReadPlayer(game, "cloud/player.dat").lastSave);

		// The app goes to the background: both saves are sent; the missing bonus save reports an error.
		File.Delete(cloudSave);
		events.Clear();
		Engine.ApplicationPause(true);
		game.Step(1.5f);
		Assert.Equal(File.ReadAllText(save), File.ReadAllText(cloudSave));
		Assert.Equal(new[] { SaveEvent.EventType.CLOUD_UPLOAD, SaveEvent.EventType.CLOUD_UPLOAD_ERROR }, events);
	}

	[Fact]
	public void FetchedPlayerFile_MergesUnlocks_KeepsLocalLastSave()
	{
		using var game = new GameFixture();
		File.WriteAllText(J04_SaveAndLoadTests.DataFile(game, "cloud/player.dat"), "{\"version\":1,\"unlocks\":1,\"lastSave\":\"mewsave.dat\"}");
		File.WriteAllText(J04_SaveAndLoadTests.DataFile(game, "player.dat"), "{\"version\":1,\"unlocks\":0,\"lastSave\":\"save.dat\"}");

		// Sign-in refused: nothing is fetched.
		Engine.Reset();
		Engine.SignInAnswer = false;
		Scenes.RegisterAll();
		Scenes.Boot();
		game.Step(1);
		Assert.Equal(PlayerSaveObject.Unlocks.None, ReadPlayer(game, "player.dat").unlocks);

		game.Boot();
		foreach (var pso in new[] { ReadPlayer(game, "player.dat"), ReadPlayer(game, "cloud/player.dat"), Game.instance.saveManager.playerSaveObject })
		{
			Assert.Equal(PlayerSaveObject.Unlocks.MewGame, pso.unlocks);
			Assert.Equal("save.dat", pso.lastSave);
		}
		Assert.Empty(Engine.Errors);
	}
}
