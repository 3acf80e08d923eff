/*
 * Reacts to events on the shared game stream for the player and regenerates defence over time.
 * Awake caches the player's combat values, and Start, which runs after it, subscribes to actions
 * and events: catnap healing, minimap toggling, collectible pickups, teleport camera moves, combat
 * entry and exit, death and respawn, and system reset. The combat handlers and Update share the
 * regen flag and timer. Nested one-shot subscriptions go into subs, which Reset clears together
 * with running coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using UniRx;
using Rewired;

public class PlayerManager : MonoBehaviour {
    /// <summary>
    /// Set false by the combat ENTER handler and true by EXIT; Update only advances the regen timer
    /// while this is true.
    /// </summary>
    private bool defenceRegenEnabled = true;
    private IntReactiveProperty currentDefence;
    private IntStat maxDefence;
    private float defenceRegenTime;
    private float defenceRegenDelay;

    /// <summary>
    /// Holds only the nested one-shot subscriptions made inside the catnap and death handlers; the
    /// top-level subscriptions from Start are not added here.
    /// </summary>
    private CompositeDisposable subs = new CompositeDisposable();

    /// <summary>
    /// Starts at 0 and is reset to 0 on combat entry, so the first tick needs delay plus time;
    /// after each tick it drops back to the delay, so later ticks need only defenceRegenTime. With
    /// delay 3 and time 1, ticks fall at 4s, 5s, 6s.
    /// </summary>
    float defenceRegenTimeElapsed = 0;
    private void Awake() {
        currentDefence = Game.instance.gameData.player.combat.currentDefence;
        maxDefence = Game.instance.gameData.player.combat.defence;
        // The float values are read once here, so later changes to these properties do not affect
        // the timer.
        defenceRegenTime = Game.instance.gameData.player.combat.defenceRegenTime.Value;
        defenceRegenDelay = Game.instance.gameData.player.combat.defenceRegenDelay.Value;
    }

    void Start() {
        GameStream stream = Game.gameStream;
        PlayerData playerData = Game.instance.gameData.player;

        var actionStream = stream.EventsOfType<PlayerAction>();
        var playerEventStream = stream.EventsOfType<PlayerEvent>();

        actionStream.Where(a => a.type == PlayerAction.ActionType.CATNAP).Subscribe(a => {
            Game.instance.player.Sleep();

            // The coroutine starts in the completion callback, which Take(1) fires right after the
            // first SLEEP_ANIM_END, so it starts once per catnap action.
            stream.EventsOfType<PlayerEvent>().Where(e => e.type == PlayerEvent.EventType.SLEEP_ANIM_END).Take(1).Subscribe(_ => {}, () => {
                StartCoroutine(Catnap());
            }).AddTo(subs);
        });

        actionStream.Where(a => a.type == PlayerAction.ActionType.TOGGLE_MINIMAP).Where(e => Game.instance.gameData.system.CanOpenMinimap && !Game.instance.sceneManager.IsInTransition).Subscribe(e => {
            if (Game.instance.gameData.system.IsMinimapOpening || Game.instance.gameData.system.IsMinimapClosing
                || Game.instance.gameData.system.IsSkillUIOpened || Game.instance.sceneManager.currentScene.type != SceneType.Overworld) {
                return;
            }

            bool minimapOpened = Game.instance.gameData.system.IsMinimapOpened;
            // The choice between HIDE and SHOW rests on IsMinimapOpened at the moment of the
            // toggle.
            stream.Publish(new PlayerAction() { type = minimapOpened ? PlayerAction.ActionType.HIDE_MINIMAP : PlayerAction.ActionType.SHOW_MINIMAP });
        });

        // One builder is reused across pickups; clearing its length first keeps earlier text from
        // piling up, so a value of 25 shows "+25".
        string format = '+'+"{0}";
        StringBuilder sb = new StringBuilder(format);
        playerEventStream.Where(e => e.type == PlayerEvent.EventType.COLLECT).Subscribe(e => {
            sb.Length = 0;

            Collectible collectible = e.collectibleInfo.collectible;
            switch(collectible.type) {
                case Collectible.Type.GOLD:
                // Invisible gold is shown and credited exactly like gold.
                case Collectible.Type.INVISIBLE_GOLD:
                    CombatTextSystem.current.ShowText(
                        CombatTextSystem.TextType.GOLD,
                        sb.AppendFormat(format, collectible.value).ToString(),
                        collectible.GetPosition(), 1);
                
                    playerData.currency.gold.Value += collectible.value;
                    Game.gameStream.Publish(new SaveEvent() {
                        type = SaveEvent.EventType.GOLD_CHANGED
                    });
                    break;
                case Collectible.Type.EXP:
                    CombatTextSystem.current.ShowText(
                        CombatTextSystem.TextType.EXP,
                        sb.AppendFormat(format, collectible.value).ToString(),
                        collectible.GetPosition(), 1);
                
                    // Under the LevelOne modifier the EXP text still appears, but no XP is added
                    // and no save event is published.
                    if(!MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne)) {
                        playerData.progression.xp.Value += collectible.value;
                        Game.gameStream.Publish(new SaveEvent() {
                            type = SaveEvent.EventType.EXP_CHANGED
                        });
                    }
                    break;
            }
        });

        playerEventStream.Where(e => e.type == PlayerEvent.EventType.TELEPORTED).Subscribe(e => {
            // Movement stops before the camera moves to the stored world map position.
            Game.instance.player.StopMove();

            stream.Publish(new GBCameraEvent() {
                type = GBCameraEvent.EventType.Move,
                info = new GBCameraEvent.EventInfo() {
                    position = Game.instance.gameData.player.worldmap.position.Value
                },
            });
        });

        stream.EventsOfType<CombatEvent>().Where(e => e.type == CombatEvent.EventType.ENTER).Subscribe(e => {
            defenceRegenEnabled = false;
            defenceRegenTimeElapsed = 0;
        });

        stream.EventsOfType<CombatEvent>().Where(e => e.type == CombatEvent.EventType.EXIT).Subscribe(e => {
            defenceRegenEnabled = true;
        });

        // GameStarted stays false from death until the wake animation ends after respawn.
        stream.EventsOfType<PlayerEvent>().Where(e => e.type == PlayerEvent.EventType.DIED).Subscribe(e => {
            Game.instance.gameData.system.GameStarted = false;

            stream.EventsOfType<PanelSystemEvent>().Where(e2 => e2.type == PanelSystemEvent.EventType.HIDDEN).Take(1).Subscribe(e2 => {
                Game.instance.audioManager.StopMusic(0.5f);
                Game.instance.audioManager.PlayOverworldMusic();

                Game.instance.questManager.ResetQuest();

                if(Game.instance.saveManager.IsSavedGame) {
                    Game.instance.saveManager.ReloadSave();
                }

                // Registered before the respawn calls below; it reloads and restarts the quest,
                // then sets GameStarted back to true.
                stream.EventsOfType<PlayerEvent>().Where(e3 => e3.type == PlayerEvent.EventType.WAKE_ANIM_END).Take(1).Subscribe(e3 => {
                    Game.instance.questManager.ReloadQuest();
                    Game.instance.questManager.RestartQuest();

                    Game.instance.gameData.system.GameStarted = true;
                }).AddTo(subs);

                switch(Game.instance.sceneManager.currentScene.type) {
                    case SceneType.Cave:
                    case SceneType.Dungeon:
                    case SceneType.IceCave:
                        // Respawn runs in the callback once the subscene exit finishes; cave-type
                        // scenes also announce EXITED first.
                        Game.instance.worldmapManager.ExitSubscene(() => {
                            stream.Publish(new CaveEvent() {
                                type = CaveEvent.EventType.EXITED
                            });
                            Game.instance.player.Respawn();
                        });
                        break;
                    case SceneType.Subscene:
                        Game.instance.worldmapManager.ExitSubscene(() => {
                            Game.instance.player.Respawn();
                        });
                        break;
                    // No subscene to leave here, so respawn is immediate; scene types not listed
                    // do nothing.
                    case SceneType.Overworld:
                    case SceneType.None:
                        Game.instance.player.Respawn();
                        break;
                }
            }).AddTo(subs);
        });

        stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(e => {
            // Drops pending nested subscriptions and stops a running catnap.
            Reset();
        });
    }

    void Update() {
        bool isPaused = Game.instance.gameData.system.IsPaused.Value || Game.instance.gameData.system.IsAnimationPaused.Value;

        // The timer only runs below maximum defence, so at full defence it holds its current
        // value.
        if(!isPaused && defenceRegenEnabled && currentDefence.Value < maxDefence.Value) {
            defenceRegenTimeElapsed += Time.deltaTime;
        }

        if(defenceRegenTimeElapsed >= (defenceRegenDelay + defenceRegenTime)) {
            // The regen amount is clamped to the range 0 to maxDefence.
            currentDefence.Value = Mathf.Clamp(currentDefence.Value + Formula.GetDefenceRegenRate(maxDefence.Value), 0, maxDefence.Value);
            defenceRegenTimeElapsed = defenceRegenDelay;
        }
    }

    IEnumerator Catnap() {
        CombatData combat = Game.instance.gameData.player.combat;

        // Twenty percent of max HP, rounded up: 37 HP gives 7.4, so 8 per tick.
        int heal = Mathf.CeilToInt((float)(0.2f*combat.hp.Value));

        int maxMana = Game.instance.gameData.player.combat.maxMana.Value;
        // Mana uses the same rule on its own maximum; a positive maximum gives a regen of at least
        // 1.
        int regen = Mathf.CeilToInt((float)(0.2f*maxMana));
        
        // Loops until both health and mana are full, one tick every half second; from 0 of 37 HP,
        // health goes 8, 16, 24, 32, 37 in five ticks.
        while(combat.currentHealth.Value < combat.hp.Value || combat.currentMana.Value < maxMana) {
            if(heal > 0) {
                Game.instance.audioManager.PlayEffect(SoundEffect.CatnapHeal);
                CombatTextSystem.current.ShowText(
                    CombatTextSystem.TextType.HEALING,
                    string.Format("+{0}", heal),
                    Game.instance.player.GetHitbox().transform.position, 1);

                combat.currentHealth.Value = Mathf.Min(combat.currentHealth.Value + heal, combat.hp.Value);
            }

            if(regen > 0) {
                combat.currentMana.Value = Mathf.Min(combat.currentMana.Value + regen, maxMana);
            }

            yield return new WaitForSeconds(0.5f);
        }

        // SLEPT is published before Wake is called.
        Game.gameStream.Publish(new PlayerEvent() {
            type = PlayerEvent.EventType.SLEPT
        });

        Game.instance.player.Wake();
    }

    public void Reset() {
        // Disposes only the nested one-shot subscriptions; the handlers subscribed in Start keep
        // running.
        subs.Clear();
        StopAllCoroutines();
    }
}
