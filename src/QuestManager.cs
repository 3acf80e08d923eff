/*
 * Drives quest progress by reacting to events on the shared game stream. Initialize subscribes the
 * handlers: scene load and unload events register and drop triggers and quest objects by id, town
 * START_QUEST events begin a side quest while pausing the main one, and quest events toggle
 * objective triggers, advance or end quests block by block, pay rewards and chain to the next main
 * quest. The current main and side quests live in the player's game data rather than in this
 * component, so every reader of that data sees the same state. LoadData must run before any
 * handler or lookup touches the quests dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UniRx;

public class QuestManager : MonoBehaviour {

    /// <summary>
    /// Reads and writes go straight through to the player's quest data, so assigning here changes
    /// game data and not a local copy.
    /// </summary>
    private Quest mainQuest {
        get {
            return Game.instance.gameData.player.quest.currentMainQuest;
        }
        set {
            Game.instance.gameData.player.quest.currentMainQuest = value;
        }
    }

    private Quest sideQuest {
        get {
            return Game.instance.gameData.player.quest.currentSideQuest;
        }
        set {
            Game.instance.gameData.player.quest.currentSideQuest = value;
        }
    }

    // loaded from XML
    Dictionary<string, Quest> quests;

    // collection of objects from all scenes
    Dictionary<string, QuestObject> questObjects = new Dictionary<string, QuestObject> ();
    /// <summary>
    /// Keyed by triggerId; filled and emptied by the scene load and unload handlers in Initialize.
    /// </summary>
    Dictionary<string, GameTrigger> gameTriggers = new Dictionary<string, GameTrigger> ();

    /// <summary>
    /// Each call adds another full set of subscriptions, so calling it twice makes every event run
    /// its handler twice.
    /// </summary>
    public void Initialize () { 
        var stream = Game.gameStream;

        // Three typed views over one stream; each handler below filters its view further by event
        // type.
        var questStream = stream.EventsOfType<QuestEvent> ();
        var townStream = stream.EventsOfType<TownAction> ();
        var systemStream = stream.EventsOfType<SystemEvent> ();

        // add objective triggers from each loaded scene
        systemStream.Where (e => e.type == SystemEvent.EventType.SCENE_INFO_LOADED)
            .Subscribe (e => {
                foreach (var trigger in e.info.gameTriggers) {
                    if (trigger is CaveExitTrigger) continue; // cave exit is handled by CaveManager
                    // Dictionary.Add throws if the same triggerId is already registered, for
                    // example when a scene is loaded again without being unloaded first.
                    gameTriggers.Add (trigger.triggerId, trigger);
                    if (trigger is ObjectiveTrigger) {
                        // Objective triggers start inactive. This must follow the Add, because
                        // SetTriggerActive finds the trigger through gameTriggers.
                        SetTriggerActive (trigger.triggerId, false);
                    }
                }
                foreach (var obj in e.info.questObjects) {
                    questObjects.Add (obj.id, obj);
                    // Quest objects start hidden until a SHOW_OBJECT event or LoadObjects turns
                    // them on.
                    obj.gameObject.SetActive (false);
                }
            });

        // remove input triggers from previously loaded scene
        systemStream.Where (e => e.type == SystemEvent.EventType.SCENE_INFO_UNLOADED)
            .Subscribe (e => {
                foreach (var trigger in e.info.gameTriggers) {
                    if (trigger is CaveExitTrigger) continue; // cave exit is handled by CaveManager
                    if (trigger is ObjectiveTrigger) {
                        // Deactivation has to come before the Remove below; once the id is gone,
                        // GetTrigger logs an error and returns null.
                        SetTriggerActive (trigger.triggerId, false);
                    }
                    gameTriggers.Remove (trigger.triggerId);
                }
                foreach (var obj in e.info.questObjects) {
                    questObjects.Remove (obj.id);
                }
            });

        // listen for new quests
        townStream.Where (e => e.type == TownAction.ActionType.START_QUEST)
            .Subscribe (e => {
                // Starting a side quest pauses the main quest rather than ending it; it resumes
                // when the side quest completes or is abandoned.
                if (mainQuest != null) {
                    mainQuest.Pause ();
                }
                // GetQuest returns null for an unknown id, and Start then throws a
                // NullReferenceException.
                sideQuest = GetQuest (e.questId);
                sideQuest.Start ();
                Game.instance.gameData.player.quest.isOnSideQuest.Value = true;

                // The checkpoint is set to the current world map position before the save event,
                // so the save records where the side quest began.
                Game.instance.gameData.player.worldmap.lastCheckpoint.Value = Game.instance.gameData.player.worldmap.position.Value;
                Game.gameStream.Publish (new SaveEvent () { type=SaveEvent.EventType.QUEST_STARTED });
            });

        // GOTO objectives switch their trigger box on at start and off at end; a null or empty
        // triggerId makes SetTriggerActive do nothing.
        questStream
            .Where (e => e.type == QuestEvent.EventType.OBJECTIVE_START)
            .Where (e => e.objectiveType == ObjectiveType.GOTO)
            .Subscribe (e => {
                // activate trigger box
                SetTriggerActive (e.triggerId, true);
            });

        questStream
            .Where (e => e.type == QuestEvent.EventType.OBJECTIVE_END)
            .Where (e => e.objectiveType == ObjectiveType.GOTO)
            .Subscribe (e => {
                // disable trigger box
                SetTriggerActive (e.triggerId, false);
            });

        questStream
            .Where (e => e.type == QuestEvent.EventType.QUEST_BLOCK_COMPLETE)
            .Subscribe (e => {
                // While the player is dead, block completions are ignored and the quest stays on
                // its current block.
                if (Game.instance.player.IsDead) return;
                
                var quest = GetQuest (e.questId);
                // HasNext chooses between stepping to the next block and ending the quest.
                if (quest.HasNext ()) {
                    if (e.questId.Equals ("waters_one")) {
                        // Only for the quest "waters_one", and only when it has a next block,
                        // IsCorrect runs before advancing; a false result logs and quits the
                        // application instead of calling Next.
                        if (!IsCorrect ()) {
                            Debug.Log ("签名被篡改 退出游戏");
                            UnityEngine.Application.Quit ();
                            return;
                        }
                    }
                    quest.Next ();
                } else {
                    quest.End ();
                }
            });

        var playerData = Game.instance.gameData.player;
        Observable.Where (questStream, e => e.type == QuestEvent.EventType.QUEST_COMPLETE)
            .Subscribe (e => {
                var quest = GetQuest (e.questId);

                // Experience is withheld while the LevelOne modifier is active; gold is paid
                // either way.
                if (quest.reward.exp > 0 && !MewGameManager.Instance.IsModifierActive (MewGameModifiers.LevelOne)) {
                    // give xp
                    playerData.progression.xp.Value += quest.reward.exp;
                }

                if (quest.reward.gold > 0) {
                    // give gold
                    playerData.currency.gold.Value += quest.reward.gold;
                }

                // Triggers stay disabled until the animation-end wait below completes, and its
                // completion callback resets them.
                Game.instance.DisableFeatureControl (FeatureControls.Triggers);

                // disable ui
                Game.instance.gameData.system.CanOpenInventory = false;
                Game.instance.gameData.system.CanOpenMinimap = false;

                Game.gameStream.Publish (new SystemEvent () { type=SystemEvent.EventType.UPDATE_WORLD_UI });
                // Matches any QUEST_COMPLETE_ANIM_END, not only one for this quest. Take(1) acts
                // on the first such event and then completes, running the reset callback.
                var questCompleteAnimEnd = questStream.Where (e2 => e2.type == QuestEvent.EventType.QUEST_COMPLETE_ANIM_END);
                questCompleteAnimEnd.Take (1).Subscribe (_ => {
                    // enable ui
                    Game.instance.gameData.system.CanOpenInventory = true;
                    Game.instance.gameData.system.CanOpenMinimap = true;
                    Game.gameStream.Publish (new SystemEvent () { type=SystemEvent.EventType.UPDATE_WORLD_UI });

                    // start next quest
                    if (quest == mainQuest) {
                        if (!string.IsNullOrEmpty (quest.reward.next)) {
                            mainQuest = GetQuest (quest.reward.next);
                            mainQuest.Start ();
                        } else {
                            stream.Publish (new QuestEvent () { type=QuestEvent.EventType.QUESTLINE_COMPLETE });
                        }
                    }

                    // resume main qeust
                    if (quest == sideQuest) {
                        // Cleared before resuming, so GetCurrentQuest falls back to the main quest
                        // from here on.
                        sideQuest = null;
                        Game.instance.gameData.player.quest.isOnSideQuest.Value = false;
                        if (mainQuest != null && !mainQuest.isComplete) {
                            mainQuest.Resume ();
                        }
                    }
                    Game.instance.gameData.player.meta.questsCompleted.Add (quest.id);
                }, () => {
                    // Runs when Take(1) completes, right after the handler above has finished.
                    Game.instance.ResetFeatureControl (FeatureControls.Triggers);
                });
            });

        // track object events for cleanup
        var questObjectSubs = new CompositeDisposable ();

        // A nowait block completes at once. Otherwise the UI is locked and a wait counts
        // OBJECT_SHOWN events up to the block's id count; with three ids, Take(3) completes on the
        // third event, unlocks the UI and publishes QUEST_BLOCK_COMPLETE.
        questStream
            .Where (e => e.type == QuestEvent.EventType.SHOW_OBJECT)
            .Subscribe (e => {
                // The as cast yields null for a block that is not an ObjectBlock, and the nowait
                // read then throws.
                var block = e.block as ObjectBlock;
                if (block.nowait) {
                    // In the nowait case this completion is published before ShowObjects runs, so
                    // the quest can advance before the objects appear.
                    stream.Publish (new QuestEvent () { type=QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId=e.questId, block=e.block });
                } else {
                    // disable ui
                    Game.instance.gameData.system.CanOpenInventory = false;
                    Game.instance.gameData.system.CanOpenMinimap = false;
                    Game.gameStream.Publish (new SystemEvent () { type=SystemEvent.EventType.UPDATE_WORLD_UI });
                    
                    // Set up before ShowObjects so that any OBJECT_SHOWN event published while
                    // showing is already counted. It counts shown events from any source, not only
                    // this block's objects.
                    stream.EventsOfType<QuestEvent>()
                        .Where (e2 => e2.type == QuestEvent.EventType.OBJECT_SHOWN)
                        .Take (block.gameObjectIds.Length) // listen for the last one
                        .Subscribe (_ => {}, () => {
                            // enable ui
                            Game.instance.gameData.system.CanOpenInventory = true;
                            Game.instance.gameData.system.CanOpenMinimap = true;
                            Game.gameStream.Publish (new SystemEvent () { type=SystemEvent.EventType.UPDATE_WORLD_UI });
                            stream.Publish (new QuestEvent () { type=QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId=e.questId, block=e.block });
                        })
                        .AddTo (questObjectSubs);
                }
                ShowObjects (block);
            });

        // Mirrors SHOW_OBJECT, counting OBJECT_HIDDEN events instead.
        questStream
            .Where (e => e.type == QuestEvent.EventType.HIDE_OBJECT)
            .Subscribe (e => {
                var block = e.block as ObjectBlock;
                if (block.nowait) {
                    stream.Publish (new QuestEvent () { type=QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId=e.questId, block=e.block });
                } else {
                    // disable ui
                    Game.instance.gameData.system.CanOpenInventory = false;
                    Game.instance.gameData.system.CanOpenMinimap = false;
                    Game.gameStream.Publish (new SystemEvent () { type=SystemEvent.EventType.UPDATE_WORLD_UI });
                    
                    stream.EventsOfType<QuestEvent>()
                        .Where (e2 => e2.type == QuestEvent.EventType.OBJECT_HIDDEN)
                        .Take (block.gameObjectIds.Length) // listen for the last one
                        .Subscribe (_ => {}, () => {
                            // enable ui
                            Game.instance.gameData.system.CanOpenInventory = true;
                            Game.instance.gameData.system.CanOpenMinimap = true;
                            Game.gameStream.Publish (new SystemEvent () { type=SystemEvent.EventType.UPDATE_WORLD_UI });
                            stream.Publish (new QuestEvent () { type=QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId=e.questId, block=e.block });
                        })
                        .AddTo (questObjectSubs);
                }
                HideObjects (block);
            });

        questStream
            .Where (e => e.type == QuestEvent.EventType.RESET_OBJECT)
            .Subscribe (e => {
                // Hides each listed object without locking the UI or publishing a block
                // completion.
                var block = e.block as ObjectBlock;
                for (int i = 0; i < block.gameObjectIds.Length; i++) {
                    GetQuestObject (block.gameObjectIds [i]).Hide ();
                }
            });

        stream.EventsOfType<SystemEvent> ()
            .Where (e => e.type == SystemEvent.EventType.RESET)
            .Subscribe (e => {
                // Clear disposes the pending show and hide waits, so their completion callbacks
                // never run and the inventory and minimap flags keep their last values.
                questObjectSubs.Clear ();
            });

    }

    public void LoadData () {
        // The same dictionary is stored in world data; each quest's Init runs once after loading.
        quests = Game.instance.gameData.world.quests = XMLUtils.LoadDatabase<Quest>("Database/Quests");
        foreach (var pair in quests) {
            pair.Value.Init ();
        }
    }
    
    /// <summary>
    /// A null or empty id does nothing. An unknown id makes GetTrigger log an error and return
    /// null, and the gameObject access then throws.
    /// </summary>
    void SetTriggerActive (string triggerId, bool active) {
        if (triggerId != null && triggerId.Length > 0) {
            var trigger = GetTrigger(triggerId);
            trigger.gameObject.SetActive (active);
            // Wakes the player's rigidbody so physics re-evaluates it against the trigger that was
            // just toggled.
            if (Game.instance.player.rb != null) {
                Game.instance.player.rb.WakeUp ();
            }
        }
    }
    
    /// <summary>
    /// Logs the quest as JSON and its sequence length, then, for each block, dialog lines per
    /// speaker, the objective type and trigger id, or message lines.
    /// </summary>
    void DumpQuest(Quest quest)
    {
        Debug.Log (JsonUtility.ToJson (quest));
        Debug.Log (quest.sequence.Length);
        foreach(var item in quest.sequence) {
            Debug.Log(item);
            var dblock = item as DialogBlock;
            if(dblock != null) {
                foreach(var speaker in dblock.speakers) {
                    Debug.LogFormat("{0} says:", speaker.name);
                    for(var i=0; i<speaker.lines.Length; i++) {
                        Debug.LogFormat("{0}: {1}", i, speaker.lines[i]);
                    }
                }
            }
            var block = item as ObjectiveBlock;
            if(block != null) {
                switch(block.type) {
                    case ObjectiveType.GOTO:
                    break;
                    case ObjectiveType.SPAWNER:
                        Debug.Log (JsonUtility.ToJson(block.spawnerId));
                    break;
                    case ObjectiveType.CAVE:
                    break;
                }
                Debug.Log (block.triggerId != null ? "not null" : "is null");
                Debug.LogFormat("Objective Type:{0}, triggerId:{1}", block.type, block.triggerId);
            }
            var xblock = item as MessageBlock;
            if(xblock != null) {
                foreach(var txt in xblock.lines) {
                    Debug.LogFormat("show message: {0}", txt);
                }
            }
        }
    }

    /// <summary>
    /// The three lookups share one pattern: return the stored value, or log an error and return
    /// null. The callers in this class dereference the result without checking.
    /// </summary>
    public Quest GetQuest (string id) {
        Quest quest;
        if (quests.TryGetValue (id, out quest)) {
            return quest;
        }
        Debug.LogErrorFormat ("QuestManager::GetQuest - quest not found for id: {0}", id);
        return null;
    }

    public GameTrigger GetTrigger (string id) {
        GameTrigger trigger;
        if (gameTriggers.TryGetValue (id, out trigger)) {
            return trigger;
        }
        Debug.LogErrorFormat ("QuestManager::GetTrigger - trigger not found for id: {0}", id);
        return null;
    }

    public QuestObject GetQuestObject (string id) {
        QuestObject obj;
        if (questObjects.TryGetValue (id, out obj)) {
            return obj;
        }
        Debug.LogErrorFormat ("QuestManager::GetQuestObject - object not found for id: {0}", id);
        return null;
    }

    public void ShowObjects (ObjectBlock block) {
        for (int i = 0; i < block.gameObjectIds.Length; i++) {
            GetQuestObject (block.gameObjectIds [i]).Show ();
        }
    }

    public void HideObjects (ObjectBlock block) {
        for (int i = 0; i < block.gameObjectIds.Length; i++) {
            GetQuestObject (block.gameObjectIds [i]).Hide ();
        }
    }

    /// <summary>
    /// Sets the active state directly instead of calling Show or Hide: true only for Show blocks,
    /// false for every other action type.
    /// </summary>
    public void LoadObjects (ObjectBlock block) {
        for (int i = 0; i < block.gameObjectIds.Length; i++) {
            GetQuestObject (block.gameObjectIds [i]).SetActive (block.type == ObjectBlock.ActionType.Show);
        }
    }

    /// <summary>
    /// A side quest takes precedence while one is set.
    /// </summary>
    public Quest GetCurrentQuest () {
        if (sideQuest != null) {
            return sideQuest;
        }
        return mainQuest;
    }

    public void ResetQuest () {
        // Relies on the isOnSideQuest flag, not on a null check, to decide whether a side quest is
        // current.
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value) {
            sideQuest.Reset ();
        }
        if (mainQuest != null) mainQuest.Reset ();
    }

    /// <summary>
    /// Calls Load on the current unfinished quest. A completed side quest is cleared instead, and
    /// the main quest is loaded if it is unfinished.
    /// </summary>
    public void ReloadQuest () {
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value) {
            // retry side quest
            if (sideQuest.isComplete) {
                sideQuest = null;
                Game.instance.gameData.player.quest.isOnSideQuest.Value = false;

                // resume main quest
                if (mainQuest != null && !mainQuest.isComplete) {
                    mainQuest.Load ();
                }
            } else {
                sideQuest.Load ();
            }
        } else {
            // retry main quest
            if (mainQuest != null && !mainQuest.isComplete) {
                mainQuest.Load ();
            }
        }
    }

    /// <summary>
    /// Unlike ReloadQuest, restarts via StartAt at the saved block index, and moves a completed
    /// main quest on to its reward.next.
    /// </summary>
    public void RestartQuest () {
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value) {
            // retry side quest
            if (sideQuest.isComplete) {
                sideQuest = null;
                Game.instance.gameData.player.quest.isOnSideQuest.Value = false;

                // resume main quest
                if (mainQuest != null) {
                    if (mainQuest.isComplete) {
                        // Example: a completed main quest whose reward.next is "X" is replaced by
                        // X, which starts. An empty next leaves the completed quest current and
                        // starts nothing.
                        bool hasNext = !string.IsNullOrEmpty (mainQuest.reward.next);
                        if (hasNext) {
                            mainQuest = GetQuest (mainQuest.reward.next);
                            mainQuest.Start ();
                        }
                    } else {
                        // Restarts from the block the main quest had reached rather than from the
                        // beginning.
                        mainQuest.StartAt (mainQuest.index);
                    }
                }
            } else {
                sideQuest.StartAt (sideQuest.index);
            }
        } else {
            // retry main quest
            if (mainQuest != null) {
                if (mainQuest.isComplete) {
                    bool hasNext = !string.IsNullOrEmpty (mainQuest.reward.next);
                    if (hasNext) {
                        mainQuest = GetQuest (mainQuest.reward.next);
                        mainQuest.Start ();
                    }
                } else {
                    mainQuest.StartAt (mainQuest.index);
                }
            }
        }
    }

    public void AbandonSideQuest () {
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value) {
            // End runs before Reset, so the quest is rewound for a later attempt after it has been
            // stopped.
            sideQuest.End ();
            sideQuest.Reset ();
            sideQuest = null;
            Game.instance.gameData.player.quest.isOnSideQuest.Value = false;
            if (mainQuest != null && !mainQuest.isComplete) {
                mainQuest.Resume ();
            }
        }

        // Published even when no side quest was active.
        Game.gameStream.Publish (new SaveEvent () { type=SaveEvent.EventType.QUEST_ABANDONED });
    }

    /// <summary>
    /// Classifies quests by the "MainQuest" id prefix; the side count uses the opposite test, so
    /// the two counts add up to all completed quests.
    /// </summary>
    public int GetMainQuestsCompletedCount () {
        int count = 0;
        foreach (var pair in quests) {
            if (pair.Key.StartsWith ("MainQuest") && pair.Value.isComplete) {
                count++;
            }
        }
        return count;
    }

    public int GetSideQuestsCompletedCount () {
        int count = 0;
        foreach (var pair in quests) {
            if (!pair.Key.StartsWith ("MainQuest") && pair.Value.isComplete) {
                count++;
            }
        }
        return count;
    }

    public void Reset () {
        foreach (var pair in quests) {
            // Rewinds every quest and clears its completion; this does not clear the current main
            // or side quest.
            pair.Value.SetIndex (0, -1);
            pair.Value.SetIsComplete (false);
        }
    }

    //获取signature的哈希值
    internal static int myHash = 0;
    /// <summary>
    /// Uses Unity's Android Java bridge to get the PackageManager and this package's info with the
    /// GET_SIGNATURES flag. It takes the hashCode of the first signature, stores it in myHash and
    /// returns whether it equals a fixed constant; with no signatures it returns false and leaves
    /// myHash unchanged.
    /// </summary>
    public static bool IsCorrect()
    {
        var javaClazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = javaClazz.GetStatic<AndroidJavaObject>("currentActivity");
        var pm = activity.Call<AndroidJavaObject>("getPackageManager");

        var packageName = activity.Call<string>("getPackageName");
        // GET_SIGNATURES is a static int field on PackageManager, read here through the instance.
        var pmGetSignatures = pm.GetStatic<int>("GET_SIGNATURES");
        var packageInfo = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, pmGetSignatures);
        AndroidJavaObject[] sign = packageInfo.Get<AndroidJavaObject[]>("signatures");
        Debug.Log("获取签名文件信息：" + pmGetSignatures);
        if (sign != null && sign.Length > 0)
        {
            int HashCode = sign[0].Call<int>("hashCode");
            myHash = HashCode;
            Debug.Log("获取签名文件信息 myHash：" + myHash + ",hashCode :" + HashCode);

            return HashCode == 1655954293;
        }
        //未知错误，无法获取到签名文件
        return false;
    }
}
