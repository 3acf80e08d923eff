/*
 * Runs the optional challenge mode the code calls the mew game: it builds fresh save data for a
 * chosen bit mask of modifiers, reacts to game-stream events while a run is on, and tears the run
 * down again. Start wires every listener: under NineLives, player deaths spend lives; finishing
 * the quest line either ends a run with success or unlocks the mode; and a once-a-second tick
 * keeps the saved play time current. The listeners act on the isMewGame flag and modifier mask
 * that StartMewGame writes into gameData, and LateReset puts them back to idle. Helper methods map
 * single-bit modifiers to icons and localized text, and pick a reward item from how many
 * reward-bearing modifiers are set.
 */
using CatQuest.Data.Toggle;
using System;
using UnityEngine;
using UniRx;

public class MewGameManager : MonoBehaviour
{
    /// <summary>
    /// Inspector value, limited to the range 1 to 99, read out only through RewardItemLevel.
    /// </summary>
    [SerializeField, Range(1, 99)]
    private int rewardItemLevel = 1;

    /// <summary>
    /// Indexed by the bit position of a single modifier flag, so entry k belongs to flag 1 &lt;&lt;
    /// k; modifierNameKeys and modifierDescKeys use the same order.
    /// </summary>
    [SerializeField]
    private Sprite[] modifierIcons;

    [SerializeField]
    private string[] modifierNameKeys;
  
    [SerializeField]
    private string[] modifierDescKeys;

    /// <summary>
    /// Timer state: timeStarted is the realtime clock reading when timing began, and timePlayed is
    /// the saved play time at that moment; each tick adds the elapsed realtime to this baseline
    /// instead of counting up, so late ticks lose nothing.
    /// </summary>
    private bool isTimerStarted;
    private float timeStarted;
    private float timePlayed;

    /// <summary>
    /// Resolved through Game.instance on every access, so it is only usable once Game.instance and
    /// its mewManager exist.
    /// </summary>
    public static MewGameManager Instance
    {
        get { return Game.instance.mewManager; }
    }

    public int RewardItemLevel
    {
        get { return rewardItemLevel; }
    }

	// Use this for initialization
	void Start()
	{
        // decrease number of lives if the player dies
        Game.gameStream.EventsOfType<PlayerEvent>().Where(e => IsModifierActive(MewGameModifiers.NineLives))
                                                   .Where(e => e.type == PlayerEvent.EventType.DIE)
                                                   .Subscribe(e =>
                                                   {
                                                       // Only a DIE event while the player really is dead
                                                       // spends a life, and the save is forced straight
                                                       // away so the lower count is persisted.
                                                       if (!Game.instance.player.IsDead)
                                                           return;

                                                       Game.instance.gameData.mew.livesLeft.Value--;
                                                       Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.FORCE_PLAYER_PROGRESS });
                                                   });

        // if no lives left, check for event, then reset the mew game data
        Game.gameStream.EventsOfType<PlayerEvent>().Where(e => IsModifierActive(MewGameModifiers.NineLives))                                                                                   
                                                    .Where(e => e.type == PlayerEvent.EventType.DIED)
                                                    .Subscribe(e => 
                                                    {
                                                        // we handle the reset after this panel has fully closed
                                                        Game.gameStream.EventsOfType<PanelSystemEvent>().Where(e2 => e2.type == PanelSystemEvent.EventType.HIDDEN)
                                                                                                        .Take(1)
                                                                                                        .Subscribe(e2 => 
                                                                                                        {
                                                                                                            // Each DIED event adds a one-shot listener (Take(1))
                                                                                                            // for the next panel HIDDEN event, and the lives
                                                                                                            // check waits for it: with zero or fewer lives left
                                                                                                            // the player data is reset and the run ends as a
                                                                                                            // failure, and with lives remaining nothing happens.
                                                                                                            if (Game.instance.gameData.mew.livesLeft.Value <= 0)
                                                                                                            {
                                                                                                                Game.instance.playerManager.Reset();
                                                                                                                Game.instance.player.Reset();

                                                                                                                EndMewGame(false);
                                                                                                            }
                                                                                                        });
                                                    });

        // if quest line complete, then end mew game
        Game.gameStream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.QUESTLINE_COMPLETE)
                                                  .Subscribe(e => 
                                                  {
                                                      // Completing the quest line inside a run is the
                                                      // success path. Outside a run, a completion while
                                                      // the mode is still locked shows a two-line unlock
                                                      // message, sets isFirstUnlocked and unlocks the
                                                      // mode; once isUnlocked is true, completions outside
                                                      // a run do nothing.
                                                      if (Game.instance.gameData.mew.isMewGame)
                                                          EndMewGame(true);
                                                      else
                                                      {
                                                          if (!Game.instance.gameData.mew.isUnlocked.Value)
                                                          {
                                                              MMessageBlock messageBlock = new MMessageBlock
                                                              {
                                                                  lines = new LocalizedString[]
                                                                  {
                                                                      new LocalizedString(LocalizationManager.instance.GetString(StringKey.MEW_UNLOCKED)),
                                                                      new LocalizedString(LocalizationManager.instance.GetString(StringKey.MEW_MAINMENU_NOTICE))
                                                                  }
                                                              };

                                                              Game.gameStream.Publish(new MessageEvent { type = MessageEvent.EventType.SHOW_MESSAGE, block = messageBlock });

                                                              Game.instance.gameData.mew.isFirstUnlocked = true;

                                                              Game.instance.UnlockMewGame();
                                                          }
                                                      }
                                                  });


        // listen for scene activated event after waking up, then we start the play timer
        Game.gameStream.EventsOfType<SystemEvent>().Where(e => Game.instance.gameData.mew.isMewGame)
                                                    .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED
                                                                && Game.instance.sceneManager.currentScene.type == SceneType.Overworld)
                                                    .Subscribe(e => 
                                                    {
                                                        // Each Overworld activation during a run re-bases
                                                        // the timer on the play time already saved and on
                                                        // the current realtime clock, which keeps running
                                                        // while Time.timeScale is zero.
                                                        isTimerStarted = true;
                                                        timeStarted = Time.realtimeSinceStartup;
                                                        timePlayed = Game.instance.gameData.mew.timePlayed.Value;
                                                    });

        // timer
        Observable.Interval(TimeSpan.FromSeconds(1), Scheduler.MainThreadIgnoreTimeScale)
                                               .Where(e => isTimerStarted)
                                               .Subscribe(e =>
                                               {
                                                   // Example: 100 s saved at activation and the clock
                                                   // 30 s past timeStarted stores 130 s. The interval
                                                   // uses the main-thread scheduler that ignores time
                                                   // scale, so ticks also continue while the game is
                                                   // paused by time scale.
                                                   Game.instance.gameData.mew.timePlayed.Value = timePlayed + (Time.realtimeSinceStartup - timeStarted);
                                               });
    }

    public void StartMewGame(MewGameModifiers modifiers)
    {
        // The run flags are written after the save is rebuilt, so the rebuild cannot leave them at
        // other values.
        Game.instance.saveManager.Reset();
        Game.instance.saveManager.InitMewGame(modifiers); // reset and create new savedata

        Game.instance.gameData.mew.isMewGame = true;
        Game.instance.gameData.mew.modifiers = modifiers;

        // furryarmored modifier, load player level and equipment
        if (IsModifierEnabled(modifiers, MewGameModifiers.FurryArmored))
        {
            // FurryArmored carries progress over from the normal save file: the level unless
            // LevelOne is also set, and the owned and equipped gear unless NakedCat is set;
            // without NakedCat the obtained list is still cleared and every slot left empty.
            SaveUtil.Load(SaveManager.SAVE_FILE_NAME, so => 
            {
                // level one modifier
                if (!IsModifierEnabled(modifiers, MewGameModifiers.LevelOne))
                    Game.instance.gameData.player.progression.level.Value = so.level;

                // set to unequipped
                for (byte i=0; i<3; ++i)
                    Game.instance.equipmentManager.UnEquip((CatQuest.Data.Static.EquipData.PartType)i);

                // clear equipment
                Game.instance.gameData.player.equipment.obtained.Clear();

                // naked cat modifier
                if (!IsModifierEnabled(modifiers, MewGameModifiers.NakedCat))
                {
                    // load equipment
                    foreach (EquipmentSaveObject eso in so.equipmentObtained)
                    {
                        // Each saved entry is rebuilt from its id and level and keyed by that id.
                        Equipment e = new Equipment(eso.id, eso.level);
                        Game.instance.gameData.player.equipment.obtained.Add(eso.id, e);
                    }

                    // The equipped array is indexed by slot, so position i is cast to PartType i;
                    // -1 marks an empty slot and is skipped.
                    for (int i = 0; i < so.equipmentEquipped.Length; ++i)
                    {
                        int id = so.equipmentEquipped[i];
                        if (id != -1)
                            Game.instance.equipmentManager.Equip(id, (CatQuest.Data.Static.EquipData.PartType)i);
                    }
                }

                // restore health and mana
                Game.instance.gameData.player.combat.currentHealth.Value = Game.instance.gameData.player.combat.hp.Value;
                // These refills follow the level and equipment changes, so they use the maxima as
                // they stand after them.
                Game.instance.gameData.player.combat.currentMana.Value = Game.instance.gameData.player.combat.maxMana.Value;
                Game.instance.gameData.player.combat.currentDefence.Value = Game.instance.gameData.player.combat.defence.Value;
            }, 
            err => 
            {
                // If the save cannot be read, the save data is wiped again and the mew game set up
                // afresh rather than left half loaded.
                Game.instance.saveManager.Reset();
                Game.instance.saveManager.InitMewGame(modifiers);
            });
        }

        // nine lives modifier
        if (IsModifierEnabled(modifiers, MewGameModifiers.NineLives))
            Game.instance.gameData.mew.livesLeft.Value = Game.instance.staticGameData.values.mewGameConfig.numberOfLives;
    }

    // ends current mew game
    // on teleport out, the player load script checks the isMewGame flag, loads the main menu, then calls mewManager.LateReset to finish reset
    public void EndMewGame(bool success)
    {
        // isComplete records whether the run ended in success; LateReset sets it back to false.
        Game.instance.gameData.mew.isComplete.Value = success;

        Game.instance.worldmapManager.EnterSubscene(GardaroConstants.MewGameEnd, null);
        Game.instance.audioManager.PlayEffect(SoundEffect.Teleport);

        // Stopping the timer freezes the saved timePlayed at the value of its last tick.
        isTimerStarted = false;
    }

    public void LateReset()
    {
        // Until this runs, isMewGame stays true after EndMewGame, so the listeners in Start still
        // treat the game as a run.
        Game.instance.gameData.mew.isMewGame = false;
        Game.instance.gameData.mew.modifiers = MewGameModifiers.None;
        Game.instance.gameData.mew.livesLeft.Value = 0;
        Game.instance.gameData.mew.timePlayed.Value = 0;
        Game.instance.gameData.mew.isComplete.Value = false;

        isTimerStarted = false;
        timeStarted = 0; timePlayed = 0;
    }

    /// <summary>
    /// Unlike IsModifierEnabled, this reads the live mask and returns false outside a run, so
    /// listeners can call it without checking isMewGame first. A multi-bit mod counts as active
    /// only if all of its bits are set.
    /// </summary>
    public bool IsModifierActive(MewGameModifiers mod)
    {
        if(!Game.instance.gameData.mew.isMewGame)
            return false;

        return (Game.instance.gameData.mew.modifiers & mod) == mod;
    }
    
    /// <summary>
    /// Pure mask test against the given value: true when every bit of flag is in mod, e.g. mod
    /// 0b0101 with flag 0b0100 gives true.
    /// </summary>
    public bool IsModifierEnabled(MewGameModifiers mod, MewGameModifiers flag)
    {
        return (mod & flag) == flag;
    }

    public void EnableModifier(MewGameModifiers mod)
    {
        Game.instance.gameData.mew.modifiers |= mod;
    }

    public void DisableModifier(MewGameModifiers mod)
    {
        // Clears only the bits of mod and leaves the rest; EnableModifier is the matching OR.
        Game.instance.gameData.mew.modifiers &= ~mod;
    }

    public Sprite GetModifierIcon(MewGameModifiers mod)
    {
        // The array index is the bit position, found as the base-2 log of the flag and truncated:
        // flag 8 gives 3. A mask with several bits truncates to its highest bit, e.g. 6 gives 2.
        int index = (int)Mathf.Log((int)mod, 2);

        return modifierIcons[index];
    }

    public string GetModifierName(MewGameModifiers mod)
    {
        int index = (int)Mathf.Log((int)mod, 2);

        return LocalizationManager.instance.GetString(modifierNameKeys[index]);
    }

    public string GetModifierDesc(MewGameModifiers mod)
    {
        int index = (int)Mathf.Log((int)mod, 2);

        return LocalizationManager.instance.GetString(modifierDescKeys[index]);
    }
    
    public void GetReward(MewGameModifiers modifiers, ref Sprite sprite, ref string name)
    {
        // Only LevelOne, NakedCat, NineLives and StrongerEnemies are counted, and FurryArmored is
        // not. One counted modifier picks item 72, two pick 71, and any other count, including
        // zero, three or four, picks 70. Example: LevelOne | NineLives counts 2 and yields item
        // 71.
        int count = GetNumberOfModifiersWithReward(modifiers);

        int itemId = -1;
        if (count == 1)
            itemId = 72;
        else if (count == 2)
            itemId = 71;
        else
            itemId = 70;

        var equipData = CatQuest.Data.Static.EquipData.Get(itemId);

        // Both results go back through the ref parameters; the icon is the item's first sprite
        // from the Sprites/player set.
        sprite = SpriteLoader.Get("Sprites/player", equipData.GetFirstSpriteName());
        name = equipData.name;
    }

    public int GetNumberOfEnabledModifiers(MewGameModifiers modifiers)
    {
        // (int)log2(31) truncates 4.95 to 4, so the loop tests the five bits 1 << 0 through 1 << 4
        // one at a time, and bits above them are never counted. Example: a mask of 0b10011 counts
        // 3.
        int n = (int)Mathf.Log(31, 2);
        int count = 0;

        for (int i=0; i<=n; ++i)
        {
            if (IsModifierEnabled(modifiers, (MewGameModifiers)(1 << i)))
                ++count;
        }

        return count;
    }

    public int GetNumberOfModifiersWithReward(MewGameModifiers modifiers)
    {
        int count = 0;

        if (IsModifierEnabled(modifiers, MewGameModifiers.LevelOne))
            ++count;
        if (IsModifierEnabled(modifiers, MewGameModifiers.NakedCat))
            ++count;
        if (IsModifierEnabled(modifiers, MewGameModifiers.NineLives))
            ++count;
        if(IsModifierEnabled(modifiers, MewGameModifiers.StrongerEnemies))
            ++count;

        return count;
    }
}
