/*
 * Checks how game state reaches save files and comes back. Stream events and the engine clock
 * decide when save.dat is written, and Boot plus the Continue entry load it. A salted hash guards
 * the file, so an edited one is refused and the game starts fresh. WriteOldSave builds files in
 * the older layouts with the same hash scheme, so the load path can patch them to version 4. Other
 * tests cover autosave through a temporary file, bonus saves with no lives left, the bonus unlock
 * from a normal save, and throttled writing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using StandIn;
using UnityEngine;
using Xunit;

public class J04_SaveAndLoadTests
{
	const string Menu = "Title/Menu/Content/Normal/";

	// A save file in an old layout, salted and hashed as the game of that version wrote it.
	static void WriteOldSave(string path, SaveObject from, int version)
	{
		string json = JsonUtility.ToJson(from);
		// The current save object goes through JSON into the class of the chosen layout, so only
		// fields that layout has survive. Any version other than 1 or 2 gives the version 3 class.
		BaseSaveObject so = version == 1 ? JsonUtility.FromJson<SaveObjectV1>(json)
			: version == 2 ? JsonUtility.FromJson<SaveObjectV2>(json) : JsonUtility.FromJson<SaveObjectV3>(json);
		so.version = version;
		// Salt and hash are cleared so neither is part of the hashed text. The hash is SHA-256
		// over the pretty-printed JSON followed by the salt, written as lowercase hex, and the
		// salt is set only afterwards.
		so.salt = so.hash = null;
		const string salt = "5a17";
		so.hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonUtility.ToJson(so, true) + salt))).ToLowerInvariant();
		so.salt = salt;
		File.WriteAllText(path, JsonUtility.ToJson(so, true));
	}

	[Fact]
	public void J04_SaveAndLoad()
	{
		using var game = new GameFixture();
		game.NewGame();
		var data = Game.instance.gameData;
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		data.player.currency.gold.Value = 35;
		game.Publish("SaveEvent GOLD_CHANGED");
		var hat = new Equipment(3, 1);
		data.player.equipment.obtained.Add(3, hat);
		Game.gameStream.Publish(new EquipmentAction { type = EquipmentAction.ActionType.EQUIP, equipment = hat });
		// Six seconds pass the save throttle (see ThrottledSaves), so both the gold and the equip
		// change are on disk before the file is read.
		game.Step(6);
		Assert.Equal(35, game.Read<SaveObject>("save.dat").gold);
		Assert.Equal("save.dat", game.Read<PlayerSaveObject>("player.dat").lastSave);

		game.Boot();
		game.Click(Menu + "Continue");
		game.Step(2);
		data = Game.instance.gameData;
		Assert.True(data.system.GameStarted);
		Assert.True(Game.instance.saveManager.IsSavedGame);
		Assert.Equal(35, data.player.currency.gold.Value);
		Assert.Equal(3, data.player.equipment.equipped[0]);
		Assert.Equal("lost_kitten", data.player.quest.currentSideQuest.id);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Flush_WritesOnlyOnceTheGameHasStartedAndTheSaveIsDirty()
	{
		using var game = new GameFixture();
		string save = game.DataFile("save.dat");
		// Before a game is started, a forced save writes nothing, and starting a new game does not
		// write by itself.
		game.Publish("SaveEvent FORCE");
		game.Step(1);
		Assert.False(File.Exists(save));

		game.NewGame();
		Assert.False(File.Exists(save));

		game.Publish("SaveEvent FORCE");
		game.Step(1);
		string written = File.ReadAllText(save);
		// Two more seconds leave the file text unchanged after the forced save.
		game.Step(2);
		Assert.Equal(written, File.ReadAllText(save));
	}

	[Fact]
	public void TamperedSave_FailsValidation_GivesFreshGame()
	{
		using var game = new GameFixture();
		game.NewGame();
		var data = Game.instance.gameData;
		data.player.currency.gold.Value = 40;
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		game.Publish("SaveEvent FORCE");
		game.Step(1);
		string save = game.DataFile("save.dat");
		// The file is pretty-printed with a space after the colon, so this replace edits one field
		// and leaves the stored hash stale.
		File.WriteAllText(save, File.ReadAllText(save).Replace("\"gold\": 40", "\"gold\": 41"));

		// The edited file no longer counts as a saved game. Loading it anyway logs a validation
		// error and leaves fresh data: no gold, no side quest, and IsSavedGame false.
		Assert.False(Game.instance.saveManager.HasSavedGame());
		Game.instance.saveManager.LoadSavedGame(SaveManager.SAVE_FILE_NAME);
		Assert.Contains(Engine.Errors, e => e.Contains("Validation Error"));
		Assert.Equal(0, data.player.currency.gold.Value);
		Assert.Null(data.player.quest.currentSideQuest);
		Assert.False(Game.instance.saveManager.IsSavedGame);

		game.Boot();
		Assert.Equal(Color.gray, game.Text(Menu + "Continue").color);
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void OldSaveVersion_IsPatchedTo4(int version)
	{
		using var game = new GameFixture();
		// A copy of a fresh save with gold 120 and sub index 0, written in the old layout.
		var so = JsonUtility.FromJson<SaveObject>(JsonUtility.ToJson(Game.instance.saveManager.GetCurrentSaveObject()));
		so.gold = 120;
		so.mainQuestSubIndex = 0;
		WriteOldSave(game.DataFile("save.dat"), so, version);
		// Read with no callback, the save is patched all the same.
		var read = SaveUtil.Load(SaveManager.SAVE_FILE_NAME);
		Assert.Equal(4, read.version);
		// Versions 1 and 2 come back with mainQuestSubIndex -1, while version 3 keeps the 0
		// written. This holds both for SaveUtil.Load and for Continue.
		Assert.Equal(version < 3 ? -1 : 0, read.mainQuestSubIndex);

		game.Boot();
		game.Click(Menu + "Continue");
		game.Step(2);
		var loaded = Game.instance.saveManager.GetCurrentSaveObject();
		Assert.Equal(4, loaded.version);
		Assert.Equal(version < 3 ? -1 : 0, loaded.mainQuestSubIndex);
		Assert.Empty(loaded.monumentsVisited);
		Assert.False(loaded.mew.isMewGame);
		Assert.Equal(120, Game.instance.gameData.player.currency.gold.Value);

		// A forced save after loading writes version 4, which is then accepted as a saved game.
		game.Publish("SaveEvent FORCE");
		game.Step(1);
		Assert.Equal(4, game.Read<SaveObject>("save.dat").version);
		Assert.True(Game.instance.saveManager.HasSavedGame());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Autosave_WritesThroughTmpFile()
	{
		using var game = new GameFixture();
		game.NewGame();
		game.Publish("SaveEvent FORCE");
		string backup = game.DataFile("autosave1.dat.bak");
		File.WriteAllText(backup, "old");
		// A directory at the temporary path makes writing there fail, so Autosave throws and the
		// old backup keeps its text.
		Directory.CreateDirectory(backup + ".tmp");
		Assert.ThrowsAny<Exception>(() => Game.instance.saveManager.Autosave("autosave1.dat.bak"));
		Assert.Equal("old", File.ReadAllText(backup));

		Directory.Delete(backup + ".tmp");
		// Once the directory is gone, 58 s of play give an autosave. The backup then matches
		// save.dat, no temporary file is left, and no third slot is created.
		game.Step(58);
		Assert.Equal(File.ReadAllText(game.DataFile("save.dat")), File.ReadAllText(backup));
		Assert.False(File.Exists(backup + ".tmp"));
		Assert.False(File.Exists(game.DataFile("autosave3.dat.bak")));
	}

	[Fact]
	public void NineLivesSaveWithNoLivesLeft_IsNoSavedGame()
	{
		using var game = new GameFixture();
		var so = Game.instance.saveManager.GetCurrentSaveObject();
		// A Nine Lives bonus save with 0 lives counts as no saved game in either file; with 1 life
		// the bonus file counts again.
		so.mew = new MewSaveObject { isMewGame = true, modifiers = (int)MewGameModifiers.NineLives, livesLeft = 0 };
		SaveUtil.Save(SaveManager.SAVE_FILE_NAME, so);
		SaveUtil.Save(SaveManager.MEW_SAVE_FILE_NAME, so);
		Assert.False(Game.instance.saveManager.HasSavedGame());
		Assert.False(Game.instance.saveManager.HasSavedMewGame());

		so.mew.livesLeft = 1;
		SaveUtil.Save(SaveManager.MEW_SAVE_FILE_NAME, so);
		Assert.True(Game.instance.saveManager.HasSavedMewGame());
	}

	[Fact]
	public void BonusGame_UnlocksFromNormalSaveAtTheLastBlockOfMainQuest012()
	{
		using var game = new GameFixture();
		var so = Game.instance.saveManager.GetCurrentSaveObject();
		so.mainQuestId = "MainQuest_012";
		// last is the final index of the quest's sequence. A save one block short leaves the bonus
		// game locked; one at the last block unlocks it on Boot and records the unlock in both the
		// local and the cloud player file.
		int last = Game.instance.questManager.GetQuest("MainQuest_012").sequence.Length - 1;
		so.mainQuestIndex = last - 1;
		SaveUtil.Save(SaveManager.SAVE_FILE_NAME, so);
		game.Boot();
		Assert.False(Game.instance.gameData.mew.isUnlocked.Value);

		so.mainQuestIndex = last;
		SaveUtil.Save(SaveManager.SAVE_FILE_NAME, so);
		game.Boot();
		Assert.True(Game.instance.gameData.mew.isUnlocked.Value);
		Assert.True(game.Find("Title/Menu/Content/Mew").activeSelf);
		foreach (var file in new[] { "player.dat", "cloud/player.dat" })
			Assert.Equal(PlayerSaveObject.Unlocks.MewGame, game.Read<PlayerSaveObject>(file).unlocks);

	}

	[Fact]
	public void ThrottledSaves_WaitForQuietOnTheEngineClock()
	{
		using var game = new GameFixture();
		game.NewGame();
		var data = Game.instance.gameData;
		string save = game.DataFile("save.dat");

		// Gold changes at 0 s and xp at 3 s. Nothing is on disk at 7.5 s, but both values are at 9
		// s, so the wait restarts with each change and ends 4.5 to 6 s after the last one.
		data.player.currency.gold.Value = 30;
		game.Publish("SaveEvent GOLD_CHANGED");
		game.Step(3);
		data.player.progression.xp.Value = 5;
		game.Publish("SaveEvent EXP_CHANGED");
		game.Step(4.5f);
		Assert.False(File.Exists(save));
		game.Step(1.5f);
		Assert.Equal(30, game.Read<SaveObject>("save.dat").gold);
		Assert.Equal(5, game.Read<SaveObject>("save.dat").xp);

		// Equipping is written more than 1.5 s and less than 3 s after the change, so the slot
		// still reads -1 at the first check.
		var hat = new Equipment(3, 1);
		data.player.equipment.obtained.Add(3, hat);
		Game.gameStream.Publish(new EquipmentAction { type = EquipmentAction.ActionType.EQUIP, equipment = hat });
		game.Step(1.5f);
		Assert.Equal(-1, game.Read<SaveObject>("save.dat").equipmentEquipped[0]);
		game.Step(1.5f);
		Assert.Equal(3, game.Read<SaveObject>("save.dat").equipmentEquipped[0]);
	}
}
