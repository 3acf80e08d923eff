/*
 * Drives the world-map heads-up display by turning events from the shared game stream and reactive
 * player data into faded canvas groups, an interaction button for the trigger the player stands
 * in, off-screen objective arrows and a level-up animation. Initialize builds both object pools
 * and the trigger, quest, scene and reset reactions. Start wires the level, XP, minimap,
 * modal-window, combat and flight reactions. Entering a trigger takes a button from one pool and
 * arms subscriptions in buttonSubs, which a press, a matching exit or a trigger-less exit clears.
 * Each objective start takes a tracker from the other pool and runs a per-frame loop held in subs
 * until that objective ends or Reset clears it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;

namespace CatQuest.UI
{
	public class WorldMapHUD : Window
	{
		[SerializeField] private TextMeshProUGUI m_LevelText;
		[SerializeField] private CanvasGroup m_CombatStatsGroup;
		[SerializeField] private RectTransform m_CombatGroupTransform;

		[SerializeField] private Button m_InventoryButton;
		[SerializeField] private Button m_MinimapButton;
		[SerializeField] private Button m_FlyingButton;

		[SerializeField] private CanvasGroup m_LevelUpCanvasGroup;
		[SerializeField] private Button m_LevelUpEmblem;
		[SerializeField] private ResourceBar m_LevelUpProgressBar;

		[SerializeField] private Image m_DyingOverlay;

		[SerializeField] private CanvasGroup m_LevelStatsGroup;
		[SerializeField] private IconText m_StatHp;
		[SerializeField] private IconText m_StatAtk;
		[SerializeField] private IconText m_StatMag;

		[SerializeField] private CanvasGroup m_LevelEmblemGroup;
		[SerializeField] private CanvasGroup m_TopLeftGroup;
		[SerializeField] private CanvasGroup m_TopRightGroup;
		[SerializeField] private CanvasGroup m_BottomLeftGroup;
		[SerializeField] private CanvasGroup m_BottomRightGroup;
        [SerializeField] private CanvasGroup m_BottomMiddleGroup;

        [SerializeField] private GameObject objectiveTrackerGroup;
		[SerializeField] private GameObject objectiveTrackerPrefab;
		/// <summary>
		/// Created in Initialize. Each tracker in use is driven by its own per-frame subscription
		/// stored in subs.
		/// </summary>
		ObjectPool objectiveTrackerPool;

		[SerializeField] private CanvasGroup buttonGroup;
		[SerializeField] private GameObject buttonPrefab;
		ObjectPool buttonPool;
		[SerializeField] private float m_ButtonOffset = 0.55f;
		/// <summary>
		/// Holds the press and exit subscriptions of the currently armed trigger button. Clearing
		/// it disarms that button, and every new trigger entry clears it first, so only one trigger
		/// reacts to the enter action at a time.
		/// </summary>
		CompositeDisposable buttonSubs = new CompositeDisposable();

		[SerializeField] private UnityEngine.UI.Image atmosphere;
		/// <summary>
		/// Holds the per-frame objective-tracker loops. Reset clears it, which ends every loop at
		/// once.
		/// </summary>
		CompositeDisposable subs = new CompositeDisposable();

		Game m_Game;

		/// <summary>
		/// Distance in canvas units kept between trackers and the bottom margin. It is also the
		/// resting value of objectiveTrackerMinimapOffset.
		/// </summary>
		public float objectiveTrackerOffset = 0f;
		/// <summary>
		/// Live vertical shift added to tracker positions. It is tweened to 0 while the minimap
		/// opens and back to objectiveTrackerOffset on close, and each frame it is lowered while a
		/// target sits below the bottom margin.
		/// </summary>
		private float objectiveTrackerMinimapOffset;

		/// <summary>
		/// While this is set, LateUpdate pins the stats panel beside the player. It clears once
		/// more than 5 seconds of frame time have elapsed.
		/// </summary>
		private bool showLevelUpStats;
		private float showLevelUpStatsElapsed;

		public WorldMapHUD()
		{
		}

		public override void Initialize(Game game)
		{
            PlayerData playerData = game.gameData.player;

			m_Game = game;

			GameStream stream = Game.gameStream;


			// Two filtered views of the same event type. triggerExit is reused below both to end
			// the press stream and to hide the button.
			var triggerEnter = stream.EventsOfType<WorldMapTriggerEvent>().Where(e => e.type == WorldMapTriggerEvent.EventType.ENTER);
			var triggerExit = stream.EventsOfType<WorldMapTriggerEvent>().Where(e => e.type == WorldMapTriggerEvent.EventType.EXIT);

			// Buttons start as inactive children of buttonGroup. IsActive reports
			// activeInHierarchy, and OnReset hides a button through its WorldButton.
			buttonPool = ObjectPool.Create(buttonPrefab, new ObjectPool.Settings() {
				initialSize = 2,
				canGrow = true,
				OnCreate = (obj) => {
					obj.transform.SetParent(buttonGroup.transform, false);
					obj.SetActive(false);
				},
				IsActive = (obj) => {
					return obj.activeInHierarchy;
				},
				OnReset = (obj) => {
					obj.GetComponent<WorldButton>().HideButton();
				}
			});

			// Entering a trigger first dismisses older buttons. One already showing for this same
			// trigger is switched off at once, the others animate out, and clearing buttonSubs
			// stops their press handlers.
			triggerEnter.Subscribe((e) => {
				GameTrigger enteredTrigger = e.trigger;
				buttonSubs.Clear();
				buttonPool.ForEach((obj) => {
					if (obj.activeInHierarchy)
					{
						var worldButton = obj.GetComponent<WorldButton>();
						if (worldButton.trigger == enteredTrigger)
							obj.SetActive(false);
						else
							worldButton.HideButtonAnimated();
					}
				});
				// A fresh button is then taken from the pool. It is shown as usable only when
				// trigger features are allowed and the player is not in combat.
				GameObject go = buttonPool.Get();
				WorldButton button = go.GetComponent<WorldButton>();
				button.ShowButtonAnimated(enteredTrigger, Game.instance.HasFeatureControlFlag(FeatureControls.Triggers) && !Game.instance.gameData.player.combat.isInCombat.Value);

				// Enter presses count only while no minimap or inventory is open, opening or
				// closing. TakeWhile ends the stream for good at the first counted press made
				// during a scene transition, and TakeUntil ends it when the player leaves this
				// trigger.
				var buttonPress = stream.EventsOfType<PlayerAction>()
					.Where(a => a.type == PlayerAction.ActionType.ENTER)
						.Where(a => Game.instance.HasFeatureControlFlag(FeatureControls.Triggers) &&
						!Game.instance.gameData.player.combat.isInCombat.Value &&
						!Game.instance.gameData.system.IsMinimapOpening &&
						!Game.instance.gameData.system.IsMinimapClosing &&
						!Game.instance.gameData.system.IsInventoryOpening &&
						!Game.instance.gameData.system.IsInventoryClosing &&
						!Game.instance.gameData.system.IsMinimapOpened &&
						!Game.instance.gameData.system.IsInventoryOpened)
						.TakeWhile(a => !Game.instance.sceneManager.IsInTransition)
						.TakeUntil(triggerExit.Where(te => te.trigger == enteredTrigger));

				// SubscribeWithState2 passes in the button and the enter event as state. A press
				// announces the trigger action, stops the player, plays the sound, then dispatches
				// on the trigger type in EnterTrigger.
				buttonPress.SubscribeWithState2(button, e, (a, wb, t) => {
					Game.gameStream.Publish(new TriggerAction()
					{
						type = TriggerAction.ActionType.Enter,
						trigger = t.trigger
					});
					Game.instance.player.StopMove();

					wb.PlayButtonSound();

					EnterTrigger(t);

					// Arcane altars, and chests inside a KitCat scene, keep their button and
					// subscriptions armed after a press, so later presses fire again. Every other
					// trigger disarms and hides its button.
					bool IsKitCatChest = t.trigger is ArcaneAltarTrigger || (Game.instance.sceneManager.currentScene.type == SceneType.KitCat && t.trigger is ChestTrigger);
					if (!IsKitCatChest)
					{
						buttonSubs.Clear();
						wb.HideButtonAnimated();
					}
				}).AddTo(buttonSubs);

				// Leaving this trigger hides its button once. Because this watcher also sits in
				// buttonSubs, a later trigger entry disposes it too.
				triggerExit.Where(te => te.trigger == e.trigger).Take(1).SubscribeWithState(button, (_, wb) => {
					buttonSubs.Clear();
					wb.HideButtonAnimated();
				}).AddTo(buttonSubs);
			});

			// An exit event with no trigger resets every pooled button and drops any armed
			// subscriptions.
			stream.EventsOfType<WorldMapTriggerEvent>().Where(e => e.type == WorldMapTriggerEvent.EventType.EXIT && e.trigger == null).Subscribe(e => {
				buttonPool.Reset();
				buttonSubs.Clear();
			});


			var questEvent = stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.OBJECTIVE_START);
			// Trackers are inactive children of objectiveTrackerGroup, and resetting the pool just
			// deactivates them.
			objectiveTrackerPool = ObjectPool.Create(objectiveTrackerPrefab, new ObjectPool.Settings() {
				initialSize = 1,
				canGrow = true,
				OnCreate = (obj) => {
					obj.transform.SetParent(objectiveTrackerGroup.transform, false);
					obj.SetActive(false);
				},
				IsActive = (obj) => {
					return obj.activeInHierarchy;
				},
				OnReset = (obj) => {
					obj.SetActive(false);
				}
			});

			questEvent.Subscribe(e => {
				UpdateObjectiveTrackers(e);
			});


			// The HUD buttons only publish actions on the stream and open nothing themselves.
			m_InventoryButton.OnClickAsObservable().Subscribe((e) => {
				stream.Publish(new InventoryAction() { type = InventoryAction.ActionType.TOGGLE, tab = InventoryWindow.TabType.None });
			});

			m_MinimapButton.OnClickAsObservable().Subscribe((e) => {
				Game.gameStream.Publish(new PlayerAction()
				{
					type = PlayerAction.ActionType.TOGGLE_MINIMAP
				});
			});

			m_FlyingButton.OnClickAsObservable().Subscribe((e) => {
				Game.gameStream.Publish(new PlayerAction()
				{
					type = PlayerAction.ActionType.TOGGLE_FLYING
				});
			});

			// The minimap button swaps sprites to match state: zoom-in while the minimap is open,
			// zoom-out once it is closed.
			stream.EventsOfType<PlayerAction>().Where(e => e.type == PlayerAction.ActionType.OPEN_MINIMAP).Subscribe(e => {
				m_MinimapButton.image.sprite = SpriteLoader.Get("Sprites/ui_undithered", "UI_zoomin");
			});


			stream.EventsOfType<PlayerAction>().Where(e => e.type == PlayerAction.ActionType.CLOSE_MINIMAP).Subscribe(e => {
				m_MinimapButton.image.sprite = SpriteLoader.Get("Sprites/ui_undithered", "UI_zoomout");

			});


			// Entering a scene hides trackers and the minimap and flying buttons. In KitCat,
			// Temple, Subscene and MewGameEnd scenes it also hides the atmosphere overlay.
			stream.EventsOfType<SceneEvent>().Where(e => e.type == SceneEvent.EventType.Entered).Subscribe(_ => {
				Game.instance.gameData.system.ShowObjectiveTrackers.Value = false;
				m_MinimapButton.gameObject.SetActive(false);
				m_FlyingButton.gameObject.SetActive(false);

				if (Game.instance.sceneManager.currentScene.type == SceneType.KitCat ||
					Game.instance.sceneManager.currentScene.type == SceneType.Temple ||
					Game.instance.sceneManager.currentScene.type == SceneType.Subscene || 
					Game.instance.sceneManager.currentScene.type == SceneType.MewGameEnd)
				{
					atmosphere.gameObject.SetActive(false);
				}
			});



			// Exiting a scene restores these. The flying button comes back only if flying is
			// unlocked.
			stream.EventsOfType<SceneEvent>().Where(e => e.type == SceneEvent.EventType.Exited).Subscribe(_ => {
				Game.instance.gameData.system.ShowObjectiveTrackers.Value = true;
				m_MinimapButton.gameObject.SetActive(true);
				m_FlyingButton.gameObject.SetActive(Game.instance.IsUnlocked(Unlockables.Flying));
				atmosphere.gameObject.SetActive(true);
			});


			// Starts the live shift at its resting value, so trackers are placed correctly before
			// any minimap tween runs.
			objectiveTrackerMinimapOffset = objectiveTrackerOffset;

			// On small devices, the inventory, minimap and level-emblem buttons are scaled up by
			// 30% from their existing scale. The flying button is left at its original scale.
			if (Game.instance.gameData.system.IsSmallDevice)
			{
				m_InventoryButton.transform.localScale *= 1.3f;
				m_MinimapButton.transform.localScale *= 1.3f;
				m_LevelUpEmblem.transform.localScale *= 1.3f;
			}


			stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(e => {
				Reset();
			});

			stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.LATE_RESET).Subscribe(e => {
				LateReset();
			});

			// Activating the overworld scene brings the atmosphere back even after a scene-entered
			// event has hidden it.
			stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED  && Game.instance.sceneManager.currentScene.type == SceneType.Overworld).Subscribe(e => {
				atmosphere.gameObject.SetActive(true);
			});
		}

		void Start()
		{
			PlayerData playerData = Game.instance.gameData.player;

			m_LevelStatsGroup.alpha = 0f;

			m_LevelUpCanvasGroup.alpha = 0f;

			GameValues.PlayerStats stats = Game.instance.staticGameData.values.playerStats;

			GameStream stream = Game.gameStream;

			// Shows the per-stat gains after a level-up. Old values are recomputed from the static
			// per-level formula at the current level minus one and subtracted from the current
			// base values. For example, reaching level 5 compares against level 4, so 120 base HP
			// against an old value of 100 shows +20.
			TweenCallback showStats = () => {
				int oldLevel = playerData.progression.level.Value - 1;

				int oldHealth = Formula.GetStatValue(stats.baseHealth, stats.healthMultiplierPerLevel, oldLevel);
				int oldAttack = Formula.GetStatValue(stats.baseAttack, stats.attackMultiplierPerLevel, oldLevel);
				int oldMagic = Formula.GetStatValue(stats.baseMagic, stats.magicMultiplierPerLevel, oldLevel);

				showLevelUpStats = true;
				showLevelUpStatsElapsed = 0f;
				// Each stat starts at +0, so the animated text runs from zero to the gain once the
				// panel has faded in.
				m_StatHp.SetText($"+0");
				m_StatAtk.SetText($"+0");
				m_StatMag.SetText($"+0");

				FadeInCanvasGroup(m_LevelStatsGroup, () => {
					Color32 color = new Color32(20, 249, 41, 255);
					m_StatHp.SetTextAnimated($"+{playerData.combat.hp.baseValue - oldHealth}", 0.25f, Color.white, color);
					m_StatAtk.SetTextAnimated($"+{playerData.combat.attack.baseValue - oldAttack}", 0.25f, Color.white, color);
					m_StatMag.SetTextAnimated($"+{playerData.combat.magic.baseValue - oldMagic}", 0.25f, Color.white, color);

				});
			};


			playerData.progression.level.Subscribe(v => {
				m_LevelText.text = v.ToString();
			});


			// Each XP change plays the level-up panel once the game has started. Before that, only
			// the bar is set and the panel stays hidden.
			playerData.progression.xp.Subscribe(v => {

				if (Game.instance.gameData.system.GameStarted)
				{
					Sequence animLevel = DOTween.Sequence();

					int level = playerData.progression.level.Value;

					animLevel.Append(m_LevelUpCanvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutExpo));

					// lastLevel is the level last shown. If the new level is higher, the label
					// rewinds to the old level and the bar fills to full. The label then pops to
					// 1.5 scale while its text changes, shrinks back, the bar empties and the stat
					// gains appear.
					if (level > playerData.progression.lastLevel)
					{
						m_LevelText.text = playerData.progression.lastLevel.ToString();
						animLevel.AppendCallback(
							() =>
							{
								m_LevelUpProgressBar.UpdateBar(1, 1, true);
							});

						animLevel.AppendInterval(0.5f);
						animLevel.Append(m_LevelText.rectTransform.DOScale(new Vector3(1.5f, 1.5f, 1), 0.25f).SetEase(Ease.OutExpo));
						animLevel.Join(m_LevelText.DOText(level.ToString(), 0.25f));
						animLevel.Append(m_LevelText.rectTransform.DOScale(new Vector3(1, 1, 1), 0.25f).SetEase(Ease.InExpo));
						animLevel.AppendCallback(
							() =>
							{
								m_LevelUpProgressBar.UpdateBar(0, 1, false);
							});
						animLevel.AppendCallback(showStats);
					}
					// The bar then shows current XP against the amount needed at this level, using
					// the alternative formula while the NakedCat modifier is active. The panel
					// stays up 3 seconds, then fades out.
					animLevel.AppendCallback(
						() =>
						{
							m_LevelUpProgressBar.UpdateBar(playerData.progression.xp.Value, MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat) ? Formula.MewExpToNextLevel(level) : Formula.ExpToNextLevel(level), true);
						});
					animLevel.AppendInterval(3f);
					animLevel.OnComplete(
						() =>
						{
							m_LevelUpCanvasGroup.DOKill(false);
							m_LevelUpCanvasGroup.DOFade(0f, 0.25f).SetEase(Ease.InExpo);
						});
					// This is recorded now rather than when the sequence ends, so another XP
					// change during the animation does not replay the level-up.
					playerData.progression.lastLevel = level;
				}
				else
				{
					m_LevelUpProgressBar.UpdateBar(v, Formula.ExpToNextLevel(playerData.progression.level.Value), true);
					m_LevelUpCanvasGroup.alpha = 0f;
				}
			});

			// Tapping the emblem shows the panel again for 3 seconds without touching the bar.
			m_LevelUpEmblem.OnClickAsObservable().Subscribe(_ =>
			{
				Sequence seq = DOTween.Sequence();
				seq.Append(m_LevelUpCanvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutExpo));
				seq.AppendInterval(3f);
				seq.Append(m_LevelUpCanvasGroup.DOFade(0f, 0.25f).SetEase(Ease.InExpo));
				seq.Play();
			});


			// Opening the minimap fades out the combat group and trigger buttons and deactivates
			// them when done. It also fades the emblem and four corner groups and tweens the
			// tracker shift to 0 over half a second. The bottom-right group is not in this list.
			stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP).Subscribe(a => {

				m_CombatGroupTransform.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() => m_CombatGroupTransform.gameObject.SetActive(false));

				buttonGroup.DOFade(0f, 0.5f).OnComplete(() => buttonGroup.gameObject.SetActive(false));

				CanvasGroup[] cgs = new CanvasGroup[] { m_LevelEmblemGroup, m_TopLeftGroup, m_TopRightGroup, m_BottomLeftGroup, m_BottomMiddleGroup };
				for (int i = 0; i < cgs.Length; i++)
				{
					FadeOut(cgs[i]);
				}

				DOTween.To(() => objectiveTrackerMinimapOffset, f => objectiveTrackerMinimapOffset = f, 0, 0.5f).SetEase(Ease.InOutCubic);
			});

			stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP).Subscribe(a => {

				// Combat stats return only if the player is on the ground and not taking off, or
				// is flying but landing. Mid-flight they stay hidden.
				if ((!Game.instance.gameData.player.worldmap.isFlying.Value && !Game.instance.gameData.player.worldmap.isTakingOff.Value)
					|| (Game.instance.gameData.player.worldmap.isFlying.Value && Game.instance.gameData.player.worldmap.isLanding.Value)) {
					FadeIn(m_CombatStatsGroup);
				}

				// OnStart reactivates the button group before its fade begins, because the open
				// handler deactivated it on completion.
				this.buttonGroup.DOFade(1f, 0.5f).OnStart(() => buttonGroup.gameObject.SetActive(true));

				CanvasGroup[] cgs = new CanvasGroup[] { m_LevelEmblemGroup, m_TopLeftGroup, m_TopRightGroup, m_BottomLeftGroup, m_BottomMiddleGroup };
				for (int i = 0; i < cgs.Length; i++)
				{
					FadeIn(cgs[i]);
				}

				DOTween.To(() => objectiveTrackerMinimapOffset, f => objectiveTrackerMinimapOffset = f, objectiveTrackerOffset, 0.5f).SetEase(Ease.InOutCubic);
			});

			// The combat group is scaled to the global UI scale plus 20%.
			m_CombatGroupTransform.localScale = Vector3.one * Game.instance.uiScale * 1.2f;

			// These five groups follow the modal-window rule below. Unlike the minimap lists, this
			// one includes bottom-right and leaves out the level emblem.
			var worldUIGroups = new CanvasGroup[] { m_TopLeftGroup, m_TopRightGroup, m_BottomLeftGroup, m_BottomRightGroup, m_BottomMiddleGroup };

			// Show world ui only if there are no modal windows in the queue
			stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_OPENED).Subscribe(e => {
				// some modal is open
				Game.instance.gameData.system.ShowWorldUI.Value = false;
				// Both modal events only set the flag and publish UPDATE_WORLD_UI. The fade itself
				// is decided in the single handler below.
				Game.gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.UPDATE_WORLD_UI });
			});

			stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_CLOSED).Subscribe(e => {
				// no modal is currently open
				Game.instance.gameData.system.ShowWorldUI.Value = true;
				Game.gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.UPDATE_WORLD_UI });
			});

			stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.UPDATE_WORLD_UI).Subscribe(e => {
				// World UI fades in only when no modal is open and both the inventory and the
				// minimap may open. Any failing check fades all five groups out.
				if (Game.instance.gameData.system.ShowWorldUI.Value && Game.instance.gameData.system.CanOpenInventory && Game.instance.gameData.system.CanOpenMinimap) {
					for (int i = 0; i < worldUIGroups.Length; ++i) {
						FadeIn(worldUIGroups[i]);
					}
				} else {
					for (int i = 0; i < worldUIGroups.Length; ++i) {
						FadeOut(worldUIGroups[i]);
					}
				}
			});

			// init world ui as invisible, since there is an initial modal window
			for (int i = 0; i < worldUIGroups.Length; ++i) {
				// Alpha is set directly without deactivating the groups, so the first FadeIn
				// starts from zero.
				worldUIGroups[i].alpha = 0f;
			}


			// In the overworld, entering combat disables the flying button and dims it to 60%
			// opacity, and leaving combat restores it. Outside the overworld the change is
			// ignored.
			playerData.combat.isInCombat.Where(v => Game.instance.sceneManager.currentScene.type == SceneType.Overworld).Subscribe(v => {
				m_FlyingButton.enabled = !v;
				m_FlyingButton.interactable = !v;
				m_FlyingButton.image.DOKill(false);
				m_FlyingButton.image.DOFade(!v ? 1f : 0.6f, 0.25f);
			});

			playerData.meta.unlocks.Subscribe(v => {
				m_FlyingButton.gameObject.SetActive(Game.instance.IsUnlocked(Unlockables.Flying));
			});

			// Taking off from the ground hides the combat stats, and landing while flying shows
			// them again. Both handlers read isFlying at the moment their own flag changes.
			playerData.worldmap.isTakingOff.Subscribe(v => {
				if (!Game.instance.gameData.player.worldmap.isFlying.Value && v)
				{
					FadeOut(m_CombatStatsGroup);
				}
			});

			playerData.worldmap.isLanding.Subscribe(v => {
				if (Game.instance.gameData.player.worldmap.isFlying.Value && v)
				{
					FadeIn(m_CombatStatsGroup);
				}
			});
		}

		/// <summary>
		/// Fades in over 0.25 s, runs onFadedIn, then schedules a fade-out after delaySeconds (3 by
		/// default). DOKill first drops any running fade, so a repeated call restarts from the
		/// current alpha.
		/// </summary>
		void FadeInCanvasGroup(CanvasGroup canvasGroup, System.Action onFadedIn = null, float delaySeconds = 3f)
		{
			canvasGroup.gameObject.SetActive(true);
			canvasGroup.DOKill(false);
			canvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutCubic).OnComplete(() =>
			   {
				   if (onFadedIn != null)
					   onFadedIn();

				   FadeOutCanvasGroup(canvasGroup, delaySeconds);
			   });
		}

		/// <summary>
		/// The object is deactivated only when this fade completes. A new fade-in before then kills
		/// the tween and cancels the pending deactivation.
		/// </summary>
		void FadeOutCanvasGroup(CanvasGroup canvasGroup, float delaySeconds)
		{
			canvasGroup.DOKill(false);
			canvasGroup.DOFade(0f, 0.25f).SetEase(Ease.InCubic).SetDelay(delaySeconds).OnComplete(
				() => { canvasGroup.gameObject.SetActive(false); }
			);
		}

		/// <summary>
		/// Keeps the combat group 0.7 world units below the player, converted to a canvas point. It
		/// is skipped while the group is inactive, as after the minimap opens.
		/// </summary>
		void UpdatePlayerCombatHUD()
		{
			if (null != m_Game)
			{
				if(m_CombatGroupTransform.gameObject.activeSelf == false) {
					return;
				}  
				Vector3 pos = m_Game.guiSystem.WorldToCanvasPoint (m_Game.gameData.player.worldmap.position.Value + Vector3.down * 0.7f);
				m_CombatGroupTransform.transform.position = pos;
			}
		}

		/// <summary>
		/// Unity calls this after every Update, so it reads the player position as it stands after
		/// that frame's Update calls. It does nothing until Initialize has stored the game.
		/// </summary>
		void LateUpdate()
		{
			if (null != m_Game)
			{
				UpdatePlayerCombatHUD ();

				if(showLevelUpStats)
				{
					// The stats panel follows a point 0.75 right and 0.25 up from the player. Once
					// the 5-second window ends, it keeps its last position while fading.
					m_LevelStatsGroup.transform.position = m_Game.guiSystem.WorldToCanvasPoint (m_Game.gameData.player.worldmap.position.Value + new Vector3(0.75f, 0.25f, 0));

					showLevelUpStatsElapsed += Time.deltaTime;
					if(showLevelUpStatsElapsed > 5f)
					{
						showLevelUpStats = false;
					}

				}
			}
		}

		/// <summary>
		/// Treats both segments in 2D, using only x and y, with directions (A, B). den is their 2D
		/// cross product, and the point is reported only when both parameters lie in 0..1. For
		/// example, (0,0)-(2,0) against (1,-1)-(1,1) gives den 4, ua 0.5 and ub 0.5, so the point
		/// is (1,0). Parallel segments give den 0, and the resulting infinite or NaN parameters
		/// fail the range test.
		/// </summary>
		bool LineIntersectionPoint(Vector3 ps1, Vector3 pe1, Vector3 ps2, Vector3 pe2, out Vector3 intersection)
		{
			// Get A,B of first line - points : ps1 to pe1
			intersection = Vector3.zero;

			float A1 = pe1.x - ps1.x;
			float B1 = pe1.y - ps1.y;
			// Get A,B of second line - points : ps2 to pe2
			float A2 = pe2.x - ps2.x;
			float B2 = pe2.y - ps2.y;

			// Get delta
			float den = -A2 * B1 + A1 * B2;
			// get alpha and beta
			float ua = (-B1 * (ps1.x - ps2.x) + A1 * (ps1.y - ps2.y)) / den;
			float ub = (A2 * (ps1.y - ps2.y) - B2 * (ps1.x - ps2.x)) / den;
			// get the intersection point
			if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
			{
				intersection.x = ps1.x + ub * A1;
				intersection.y = ps1.y + ub * B1;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks only that the point lies inside the x-y box spanned by start and end. z is
		/// ignored.
		/// </summary>
		bool PointInLineSegment(Vector3 point, Vector3 start, Vector3 end)
		{
			return (point.x >= Mathf.Min(start.x, end.x) && point.x <= Mathf.Max(start.x, end.x)
				&& point.y >= Mathf.Min(start.y, end.y) && point.y <= Mathf.Max(start.y, end.y));
		}

		/// <summary>
		/// Blocks input at once, then deactivates the object once the 0.25 s fade ends.
		/// </summary>
		void FadeOut(CanvasGroup cg)
		{
			cg.interactable = false;
			cg.DOKill(false);
			cg.DOFade(0f, 0.25f).SetEase(Ease.InCubic).OnComplete(() => {
				cg.gameObject.SetActive(false);
			});
		}
		/// <summary>
		/// Reverses FadeOut: it reactivates the object first and restores input only when fully
		/// visible.
		/// </summary>
		void FadeIn(CanvasGroup cg)
		{
			cg.gameObject.SetActive(true);
			cg.DOKill(false);
			cg.DOFade(1f, 0.25f).SetEase(Ease.InCubic).OnComplete(() => {
				cg.interactable = true;
			});
		}

		/// <summary>
		/// Takes a pooled tracker and runs a per-frame loop. The loop either places the tracker
		/// over an on-screen target or turns it into an edge arrow pointing toward an off-screen
		/// one.
		/// </summary>
		void UpdateObjectiveTrackers(QuestEvent e)
		{
			Vector3 targetPos;
			GameObject objectiveTracker = objectiveTrackerPool.Get();

			if (objectiveTracker == null)
			{
				UnityEngine.Debug.LogErrorFormat("WorldMapHUD::ObjectiveTracker is null!!!");
				return;
			}


			// These locals are captured by the per-frame closure, so they persist between frames
			// separately for each tracker.
			bool wasInViewport = false;
			bool hideInView = false;
			bool isRotating = false;

			// Spawner objectives aim at the spawner and hide their tracker while it is on screen.
			// All other types aim at the quest trigger and keep showing it.
			switch (e.objectiveType)
			{
				case ObjectiveType.SPAWNER:
					targetPos = 	Game.instance.enemyManager.GetSpawner(e.spawnerId).transform.position;
					hideInView = true;
					break;
				case ObjectiveType.GOTO:
				case ObjectiveType.EVENT:
				default:
					targetPos = Game.instance.questManager.GetTrigger(e.triggerId).transform.position;
					break;
			}


			// Read once per tracker, so later canvas resizes are not picked up by this loop.
			Vector2 canvasSize = (objectiveTracker.GetComponentInParent<Canvas>().transform as RectTransform).rect.size;
			float factor = Game.instance.guiSystem.GetComponentInChildren<UnityEngine.UI.CanvasScaler>().scaleFactor;
			RectTransform objectiveTrackerTransform = objectiveTracker.GetComponent<RectTransform>();
			objectiveTrackerTransform.localScale = Vector2.one;
			objectiveTrackerTransform.localRotation = Quaternion.Euler(Vector3.zero);
			// Tweens left on a reused tracker are killed before an endless 1 to 1.3 scale pulse
			// starts.
			objectiveTrackerTransform.DOKill();
			objectiveTrackerTransform.DOScale(1.3f, 0.5f).SetLoops(-1, LoopType.Yoyo);

			// The z = 0 plane, since it passes through the origin and both axis points. Screen
			// corners are projected onto it.
			Plane plane = new Plane(Vector3.right, Vector3.up, Vector3.zero);

			// The loop ends at OBJECTIVE_END for the same block. The second callback then
			// deactivates the tracker.
			var stateResetEvent = Game.gameStream.EventsOfType<QuestEvent>().Where(evt => evt.type == QuestEvent.EventType.OBJECTIVE_END).Where(evt => evt.block == e.block);

			objectiveTracker.SetActive(true);
			// StartWith(0) places the tracker immediately instead of waiting a frame.
			Observable.EveryUpdate()
				.TakeUntil(stateResetEvent)
				.StartWith(0)
			.SubscribeWithState2(objectiveTracker, objectiveTrackerTransform, (e2, tracker, trackerTransform) => {

				// Trackers are hidden wholesale while ShowObjectiveTrackers is false, for example
				// after entering a scene.
				bool enabled = Game.instance.gameData.system.ShowObjectiveTrackers.Value;
				tracker.SetActive(enabled);
				if (!enabled) return;

				// Margins are in viewport units. The bottom margin is the offset over canvas
				// height, and the top also subtracts half the tracker height. For example, offset
				// 60 on a 1080 canvas with a 40-tall tracker gives bottom 0.056 and top 1 - 0.056
				// - 0.019 = 0.926.
				float yOffset = objectiveTrackerOffset / canvasSize.y;
				float yOffsetTop;
				yOffsetTop = trackerTransform.rect.height / 2 / canvasSize.y;//offset for indicator height


				float bottomOffset = yOffset;
				float topOffset = 1 - yOffset - yOffsetTop;
				Vector3 screenPos = Game.instance.worldCamera.WorldToViewportPoint(targetPos);
				bool targetIsInView = screenPos.x >= 0 && screenPos.x <= 1 && screenPos.y >= bottomOffset && screenPos.y <= topOffset;


				if (!Game.instance.gameData.system.IsMinimapOpening && !Game.instance.gameData.system.IsMinimapOpened)
				{
					// Below the bottom margin, the shift shrinks proportionally. At viewport y
					// equal to half of yOffset it is half of objectiveTrackerOffset, and at or
					// below 0 it is zero.
					if (screenPos.y < bottomOffset)
						objectiveTrackerMinimapOffset = Mathf.InverseLerp(0f, yOffset, screenPos.y) * objectiveTrackerOffset;
					else
						objectiveTrackerMinimapOffset = objectiveTrackerOffset;
				}

				// Off screen, the screen corners are projected to z = 0 to form the visible world
				// quad. The segment from the view centre to the target is then cut against each
				// edge, and a crossing replaces screenPos with that border point.
				if (!targetIsInView)
				{
					Vector2[] outOfViewCorners = new Vector2[] {
												   new Vector2( 0, 0 ),
												   new Vector2( UnityEngine.Screen.width, 0 ),
												   new Vector2( UnityEngine.Screen.width, UnityEngine.Screen.height ),
												   new Vector2( 0, UnityEngine.Screen.height ),
											   };
					Vector3[] outOfViewCornerPoints = new Vector3[outOfViewCorners.Length];

					for (int i = 0; i < outOfViewCorners.Length; i++)
					{
						Ray corner = Game.instance.worldCamera.ScreenPointToRay(outOfViewCorners[i]);
						float distance;
						plane.Raycast(corner, out distance);
						outOfViewCornerPoints[i] = corner.GetPoint(distance);
					}


					Ray worldCenter = Game.instance.worldCamera.ScreenPointToRay(new Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f));
					float centerDistance;
					plane.Raycast(worldCenter, out centerDistance);
					Vector3 worldCenterPoint = worldCenter.GetPoint(centerDistance);


					// Edge i runs from corner i to corner (i+1) % 4, so the last edge closes back
					// to the first corner. If several edges match, the last one wins.
					for (int i = 0; i < 4; ++i)
					{
						Vector3 cornerStart = outOfViewCornerPoints[i];
						Vector3 cornerEnd = outOfViewCornerPoints[(i + 1) % 4];

						Vector3 intersection;

						bool lineIntersected = LineIntersectionPoint(cornerStart, cornerEnd, worldCenterPoint, targetPos, out intersection);
						if (lineIntersected && PointInLineSegment(intersection, worldCenterPoint, targetPos))
						{
							screenPos = Game.instance.worldCamera.WorldToViewportPoint(intersection);
						}
					}


					// The arrow points from the view centre while the minimap is open, otherwise
					// from the player.
					Vector3 dir;
					if (Game.instance.gameData.system.IsMinimapOpened)
						dir = targetPos - worldCenterPoint;
					else
						dir = targetPos - Game.instance.gameData.player.worldmap.position.Value;

					// FromToRotation turns the tracker's downward axis toward dir. The rotation
					// animates on the frame the target leaves view, and afterwards it snaps unless
					// that animation is still running.
					if (wasInViewport)
					{
						Quaternion to = Quaternion.FromToRotation(new Vector3(0, -1, 0), dir);
						trackerTransform.DOLocalRotate(to.eulerAngles, 0.5f).OnStart(() => isRotating = true).OnComplete(() => isRotating = false);
					}
					else if (!isRotating)
					{
						trackerTransform.localRotation = Quaternion.FromToRotation(new Vector3(0, -1, 0), dir);
					}

				}
				else
				{
					// On the frame the target enters view, including the first frame, the arrow
					// rotates back upright. Spawner trackers are then hidden.
					if (!wasInViewport) trackerTransform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f);
					if (hideInView) tracker.SetActive(false);
				}

				// Kept for the next frame to detect when the target crosses the view edge.
				wasInViewport = targetIsInView;


				// Maps viewport 0..1 to canvas coordinates centred on 0. Off-screen arrows use 75%
				// of the canvas, so they sit inside the edges. For example, on 1920 wide, x = 1
				// gives 1440 * 0.5 = 720, clamped to ±720.
				Vector2 ViewportPosition = canvasSize;
				if (!targetIsInView)
				{
					ViewportPosition = canvasSize * 0.75f;
				}
				Vector2 screenCenter = new Vector2(ViewportPosition.x * (screenPos.x - 0.5f), ViewportPosition.y * (screenPos.y - 0.5f));//basically change canvas position to center to 0,0

				//now you can set the position of the ui element
				screenCenter.x = Mathf.Clamp(screenCenter.x, ViewportPosition.x * -0.5f, ViewportPosition.x * 0.5f);
				// The shift is added before clamping, so it raises a tracker but never past the
				// top edge.
				screenCenter.y = Mathf.Clamp(screenCenter.y + objectiveTrackerMinimapOffset, ViewportPosition.y * -0.5f, ViewportPosition.y * 0.5f);

				trackerTransform.anchoredPosition = screenCenter;

			}, (tracker, trackerTransform) => {
				tracker.SetActive(false);
			}).AddTo(subs);
		}

		/// <summary>
		/// Maps the trigger's runtime type to the action published on the stream, and the first
		/// matching type wins. KitCat and temple triggers send SKIP instead of ENTER when the
		/// current scene is already of that type.
		/// </summary>
		void EnterTrigger(WorldMapTriggerEvent e)
		{
			GameStream stream = Game.gameStream;

			if (e.trigger is MessageTrigger) {
				stream.Publish(new MessageEvent() { type = MessageEvent.EventType.INSPECTED, trigger = e.trigger });
			}
			else if (e.trigger is KitCatTrigger) {
				stream.Publish(new KitCatAction() { type = Game.instance.sceneManager.currentScene.type == SceneType.KitCat ? KitCatAction.ActionType.SKIP : KitCatAction.ActionType.ENTER });
			}
			else if (e.trigger is ArcaneTempleTrigger) {
				ArcaneTempleTrigger t = e.trigger as ArcaneTempleTrigger;
				stream.Publish(new TempleAction() { type = Game.instance.sceneManager.currentScene.type == SceneType.Temple ? TempleAction.ActionType.SKIP : TempleAction.ActionType.ENTER, trigger = t });
			}
			else if (e.trigger is TownTrigger) {
				TownTrigger t = e.trigger as TownTrigger;
				stream.Publish(new TownAction() { type = TownAction.ActionType.ENTER, townId = t.townId });
			}
			else if (e.trigger is CaveTrigger) {
				CaveTrigger t = e.trigger as CaveTrigger;
				stream.Publish(new CaveAction() { type = CaveAction.ActionType.ENTER, caveId = t.caveId });
			}
			else if (e.trigger is CaveExitTrigger) {
				stream.Publish(new CaveAction() { type = CaveAction.ActionType.EXIT });
			}
			else if (e.trigger is ChestTrigger) {
				ChestTrigger t = e.trigger as ChestTrigger;
				stream.Publish(new ChestAction() { type = ChestAction.ActionType.INSPECT, trigger = t });
			}
			else if (e.trigger is CatnapTrigger) {
				CatnapTrigger t = e.trigger as CatnapTrigger;
				// The catnap spot is stored as the last checkpoint before the catnap action is
				// sent.
				Game.instance.gameData.player.worldmap.lastCheckpoint.Value = t.transform.position;
				stream.Publish(new PlayerAction() { type = PlayerAction.ActionType.CATNAP });
			}
			else if (e.trigger is ArcaneAltarTrigger) {
				ArcaneAltarTrigger t = e.trigger as ArcaneAltarTrigger;
				Skill skill = Game.instance.skillManager.GetSkill(t.skillId);
				// Altar skills already at their maximum level publish nothing.
				if (skill.level < skill.data.maxLevel) {
					stream.Publish(new SkillAction() { type = SkillAction.ActionType.VIEW, skill = skill });
				}
			}
			else if (e.trigger is MewGameEndExitTrigger) {
				Game.gameStream.Publish(new MewGameEvent() { type = MewGameEvent.EventType.ExitEndScene });
			}
			else {
				UnityEngine.Debug.LogError("WorldMapHUD -  to enter trigger no known trigger type!");
			}

		}

		/// <summary>
		/// Clearing subs stops every running objective-tracker loop; resetting the pool deactivates
		/// their trackers.
		/// </summary>
		private void Reset()
		{
			subs.Clear();
			objectiveTrackerPool.Reset();
			// The level stats panel is hidden by alpha only. Its object stays active.
			m_LevelStatsGroup.alpha = 0f;
		}


		void LateReset()
		{
			// Restores the HUD buttons hidden by a scene entry. Flying stays hidden unless
			// unlocked.
			m_MinimapButton.gameObject.SetActive(true);
			m_FlyingButton.gameObject.SetActive(Game.instance.IsUnlocked(Unlockables.Flying));
			m_InventoryButton.gameObject.SetActive(true);
		}


		void WorldButton_OnButtonPress()
		{

		}

		void SetupDevEvents()
		{
			var gameStream = Game.gameStream;

			// Dev minimap actions only hide or show the combat stats group. They do not touch the
			// other groups or the tracker shift.
			gameStream.EventsOfType<DevAction>().Where(a => a.type == DevAction.ActionType.OPEN_MINIMAP).Subscribe(a => {
				FadeOut(m_CombatStatsGroup);
			});

			gameStream.EventsOfType<DevAction>().Where(a => a.type == DevAction.ActionType.CLOSED_MINIMAP).Subscribe(a => {
				FadeIn(m_CombatStatsGroup);
			});
		}
	}
}
