/*
 * Keeps one in-memory SaveObject in step with the live game data and writes it to disk, alongside
 * an account-wide PlayerSaveObject that holds unlocks and the name of the last save. Game events
 * call the Update* methods, which copy parts of the game data into currentSaveObject and set
 * IsDirty. Flush, run every 0.6 seconds and straight after some events, writes the run's file only
 * while IsDirty is set and the game has started. Loading goes the other way: LoadSavedGame or
 * Reset fills currentSaveObject, and UpdateGameState pushes it back into the game data. Cloud sync
 * merges the player file with a fetched copy and uploads saved files on sleep, on pause or on
 * request.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using MelreRio;
using UnityEngine;
using UniRx;
using CatQuest.Data.Static;

public class SaveManager : MonoBehaviour {
    /// <summary>
    /// Set to true by a successful load or by a Flush that wrote a file. Cleared by Reset, which
    /// also runs when a load fails.
    /// </summary>
    public bool IsSavedGame { get; private set; }
    /// <summary>
    /// Every Update* method sets this flag. Flush writes nothing while it is false and clears it
    /// after writing. Reset also clears it.
    /// </summary>
    public bool IsDirty { get; private set; }

    /// <summary>
    /// The working snapshot that every Update* method writes into and that Flush and Autosave
    /// serialize. LoadSavedGame replaces it with a whole new object, and the handlers read this
    /// field each time an event arrives, so they follow the replacement.
    /// </summary>
    private SaveObject currentSaveObject = new SaveObject();
    private SaveObject cloudSaveObject;
    /// <summary>
    /// Only the sleep handler sets this. The next Flush that actually writes consumes it: it
    /// uploads once and then clears the flag. If the game has not started, the flag stays set until
    /// a later write.
    /// </summary>
    private bool UploadToCloud;
    /// <summary>
    /// Holds the delayed notification timer from OnGameSaved. Clearing it disposes any timer still
    /// pending, so an earlier notification that has not fired yet is dropped.
    /// </summary>
    private CompositeDisposable uploadSub = new CompositeDisposable();
    private CompositeDisposable downloadSub = new CompositeDisposable();

    /// <summary>
    /// Three files: the normal run, the mew run, and the account-wide player data that both runs
    /// share.
    /// </summary>
    public static readonly string SAVE_FILE_NAME = "save.dat";
    public static readonly string MEW_SAVE_FILE_NAME = "mewsave.dat";
    public static readonly string PLAYER_SAVE_FILE_NAME = "player.dat";
    /// <summary>
    /// Replaced by what LoadPlayer returns during Initialize. It is merged with the cloud copy when
    /// a fetch arrives, and its MewGame bit drives gameData.mew.isUnlocked.
    /// </summary>
    public PlayerSaveObject playerSaveObject = new PlayerSaveObject();
    
    /// <summary>
    /// Must run before the game data changes need saving, because it sets up every subscription
    /// that feeds currentSaveObject. It also loads player.dat and applies the mew unlock state.
    /// </summary>
    public void Initialize() {
        IsDirty = false;
        IsSavedGame = false;

        var gameStream = Game.gameStream;
        var gameData = Game.instance.gameData;

        // force update save on certain events
        gameStream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.SLEPT)
            .Subscribe(e => {
                // After sleeping, it takes a full snapshot, asks for a cloud upload, and flushes
                // at once. This writes and uploads in the same call rather than waiting for the
                // 0.6-second timer.
                UpdateSave(currentSaveObject);
                UploadToCloud = true;
                Flush();
            });

        // Completing a quest after the game has started takes a full snapshot and writes it to
        // disk immediately.
        gameStream.EventsOfType<QuestEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == QuestEvent.EventType.QUEST_COMPLETE)
            .Subscribe(e => {
                UpdateSave(currentSaveObject);
                Flush();
            });

        gameStream.EventsOfType<SaveEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SaveEvent.EventType.QUEST_STARTED ||
                e.type == SaveEvent.EventType.QUEST_ABANDONED)
            .Subscribe(e => {
                // A full snapshot with no flush. The 0.6-second timer writes it, because
                // UpdateSave leaves IsDirty set.
                UpdateSave(currentSaveObject);
            });

        gameStream.EventsOfType<SkillEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SkillEvent.EventType.OBTAINED ||
                e.type == SkillEvent.EventType.UPGRADED)
            .Subscribe(e => {
                // Getting or upgrading a skill refreshes both the skill lists and the player stats
                // in the snapshot.
                UpdateSkillProgress(currentSaveObject);
                UpdatePlayerProgress(currentSaveObject);
            });

        // Throttle emits only after two seconds with no further equip or unequip. Rapid swapping
        // therefore records just the final loadout. The GameStarted check comes after Throttle, so
        // it is tested when the event is emitted.
        gameStream.EventsOfType<SkillEvent>()
            .Where(e => e.type == SkillEvent.EventType.EQUIPPED ||
                e.type == SkillEvent.EventType.UNEQUIPPED)
            .Throttle(TimeSpan.FromSeconds(2))
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Subscribe(e => {
                UpdateSkillProgress(currentSaveObject);
            });

        gameStream.EventsOfType<EquipmentEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == EquipmentEvent.EventType.Obtained || e.type == EquipmentEvent.EventType.Upgraded)
            .Subscribe(e => {
                // Getting or upgrading equipment refreshes the equipment lists and the player
                // stats together.
                UpdateEquipmentProgress(currentSaveObject);
                UpdatePlayerProgress(currentSaveObject);
            });

        gameStream.EventsOfType<EquipmentEvent>()
            .Where(e => e.type == EquipmentEvent.EventType.Equipped ||
                e.type == EquipmentEvent.EventType.Unequipped)
            .Throttle(TimeSpan.FromSeconds(2))
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Subscribe(e => {
                // Throttled the same way as skill equipping, so one snapshot of equipment follows
                // a burst of changes.
                UpdateEquipmentProgress(currentSaveObject);
            });

        gameStream.EventsOfType<SaveEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SaveEvent.EventType.CAVE_COMPLETED ||
                e.type == SaveEvent.EventType.CHEST_COLLECTED ||
                e.type == SaveEvent.EventType.MONUMENT_VISITED)
            .Subscribe(e => {
                // Caves, chests and monuments only touch the meta section of the snapshot.
                UpdateMetaProgress(currentSaveObject);
            });

        gameStream.EventsOfType<SaveEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SaveEvent.EventType.LEVELED_UP)
            .Subscribe(v => {
                UpdatePlayerProgress(currentSaveObject);
            });

        // A five-second throttle. For example, gold changes at 0 s, 1 s and 3 s give a single
        // update at about 8 s, carrying the values read at that moment.
        gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.GOLD_CHANGED ||
                e.type == SaveEvent.EventType.EXP_CHANGED)
            .Throttle(TimeSpan.FromSeconds(5))
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Subscribe(v => {
                UpdatePlayerProgress(currentSaveObject);
            });

        gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.FORCE)
            .Subscribe(e => {
                UpdateSave(currentSaveObject);
                // The snapshot's checkpoint is overwritten with the current map position instead
                // of lastCheckpoint, which UpdateSave has just stored. This handler has no
                // GameStarted filter, but Flush still returns early before the game starts.
                currentSaveObject.checkpoint = gameData.player.worldmap.position.Value;
                Flush();
            });

        gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.QUEST_ITEM_REWARDED)
            .Subscribe(e => {
                // A quest item reward changes both the equipment owned and quest state, so both
                // sections are refreshed.
                UpdateEquipmentProgress(currentSaveObject);
                UpdateQuestProgress(currentSaveObject);
            });

        // Dying refreshes the player stats whether or not the game has started. A later Flush
        // writes them only once it has.
        Game.gameStream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.DIED)
            .Subscribe(e => UpdatePlayerProgress(currentSaveObject));

        Game.gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.FORCE_PLAYER_PROGRESS)
            .Subscribe(e => UpdatePlayerProgress(currentSaveObject));


        //AUTO FLUSH THING
        Observable.Interval(TimeSpan.FromSeconds(0.6f), UniRx.Scheduler.MainThreadIgnoreTimeScale)
            .Subscribe(_ => Flush());
        // Three backup files are rewritten every 1, 3 and 5 minutes from currentSaveObject as it
        // stands, without refreshing it first and whatever the state of IsDirty. The 0.6-second
        // interval above is the regular Flush.
        Observable.Interval(TimeSpan.FromMinutes(1), UniRx.Scheduler.MainThreadIgnoreTimeScale)
            .Where(_ => Game.instance.gameData.system.GameStarted)
            .Subscribe(_ => Autosave("autosave1.dat.bak"));
        Observable.Interval(TimeSpan.FromMinutes(3), UniRx.Scheduler.MainThreadIgnoreTimeScale)
            .Where(_ => Game.instance.gameData.system.GameStarted)
            .Subscribe(_ => Autosave("autosave3.dat.bak"));
        Observable.Interval(TimeSpan.FromMinutes(5), UniRx.Scheduler.MainThreadIgnoreTimeScale)
            .Where(_ => Game.instance.gameData.system.GameStarted)
            .Subscribe(_ => Autosave("autosave5.dat.bak"));

        // On success the loaded object replaces playerSaveObject. If no file exists, the default
        // object is written out so that one does. Any other load error leaves the default in
        // memory without writing.
        SaveUtil.LoadPlayer(
            PLAYER_SAVE_FILE_NAME,
            pso => {
                playerSaveObject = pso;

                // once the mew game unlock has been loaded, reflect that in the native game object
                if ((playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame)
                    == PlayerSaveObject.Unlocks.MewGame)
                {
                    // isFirstUnlocked is cleared whenever the loaded unlocks already contain
                    // MewGame.
                    Game.instance.gameData.mew.isFirstUnlocked = false;
                }
            },
            err => {
                switch (err.type)
                {
                    case SaveUtil.LoadError.ErrorType.NoFileFoundError:
                        SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
                        break;
                }
            }
        );
        // Runs before isUnlocked is set from the flag, because it may add the MewGame bit based on
        // progress in the normal save. The line after reads playerSaveObject as it stands once
        // LoadPlayer and this call have returned.
        CheckIfMewGameUnlocked();
        Game.instance.gameData.mew.isUnlocked.Value
            = (playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame)
            == PlayerSaveObject.Unlocks.MewGame;

        // this constantly updates the local player save object in case something gets saved on the cloud without
        // a restart.
        Game.gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.CLOUD_DOWNLOADED)
            .Subscribe(e =>
            {
                // A cloud merge can change the unlocks, so the progress check and the isUnlocked
                // mirror are repeated after each download.
                CheckIfMewGameUnlocked();
                Game.instance.gameData.mew.isUnlocked.Value
                    = (playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame)
                    == PlayerSaveObject.Unlocks.MewGame;
            });
    }

    /// <summary>
    /// Cloud sync starts only after authentication succeeds. The fetch callback is registered
    /// before FetchSavedGame so that the player.dat result reaches SaveManager_OnSavedGameFetched.
    /// On failure it only logs, and local saving carries on unaffected.
    /// </summary>
    private void Start()
    {
        // initialize cloud saving
        GBSocialManager.instance.Authenticate(isSuccess =>
        {
            if (isSuccess)
            {
                GooglePlaySavedGame.instance.Init();
                GooglePlaySavedGame.OnSavedGameFetched += SaveManager_OnSavedGameFetched;
                GooglePlaySavedGame.instance.FetchSavedGame(PLAYER_SAVE_FILE_NAME);
            }
            else
            {
                Debug.Log("SaveManager::Initialize - fail to authenticate GameCenter");
            }
        });
    }

    /// <summary>
    /// Applies currentSaveObject to the live game data without reading from disk.
    /// </summary>
    public void ReloadSave()
    {
        UpdateGameState(currentSaveObject);
    }

    /// <summary>
    /// On success the loaded object becomes the working snapshot and is applied. The mew lives and
    /// play time are then restored separately, because UpdateGameState sets only isMewGame and
    /// modifiers.
    /// </summary>
    public void LoadSavedGame(string filename) {
        SaveUtil.Load(filename, (so) => {     // success
            IsSavedGame = true;
            this.currentSaveObject = so;
            this.ReloadSave();

            // load mew game values
            if (so.mew.isMewGame)
            {
                Game.instance.gameData.mew.livesLeft.Value = so.mew.livesLeft;
                Game.instance.gameData.mew.timePlayed.Value = so.mew.timePlayed;

                // restart mew run if 9 lives mode but current life is 0
                if (MewGameManager.Instance.IsModifierEnabled((MewGameModifiers)so.mew.modifiers, MewGameModifiers.NineLives)
                    && so.mew.livesLeft <= 0)
                {
                    // A nine-lives run with no lives left is discarded. Reset refills the snapshot
                    // with defaults, including a new MewSaveObject, and sets IsSavedGame back to
                    // false.
                    this.Reset();
                }
            }
        }, (err) => {    // error
            switch (err.type) {
                case SaveUtil.LoadError.ErrorType.InvalidFileError:
                    Debug.LogError("Invalid save file.");
                    break;

                case SaveUtil.LoadError.ErrorType.NoFileFoundError:
                    Debug.LogError("Save File not found");
                    break;

                case SaveUtil.LoadError.ErrorType.ValidationError:
                    Debug.LogError("Save File Validation Error - save file may have been tampered with");
                    break;
            }
            // Every error type ends in Reset, including any not listed in the switch, so the game
            // starts from defaults.
            this.Reset();
        });
    }
    
    /// <summary>
    /// Only checks that the normal save file exists; it does not check whether the file can be
    /// read.
    /// </summary>
    public bool HasSavedGame() {
        return SaveUtil.HasSaveFile(SAVE_FILE_NAME);
    }

    public bool HasSavedMewGame()
    {
        return SaveUtil.HasSaveFile(MEW_SAVE_FILE_NAME);
    }

    /// <summary>
    /// Refreshes all five sections. Each one already sets IsDirty, so the final assignment just
    /// restates it.
    /// </summary>
    private void UpdateSave(SaveObject so) {
        UpdatePlayerProgress(so);
        UpdateSkillProgress(so);
        UpdateEquipmentProgress(so);
        UpdateQuestProgress(so);
        UpdateMetaProgress(so);
        IsDirty = true;
    }

    /// <summary>
    /// Copies level, xp, current stats, gold and lastCheckpoint. The mew block is rebuilt as a new
    /// object on every call, so values written straight into currentSaveObject.mew are replaced by
    /// whatever gameData.mew holds at that moment.
    /// </summary>
    private void UpdatePlayerProgress(SaveObject so) {
        var gameData = Game.instance.gameData;

        so.level = gameData.player.progression.level.Value;
        so.xp = gameData.player.progression.xp.Value;
        so.health = gameData.player.combat.currentHealth.Value;
        so.mana = gameData.player.combat.currentMana.Value;
        so.defence = gameData.player.combat.currentDefence.Value;
        so.gold = gameData.player.currency.gold.Value;
        so.checkpoint = gameData.player.worldmap.lastCheckpoint.Value;
        so.mew = new MewSaveObject()
        {
            isMewGame = gameData.mew.isMewGame,
            modifiers = (int)gameData.mew.modifiers,
            timePlayed = gameData.mew.timePlayed.Value,
            livesLeft = gameData.mew.livesLeft.Value,
        };
        IsDirty = true;
    }

    /// <summary>
    /// Equipped slots keep their positions, and an empty slot is stored as a null id.
    /// UpdateGameState uses each array index as the slot number.
    /// </summary>
    private void UpdateSkillProgress(SaveObject so) {
        var gameData = Game.instance.gameData;

        so.skillsObtained = gameData.player.skills.obtained
            .Select(skill => new SkillSaveObject() {
                id = skill.data.id,
                level = skill.level
            })
            .ToArray();

        so.skillsEquipped = gameData.player.skills.equipped
            .Select(skill => {
                return skill == null ? null : skill.data.id;
            })
            .ToArray();
        IsDirty = true;
    }

    private void UpdateEquipmentProgress(SaveObject so) {
        var gameData = Game.instance.gameData;

        // Each obtained equipment entry is saved as its id and current level, taken from the
        // dictionary values.
        so.equipmentObtained = gameData.player.equipment.obtained.Values
            .Select(eq => new EquipmentSaveObject() {
                id = eq.id,
                level = eq.level.Value
            })
            .ToArray();

        // ToArray makes a new array, so later changes to the live equipped array do not reach the
        // snapshot. Here -1 marks an empty part, which UpdateGameState skips.
        so.equipmentEquipped = gameData.player.equipment.equipped
            .Select(i => i)
            .ToArray();
        IsDirty = true;
    }

    private void UpdateQuestProgress(SaveObject so) {
        var gameData = Game.instance.gameData;

        // Only completed quests are stored, by id. Incomplete quests are restored by
        // questManager.Reset rather than from the save.
        so.questsCompleted = gameData.world.quests.Values
            .Where(quest => quest.isComplete)
            .Select(quest => new QuestSaveObject() {
                id = quest.id
            })
            .ToArray();

        // With no current main quest this stores a null id and -1 for both indices, the same
        // markers UpdateGameState treats as "none". The side quest follows the same pattern.
        so.mainQuestId = (gameData.player.quest.currentMainQuest == null) ?
            null :
            gameData.player.quest.currentMainQuest.id;
        so.mainQuestIndex = (gameData.player.quest.currentMainQuest == null) ?
            -1 :
            gameData.player.quest.currentMainQuest.index;
        so.mainQuestSubIndex = (gameData.player.quest.currentMainQuest == null) ?
            -1 :
            gameData.player.quest.currentMainQuest.subIndex;

        so.sideQuestId = (gameData.player.quest.currentSideQuest == null) ?
            null :
            gameData.player.quest.currentSideQuest.id;
        so.sideQuestIndex = (gameData.player.quest.currentSideQuest == null) ?
            -1 :
            gameData.player.quest.currentSideQuest.index;
        so.sideQuestSubIndex = (gameData.player.quest.currentSideQuest == null) ?
            -1 :
            gameData.player.quest.currentSideQuest.subIndex;
        IsDirty = true;
    }

    private void UpdateMetaProgress(SaveObject so) {
        var gameData = Game.instance.gameData;

        // DateTime stamps are stored through SaveUtil.GetTimestamp, and UpdateGameState turns them
        // back with SaveUtil.GetDateTime.
        so.chestsCollected = gameData.player.meta.chestsCollected
            .Select(chest => new ChestSaveObject {
                id = chest.id,
                timestamp = SaveUtil.GetTimestamp(chest.timestamp)
            })
            .ToArray();
        so.unlocks = (int)gameData.player.meta.unlocks.Value;
        so.monumentsVisited = gameData.player.meta.monumentsVisited
            .Select(datum => new MetaSaveObject {
                id = datum.id,
                timestamp = SaveUtil.GetTimestamp(datum.timestamp)
            })
            .ToArray();
        so.cavesCompleted = gameData.player.meta.cavesCompleted
            .Select(datum => new MetaSaveObject {
                id = datum.id,
                timestamp = SaveUtil.GetTimestamp(datum.timestamp)
            })
            .ToArray();
        IsDirty = true;
    }

    /// <summary>
    /// Pushes a snapshot into the live game data, and the order of steps matters. All three parts
    /// are unequipped before the obtained equipment is cleared and rebuilt. Skills are reset and
    /// their four slots nulled before they are re-added. Unlocks are restored before the Skills
    /// unlock check further down.
    /// </summary>
    private void UpdateGameState(SaveObject so) {
        var gameData = Game.instance.gameData;

        gameData.player.worldmap.lastCheckpoint.Value = so.checkpoint;
        // Position is set to the saved checkpoint, so a loaded game starts at that point.
        gameData.player.worldmap.position.Value = so.checkpoint;

        gameData.player.progression.lastLevel = so.level;
        gameData.player.progression.level.Value = so.level;
        gameData.player.progression.xp.Value = so.xp;

        gameData.player.currency.gold.Value = so.gold;
        // The inventory is emptied, and nothing in this method fills it again.
        gameData.player.inventory.items.Clear();

        // Part types 0 to 2 match the three entries of equipmentEquipped that ResetSaveObject
        // creates.
        for (byte i = 0; i < 3; i++)
        {
            Game.instance.equipmentManager.UnEquip((EquipData.PartType) i);
        }

        gameData.player.equipment.obtained.Clear();
        foreach (var soEq in so.equipmentObtained) {
            var eq = new Equipment(soEq.id, soEq.level);
            gameData.player.equipment.obtained.Add(soEq.id, eq);
        }
        for (int i = 0 ; i < so.equipmentEquipped.Length ; i ++) {
            int equipmentId = so.equipmentEquipped[i];
            if (equipmentId != -1) {
                // The array index is used as the part type. For example, a value of 7 at index 1
                // equips id 7 to part type 1.
                Game.instance.equipmentManager.Equip(equipmentId, (EquipData.PartType)i);
            }
        }
        Game.instance.skillManager.ResetSkills();
        gameData.player.skills.obtained.Clear();
        for (int i = 0 ; i < 4 ; i ++) {
            gameData.player.skills.equipped[i] = null;
        }
        for (int i = 0 ; i < so.skillsObtained.Length ; i ++) {
            var skillObtained = so.skillsObtained[i];
            // The instance comes from the skill manager, and its level is overwritten with the
            // saved level before it is added to the obtained list.
            var skill = Game.instance.skillManager.GetSkill(skillObtained.id);
            skill.level = skillObtained.level;
            gameData.player.skills.obtained.Add(skill);
        }
        for (int i = 0 ; i < so.skillsEquipped.Length ; i ++) {
            string skillId = so.skillsEquipped[i];
            if (!string.IsNullOrEmpty(skillId)) {
                // The array index is the skill slot. Null or empty ids leave that slot empty.
                Game.instance.skillManager.Equip(Game.instance.skillManager.GetSkill(skillId), i);
            }
        }
        gameData.player.meta.chestsCollected.Clear();
        foreach (var chest in so.chestsCollected) {
            gameData.player.meta.chestsCollected.Add(new CollectionData {
                    id = chest.id,
                    timestamp = SaveUtil.GetDateTime(chest.timestamp)
                });
        }

        gameData.player.meta.questsCompleted.Clear();
        Game.instance.questManager.Reset();
        Game.instance.gameData.player.quest.isOnSideQuest.Value = false;
        foreach (var questSo in so.questsCompleted) {
            Quest quest;
            // Saved quest ids that are not in world.quests are skipped without error.
            if (gameData.world.quests.TryGetValue(questSo.id, out quest)) {
                quest.SetIsComplete(true);
                gameData.player.meta.questsCompleted.Add(quest.id);
            }
        }
        if (!string.IsNullOrEmpty(so.sideQuestId)) {
            var sideQuest = Game.instance.questManager.GetQuest(so.sideQuestId);
            // The saved index and subIndex are applied to the quest from GetQuest, which becomes
            // the current side quest.
            sideQuest.SetIndex(so.sideQuestIndex, so.sideQuestSubIndex);
            gameData.player.quest.currentSideQuest = sideQuest;
            gameData.player.quest.isOnSideQuest.Value = true;
        } else {
            gameData.player.quest.currentSideQuest = null;
            gameData.player.quest.isOnSideQuest.Value = false;
        }
        if (!string.IsNullOrEmpty(so.mainQuestId)) {
            var mainQuest = Game.instance.questManager.GetQuest(so.mainQuestId);
            mainQuest.SetIndex(so.mainQuestIndex, so.mainQuestSubIndex);
            gameData.player.quest.currentMainQuest = mainQuest;
        } else {
            gameData.player.quest.currentMainQuest = null;
        }
        // Setting None first means the saved value is always assigned over a different value
        // whenever it is not None itself.
        gameData.player.meta.unlocks.Value = Unlockables.None;
        gameData.player.meta.unlocks.Value = (Unlockables)so.unlocks;
        gameData.player.meta.cavesCompleted.Clear();
        foreach (var cave in so.cavesCompleted) {
            gameData.player.meta.cavesCompleted.Add(new CollectionData {
                id = cave.id,
                timestamp = SaveUtil.GetDateTime(cave.timestamp)
            });
        }
        gameData.player.meta.monumentsVisited.Clear();
        foreach (var monument in so.monumentsVisited) {
            gameData.player.meta.monumentsVisited.Add(new CollectionData {
                id = monument.id,
                timestamp = SaveUtil.GetDateTime(monument.timestamp)
            });
        }

        // Runs after unlocks are restored. If Skills is still locked, every equipped skill is
        // unequipped and every obtained skill is refunded. The skill is stepped down to level 0,
        // adding GetSkillUpgradeCost at each lower level; a level 2 skill adds the cost at level 1
        // plus the cost at level 0. The snapshot's skill lists and gold are then changed to match.
        if (!Game.instance.IsUnlocked(Unlockables.Skills)) {
            for (int i = 0 ; i < so.skillsEquipped.Length ; i ++) {
                string skillId = so.skillsEquipped[i];
                if (!string.IsNullOrEmpty(skillId)) {
                    Game.instance.skillManager.Unequip(Game.instance.skillManager.GetSkill(skillId));
                    so.skillsEquipped[i] = String.Empty;
                }
            }
            if (so.skillsObtained.Length != 0) {
                for (int i = 0 ; i < so.skillsObtained.Length ; i ++) {
                    var skillObtained = so.skillsObtained[i];
                    var skill = Game.instance.skillManager.GetSkill(skillObtained.id);
                    skill.level = skillObtained.level;
                    int goldToReturn = 0;
                    while (skill.level > 0) {
                        skill.level--;
                        goldToReturn += Game.instance.skillManager.GetSkillUpgradeCost(skill);
                    }
                    gameData.player.currency.gold.Value += goldToReturn;
                    gameData.player.skills.obtained.Remove(skill);
                }
                so.skillsObtained = new SkillSaveObject[0];
                so.gold = gameData.player.currency.gold.Value;
            }
        }

        // Health, Mana, and Defence are calculated values
        gameData.player.combat.currentHealth.Value = gameData.player.combat.hp.Value;
        // The health, mana and defence stored in the snapshot are never read back. The current
        // values are filled to their maxima.
        gameData.player.combat.currentMana.Value = gameData.player.combat.maxMana.Value;
        gameData.player.combat.currentDefence.Value = gameData.player.combat.defence.Value;

        // Only the mode flag and modifiers are applied here. Lives and play time are set by
        // LoadSavedGame.
        gameData.mew.isMewGame = so.mew.isMewGame;
        gameData.mew.modifiers = (MewGameModifiers)so.mew.modifiers;
    }

    /// <summary>
    /// After defaults are applied, both flags are cleared so a fresh game writes nothing until an
    /// event marks the snapshot dirty.
    /// </summary>
    public void Reset() {
        ResetSaveObject(currentSaveObject);
        ReloadSave();
        IsDirty = false;
        IsSavedGame = false;
    }

    /// <summary>
    /// Fills a snapshot with new-game values from the static player stats. The array sizes match
    /// the loops in UpdateGameState: three equipment parts and four skill slots.
    /// </summary>
    private void ResetSaveObject(SaveObject saveObject) {
        var gameData = Game.instance.gameData;
        var gameValues = Game.instance.staticGameData.values;

        saveObject.level = 1;
        saveObject.xp = 0;
        saveObject.health = gameValues.playerStats.baseHealth;
        saveObject.mana = gameValues.playerStats.baseMana;
        saveObject.defence = 0;
        saveObject.gold = gameValues.playerStats.startingGold;
        saveObject.checkpoint = new Vector3(0f, 0f, 0f);

        saveObject.equipmentObtained = new EquipmentSaveObject[]{ };
        // -1 in each of the three parts means nothing equipped.
        saveObject.equipmentEquipped = new int[]{ -1, -1, -1 };
        saveObject.skillsObtained = new SkillSaveObject[]{ };
        saveObject.skillsEquipped = new string[]{ null, null, null, null };
        saveObject.chestsCollected = new ChestSaveObject[]{ };
        saveObject.questsCompleted = new QuestSaveObject[]{ };
        // A new game starts the first main quest at index 0 and subIndex -1, with no side quest.
        saveObject.mainQuestId = "MainQuest_001";
        saveObject.mainQuestIndex = 0;
        saveObject.mainQuestSubIndex = -1;
        saveObject.sideQuestId = null;
        saveObject.sideQuestIndex = -1;
        saveObject.sideQuestSubIndex = -1;
        saveObject.unlocks = 0;
        saveObject.monumentsVisited = new MetaSaveObject[]{ };
        saveObject.cavesCompleted = new MetaSaveObject[]{ };
        saveObject.mew = new MewSaveObject();
    }

    /// <summary>
    /// Waits one second before publishing the upload result. Clearing uploadSub first cancels any
    /// earlier notification that has not fired yet.
    /// </summary>
    private void OnGameSaved(bool success)
    {
        uploadSub.Clear();

        // Let this screen be up for a little time to show that it's still uploading
        Observable.Timer(TimeSpan.FromSeconds(1))
            .Subscribe(_ =>
            {
                if (success)
                {
                    Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.CLOUD_UPLOADED });
                }
                else
                {
                    Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.CLOUD_UPLOAD_ERROR });
                }
            })
            .AddTo(uploadSub);
    }

    /// <summary>
    /// Reads back the file for the current mode from disk, not currentSaveObject, so unflushed
    /// changes are not sent. That file and the player data are uploaded as indented JSON.
    /// OnGameSaved(true) follows the two SaveGame calls directly, and no result from them is passed
    /// in. A failed local load reports an error instead.
    /// </summary>
    public void UploadSavedGame()
    {
        Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.CLOUD_UPLOAD });

        if (Game.instance.gameData.mew.isMewGame)
        {
            Debug.Log("SaveManager - upload saved MEW game");
            SaveUtil.Load(MEW_SAVE_FILE_NAME,
                so =>
                {
                    string soJson = JsonUtility.ToJson(so, true);
                    GooglePlaySavedGame.instance.SaveGame(MEW_SAVE_FILE_NAME, soJson);

                    string psoJson = JsonUtility.ToJson(this.playerSaveObject, true);
                    GooglePlaySavedGame.instance.SaveGame(PLAYER_SAVE_FILE_NAME, psoJson);
                    this.OnGameSaved(true);
                }, err => {
                    this.OnGameSaved(false);
                });
        }
        else
        {
            SaveUtil.Load(SAVE_FILE_NAME,
                so =>
                {
                    Debug.Log("SaveManager - upload saved NORMAL game");
                    string soJson = JsonUtility.ToJson(so, true);
                    GooglePlaySavedGame.instance.SaveGame(SAVE_FILE_NAME, soJson);

                    string psoJson = JsonUtility.ToJson(this.playerSaveObject, true);
                    GooglePlaySavedGame.instance.SaveGame(PLAYER_SAVE_FILE_NAME, psoJson);
                    this.OnGameSaved(true);
                }, err =>
                {
                    this.OnGameSaved(false);
                });
        }
    }

    // make sure to always call this by creating new file then renaming afterwards to avoid accidental delete
    public void Autosave(string filename) {
        // Writes indented JSON to "<filename>.tmp" in the persistent data path, deletes the old
        // backup, and moves the temp file into its place. If the write throws, the previous backup
        // is still there. This is plain JSON, not the SaveUtil.Save format.
        if (currentSaveObject == null)
            return;
        string path = SaveUtil.GetPersistentDataPath();
        string tempFile = Path.Combine(path, string.Format("{0}.tmp", filename));
        string saveFile = Path.Combine(path, filename);

        string saveJson = JsonUtility.ToJson(currentSaveObject, true);
        File.WriteAllText(tempFile, saveJson, Encoding.UTF8);
        File.Delete(saveFile);
        File.Move(tempFile, saveFile);
    }

    /// <summary>
    /// Returns the live snapshot itself, so callers' changes alter what gets saved.
    /// </summary>
    public SaveObject GetCurrentSaveObject() {
        return currentSaveObject;
    }

    public void InitMewGame(MewGameModifiers modifiers)
    {
        // This switches the quest line and the mew fields and applies them to the game. It relies
        // on mew being non-null, which ResetSaveObject and UpdatePlayerProgress guarantee.
        currentSaveObject.mainQuestId = "MainQuest_001_Mew";
        currentSaveObject.mew.isMewGame = true;
        currentSaveObject.mew.modifiers = (int)modifiers;
        // ReloadSave applies the new main quest id and mew flags to the game data. Lives and play
        // time are left as they are in gameData.mew.
        ReloadSave();
    }

    /// <summary>
    /// Writes nothing before the game has started or while the snapshot is clean. The mode decides
    /// between the mew and normal files, and player.dat records which file was written last. A
    /// pending cloud upload runs only after the local write.
    /// </summary>
    private void Flush() {
        if (!Game.instance.gameData.system.GameStarted)
        {
            return;
        }

        if (this.IsDirty) {

            if (Game.instance.gameData.mew.isMewGame)
            {
                SaveUtil.Save(MEW_SAVE_FILE_NAME, this.currentSaveObject);

                this.playerSaveObject.lastSave = MEW_SAVE_FILE_NAME;
                SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, this.playerSaveObject);
            }
            else
            {
                SaveUtil.Save(SAVE_FILE_NAME, this.currentSaveObject);

                this.playerSaveObject.lastSave = SAVE_FILE_NAME;
                SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, this.playerSaveObject);
            }

            IsDirty = false;
            IsSavedGame = true;
            if (UploadToCloud)
            {
                this.UploadSavedGame();
                UploadToCloud = false;
            }
        }
    }

    /// <summary>
    /// Unity calls this with true when the app is paused or sent to the background, and both run
    /// files are then uploaded.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            UploadSaveFiles();
        }
    }

    /// <summary>
    /// Handles only the player.dat fetch. If the fetch failed, the local file is reloaded, its mew
    /// flag is applied and it is rewritten; local load errors are ignored. If it succeeded but the
    /// JSON cannot be parsed, the error is logged and no download event is published.
    /// </summary>
    private void SaveManager_OnSavedGameFetched(bool success, string filename, string jsonData)
    {
        if (String.CompareOrdinal(filename, PLAYER_SAVE_FILE_NAME) == 0)
        {
            if (!success)
            {
                Debug.Log("no player.dat cloud saved file found");
                SaveUtil.LoadPlayer(
                    PLAYER_SAVE_FILE_NAME,
                    so =>
                    {
                        this.playerSaveObject = so;

                        // once the mew game unlock has been loaded, reflect that in the native game object
                        if ((this.playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame)
                            == PlayerSaveObject.Unlocks.MewGame)
                        {
                            Game.instance.gameData.mew.isFirstUnlocked = false;
                        }
                        SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
                    },
                    err =>
                    {
                    }
                );
            }
            else if (success)
            {
                PlayerSaveObject newPso = null;

                try
                {
                    newPso = JsonUtility.FromJson<PlayerSaveObject>(jsonData);
                }
                catch (Exception ex)
                {
                    newPso = null;
                    Debug.LogError(ex);
                }

                if (newPso != null)
                {
                    SaveUtil.LoadPlayer(
                        PLAYER_SAVE_FILE_NAME,
                        so =>
                        {
                            // merge unlocks, keep the local last save
                            this.playerSaveObject.unlocks = newPso.unlocks | so.unlocks;
                            this.playerSaveObject.lastSave = so.lastSave;

                            // once the mew game unlock has been loaded, reflect that in the native game object
                            if ((this.playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame)
                                == PlayerSaveObject.Unlocks.MewGame)
                            {
                                Game.instance.gameData.mew.isFirstUnlocked = false;
                            }
                            SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
                        },
                        err =>
                        {
                            switch (err.type)
                            {
                                case SaveUtil.LoadError.ErrorType.NoFileFoundError:
                                    // With no local file, the cloud copy is taken as a whole and
                                    // written locally.
                                    this.playerSaveObject = newPso;

                                    // once the mew game unlock has been loaded, reflect that in the native game object
                                    if ((this.playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame)
                                        == PlayerSaveObject.Unlocks.MewGame)
                                    {
                                        Game.instance.gameData.mew.isFirstUnlocked = false;
                                    }

                                    SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, newPso);
                                    break;
                            }
                        }
                    );

                    // Published whenever the cloud JSON parsed, after the local merge has been
                    // started. Initialize's handler then updates isUnlocked from the flag.
                    Game.gameStream.Publish(
                        new SaveEvent { type = SaveEvent.EventType.CLOUD_DOWNLOADED }
                    );
                }
            }
        }
    }

    /// <summary>
    /// Sets the bit, mirrors it into the game data, saves player.dat locally and uploads it as
    /// compact JSON.
    /// </summary>
    public void UnlockMewGame()
    {
        this.playerSaveObject.unlocks |= PlayerSaveObject.Unlocks.MewGame;
        Game.instance.gameData.mew.isUnlocked.Value = true;

        SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
        GooglePlaySavedGame.instance.SaveGame(
            PLAYER_SAVE_FILE_NAME,
            JsonUtility.ToJson(this.playerSaveObject)
        );
    }

    /// <summary>
    /// Uploads both run files on their own, whichever mode is active. If either one fails to load,
    /// OnGameSaved(false) is called. No success notification is published from here.
    /// </summary>
    private void UploadSaveFiles()
    {
        if (!Game.instance.gameData.system.GameStarted)
        {
            return;
        }

        Debug.Log("Upload save files when application loses focus");
        Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.CLOUD_UPLOAD });

        SaveUtil.Load(MEW_SAVE_FILE_NAME,
            so =>
            {
                string soJson = JsonUtility.ToJson(so, true);
                GooglePlaySavedGame.instance.SaveGame(MEW_SAVE_FILE_NAME, soJson);
                Debug.Log("SaveManager - upload saved MEW game");
            }, err => {
                this.OnGameSaved(false);
            });

        SaveUtil.Load(SAVE_FILE_NAME,
            so =>
            {
                string soJson = JsonUtility.ToJson(so, true);
                GooglePlaySavedGame.instance.SaveGame(SAVE_FILE_NAME, soJson);
                Debug.Log("SaveManager - upload saved NORMAL game");
            }, err =>
            {
                this.OnGameSaved(false);
            });
    }

    /// <summary>
    /// Checks the normal save, not the mew save. If its main quest id starts with "MainQuest_012"
    /// and the index is 19, the mew game is unlocked. isFirstUnlocked is cleared first when the bit
    /// was already set, and UnlockMewGame then saves and uploads again. A null error callback is
    /// passed to SaveUtil.Load.
    /// </summary>
    private void CheckIfMewGameUnlocked()
    {
        SaveUtil.Load(SAVE_FILE_NAME,
            so =>
            {
                if (StringUtils.StartsWith(so.mainQuestId, "MainQuest_012")
                    && so.mainQuestIndex == 19)
                {
                    if ((this.playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame)
                        == PlayerSaveObject.Unlocks.MewGame)
                    {
                        Game.instance.gameData.mew.isFirstUnlocked = false;
                    }

                    this.UnlockMewGame();
                }
            },
            null
        );
    }
}
