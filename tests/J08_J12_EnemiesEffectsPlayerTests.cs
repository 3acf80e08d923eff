/*
 * Exercises the world grid that turns cells on around the player, the spawners and enemies that
 * live in those cells, pooled effects and collectibles, and the player's regeneration and death.
 * Place moves the player through its reactive position, Lose publishes the end of a combat, and
 * SpawnOne reuses the wolves' quest spawner for other kinds. Element is a bare grid element that
 * counts its callbacks. Timings are checked by stepping just short of and just past the expected
 * moment, for example 0.9 s and then 1.1 s for a spawner's CLEARED event.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J08 world grid, J09 enemy spawning, J10 enemy behaviour, J11 effects and pickups, J12 player
// upkeep. The world map (example/) has two roaming cats at (8, -3) near the start (respawn 5 s),
// quest-only wolves at (10, -10) and dragons at (48, -46), a coin (5) and an orb (10); its grid is
// 4 x 4 cells of 16 units.
public class J08_J12_EnemiesEffectsPlayerTests
{
	static EnemySpawner Spawner(string id) => Game.instance.enemyManager.GetSpawner(id);

	// The player is put there, as a loaded checkpoint puts it (the grid follows at once).
	static void Place(GameFixture game, float x, float y)
	{
		// Only the reactive position is set; the 0.1 s step lets the grid and spawners react
		// before the caller checks.
		Game.instance.gameData.player.worldmap.position.Value = new Vector3(x, y);
		game.Step(0.1f);
	}

	// The combat part's verdict: the enemy (or the player) lost.
	static void Lose(ICombatEntity loser) => Game.gameStream.Publish(new CombatEvent { type = CombatEvent.EventType.END, loser = loser });

	// One enemy of a kind, spawned by the wolves' quest spawner next to the start (it starts
	// listening to combat on its first frame).
	static Enemy SpawnOne(GameFixture game, string enemyId)
	{
		var spawner = Spawner("spawner_wolves");
		// Kind and cap are changed before Activate so the spawner makes exactly one of the given
		// kind; Single fails on any other number.
		spawner.enemyId = enemyId;
		spawner.maxEnemies = 1;
		spawner.Activate();
		game.Step(0.1f);
		return spawner.enemies.Single();
	}

	class Element : IWorldGridCellElement
	{
		public Vector3 at;
		public int on, off;
		public bool active;
		public WorldGridCell cell { get; set; }
		public Vector3 GetPosition() => at;
		/// <summary>
		/// on and off count the callbacks. active becomes true on the first and false on the second
		/// (++on &gt; 0 always holds from 0, ++off &lt; 0 never does), so active shows the last
		/// state told.
		/// </summary>
		public void OnGridCellBecameActive() => active = ++on > 0;
		public void OnGridCellBecameInactive() => active = ++off < 0;
		public void OnGridCellReset() { }
	}

	/// <summary>
	/// Lists active cells in flat index order as "row,col" separated by spaces, for example "0,0
	/// 0,1 1,0 1,1" for the top-left corner.
	/// </summary>
	static string Active(WorldGrid grid) => string.Join(" ", Enumerable.Range(0, grid.rows * grid.columns).Select(i => grid.GetCellAt(i))
		.Where(c => c.isActive).Select(c => c.coords.r + "," + c.coords.c));

	[Fact]
	public void J08_WorldGrid()
	{
		using var game = new GameFixture().NewGame();
		var cats = Spawner("spawner_cats");
		var despawns = GameFixture.Record<EnemyEvent>();
		// With 16-unit cells, the start is in cell 0,0. The window spans rows r-2 to r+1 and
		// columns c-1 to c+1, clamped at the edges, which leaves rows 0 to 1 and columns 0 to 1.
		Assert.Equal("0,0 0,1 1,0 1,1", Active(Game.instance.gameData.world.grid));
		Assert.True(cats.isCellActive);
		Assert.Equal(2, cats.enemies.Count);

		// (40, -40) is cell 2,2, so rows 0 to 3 and columns 1 to 3 are on. The cats' cell goes
		// off, which despawns both cats and hides their spawner.
		Place(game, 40, -40);
		Assert.Equal("0,1 0,2 0,3 1,1 1,2 1,3 2,1 2,2 2,3 3,1 3,2 3,3", Active(Game.instance.gameData.world.grid));
		Assert.False(cats.isCellActive);
		Assert.False(cats.gameObject.activeSelf);
		Assert.Empty(cats.enemies);
		Assert.Equal(2, despawns.Count(e => e.type == EnemyEvent.EventType.DESPAWN));
		Assert.True(Spawner("spawner_dragons").isCellActive);

		// Back near the start, both cats are spawned again.
		Place(game, 1, -1);
		Assert.True(cats.gameObject.activeSelf);
		Assert.Equal(2, cats.enemies.Count);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WorldGrid_WindowAroundPlayer_CellInBothWindowsGetsNoCallbacks()
	{
		// Ten by ten cells of 10 units. (55, -55) is cell 5,5, so rows 3 to 6 and columns 4 to 6
		// are on.
		var grid = new WorldGrid(10, 10, 100, 100);
		grid.Init(new Vector3(55, -55));
		Assert.Equal("3,4 3,5 3,6 4,4 4,5 4,6 5,4 5,5 5,6 6,4 6,5 6,6", Active(grid));
		var stays = new Element { at = new Vector3(55, -45) };
		var left = new Element { at = new Vector3(45, -45) };
		var entered = new Element { at = new Vector3(75, -45) };
		// Adding an element tells it its cell's state once: stays (4,5) and left (4,4) get on, and
		// entered (4,7) gets off.
		foreach (var e in new[] { stays, left, entered }) grid.AddElement(e);
		Assert.Equal((1, 0, 1, 0, 0, 1), (stays.on, stays.off, left.on, left.off, entered.on, entered.off));

		// Moving to cell 5,6 shifts the columns to 5 to 7. Left's column 4 turns off and entered's
		// column 7 turns on, while stays, on in both windows, hears nothing.
		grid.UpdatePlayerPosition(new Vector3(65, -55));
		Assert.Equal("3,5 3,6 3,7 4,5 4,6 4,7 5,5 5,6 5,7 6,5 6,6 6,7", Active(grid));
		Assert.Equal((1, 0, 1, 1, 1, 1), (stays.on, stays.off, left.on, left.off, entered.on, entered.off));

		// Positions outside the world clamp to the edge cells.
		grid.UpdatePlayerPosition(new Vector3(-500, 500));
		// The clamp to cell 0,0 turns cell 4,5 off, so stays gets its first off here.
		Assert.Equal("0,0 0,1 1,0 1,1", Active(grid));
		// An element moving into another cell is told that cell's state.
		left.at = new Vector3(5, -5);
		// left moves into the active cell 0,0 and gets its second on. stays moves into the
		// inactive 9,9 and gets a second off, even though it was already off.
		grid.UpdateElementPosition(left);
		stays.at = new Vector3(95, -95);
		grid.UpdateElementPosition(stays);
		Assert.Equal((true, false), (left.active, stays.active));
		Assert.Same(grid.GetCellAt(0, 0), left.cell);
		// The old cell drops the element when it moves.
		Assert.DoesNotContain(left, grid.GetCellAt(4, 4).elements);
		Assert.Equal((2, 1, 1, 2), (left.on, left.off, stays.on, stays.off)); // told once each
	}

	[Fact]
	public void J09_EnemySpawning()
	{
		using var game = new GameFixture().NewGame();
		var events = GameFixture.Record<EnemySpawnerEvent>();
		// The two opening messages are closed before the trigger that spawns the quest wolves.
		game.CloseMessage(2);
		Host.Trigger("Triggers/goto_village");
		game.Step(0.1f);
		var wolves = Spawner("spawner_wolves").enemies.ToArray();
		Assert.Equal(3, wolves.Length);
		Assert.All(wolves, w => Assert.True(w.isQuestObjective && w.isActive));

		foreach (var wolf in wolves) Lose(wolf);
		// CLEARED comes between 0.9 and 1.1 s after the last wolf loses, and not before.
		game.Step(0.9f);
		Assert.DoesNotContain(events, e => e.type == EnemySpawnerEvent.EventType.CLEARED);
		game.Step(0.2f);
		Assert.Single(events, e => e.type == EnemySpawnerEvent.EventType.CLEARED);
		Assert.All(wolves, w => Assert.False(w.isActive || w.gameObject.activeSelf));
		// Clearing the spawner moves the main quest on to index 4.
		Assert.Equal(4, Game.instance.gameData.player.quest.currentMainQuest.index); // on to the message after the wolves
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Spawner_RespawnsAfterItsTime_SpawnsOnlyTheShortfall_NeverCleared()
	{
		using var game = new GameFixture().NewGame();
		var cats = Spawner("spawner_cats");
		var events = GameFixture.Record<EnemySpawnerEvent>();
		float died = 0, spawned = 0;
		// Keeps the time of the last DIED and of the last spawner event, so their difference is
		// the respawn delay.
		Game.gameStream.EventsOfType<EnemyEvent>().Where(e => e.type == EnemyEvent.EventType.DIED).Subscribe(_ => died = Time.time);
		Game.gameStream.EventsOfType<EnemySpawnerEvent>().Subscribe(_ => spawned = Time.time);
		var cat = cats.enemies[0];
		Lose(cat);
		cat.SendMessage("OnDeathAnimationEnd");
		// The cat needs its death animation end before it dies. Its replacement appears 5 to 5.05
		// s after DIED, matching the 5 s respawn.
		game.Step(6);
		Assert.InRange(spawned - died, 5f, 5.05f);
		Assert.Equal(2, cats.enemies.Count);

		// One dies, the other is despawned with its cell: back in view only the despawned one returns
		// (the timer is held while the spawner is off).
		Lose(cats.enemies[0]);
		cats.enemies[0].SendMessage("OnDeathAnimationEnd");
		game.Step(1.1f);
		Place(game, 40, -40);
		Assert.Empty(cats.enemies);
		// Six seconds out of view exceed the 5 s respawn, yet on return only one cat comes back at
		// once (one event). The second follows within the next 5 s.
		game.Step(6);
		events.Clear();
		Place(game, 1, -1);
		Assert.Single(events);
		Assert.Single(cats.enemies);
		game.Step(5);
		Assert.Equal(2, cats.enemies.Count);
		Assert.DoesNotContain(events, e => e.type == EnemySpawnerEvent.EventType.CLEARED);
	}

	[Fact]
	public void QuestOnlySpawner_SpawnsWhenActivatedAndInView_DeactivateDespawnsWithoutClearing()
	{
		using var game = new GameFixture().NewGame();
		var wolves = Spawner("spawner_wolves");
		var events = GameFixture.Record<EnemySpawnerEvent>();
		Assert.True(wolves.isCellActive);
		Assert.Empty(wolves.enemies);

		Place(game, 40, -40);
		// Activating out of view spawns nothing until the cell turns on.
		wolves.Activate();
		Assert.Empty(wolves.enemies);
		Place(game, 1, -1);
		Assert.Equal(3, wolves.enemies.Count);
		Assert.All(wolves.enemies, w => Assert.True(w.isQuestObjective));

		var spawned = wolves.enemies.ToArray();
		// Deactivate despawns the enemies within one step and sends no CLEARED, and later cell
		// changes do not bring them back.
		wolves.Deactivate();
		game.Step(0.1f);
		Assert.Empty(wolves.enemies);
		Assert.All(spawned, w => Assert.False(w.isActive));
		Assert.DoesNotContain(events, e => e.type == EnemySpawnerEvent.EventType.CLEARED);
		Place(game, 40, -40);
		Place(game, 1, -1);
		Assert.Empty(wolves.enemies);
	}

	[Fact]
	public void J10_EnemyBehaviour()
	{
		using var game = new GameFixture().NewGame();
		var cat = Spawner("spawner_cats").enemies[0];
		// A level 1 cat has 40 hp and starts at full health.
		Assert.Equal((1, 40, 40), (cat.data.bio.level, cat.data.combat.hp.Value, cat.data.combat.currentHealth.Value));
		Assert.False(cat.isQuestObjective);

		var target = cat.GetPosition() + new Vector3(-1, -0.5f);
		cat.MoveTowards(target);
		game.Step(0.1f);
		Assert.True(cat.data.worldmap.isMoving.Value);
		// A negative x scale on the container shows the cat turned toward the left, the way it
		// moves.
		Assert.True(cat.enemyContainer.transform.localScale.x < 0);
		game.Step(1);
		// After 1 s the cat stands exactly on the target and is no longer moving.
		Assert.Equal(0f, (target - cat.GetPosition()).magnitude);
		Assert.False(cat.data.worldmap.isMoving.Value);

		cat.SetTargeted(true);
		game.Step(0.1f);
		Assert.True(cat.transform.Find("TargetingCircle").gameObject.activeSelf);

		var died = GameFixture.Record<EnemyEvent>();
		Lose(cat);
		// DIE is published at once and the hit box turns off, but a cat stays until its death
		// animation ends, even 3 s later.
		Assert.Equal(EnemyEvent.EventType.DIE, died.Single().type);
		Assert.False(cat.hitBox.enabled);
		game.Step(3);
		Assert.Single(died); // a cat waits for its death animation
		cat.SendMessage("OnDeathAnimationEnd");
		// After the animation end, the body fades for about a second. At 0.95 s it is nearly
		// transparent; at 1.05 s DIED has come, the cat is inactive and its targeting circle is
		// off.
		game.Step(0.95f);
		Assert.Single(died);
		Assert.True(cat.GetBodySprites()[0].color.a < 0.05f);
		game.Step(0.1f);
		Assert.Equal(EnemyEvent.EventType.DIED, died.Last().type);
		Assert.False(cat.isActive || cat.gameObject.activeSelf);
		Assert.False(cat.transform.Find("TargetingCircle").gameObject.activeSelf);
		Assert.Empty(Engine.Errors);
	}

	[Theory]
	[InlineData(false, 40, 8, 7, 5, 1)]
	[InlineData(false, 56, 10, 9, 6, 3)]
	[InlineData(true, 84, 10, 14, 9, 3)]
	public void Enemy_StatsByLevel_StrongerEnemiesRaiseAllButDefence(bool stronger, int hp, int defence, int attack, int magic, int level)
	{
		using var game = new GameFixture().NewGame();
		var mew = Game.instance.gameData.mew;
		// The modifier is set in every case; only isMewGame differs, so it decides whether
		// Stronger Enemies applies.
		mew.isMewGame = stronger;
		mew.modifiers = MewGameModifiers.StrongerEnemies;
		var cat = Spawner("spawner_cats").enemies[0];
		cat.SetData(level);
		var c = cat.data.combat;
		// Level 3 gives 56 hp, 10 defence, 9 attack and 6 magic. Stronger Enemies multiplies all
		// but defence by 1.5, giving 84, 14 (from 13.5) and 9, and current health and defence
		// start full.
		Assert.Equal((hp, defence, attack, magic), (c.hp.Value, c.defence.Value, c.attack.Value, c.magic.Value));
		Assert.Equal((hp, defence), (c.currentHealth.Value, c.currentDefence.Value));
	}

	[Theory]
	[InlineData("wolf", 1f, 1f)]
	[InlineData("dragon_minion", 1f, 2f)]
	[InlineData("dragon", 3.4f, 4f)]
	public void Enemy_DeathFadeAndDied_TimedByKind(string kind, float fadeFrom, float died)
	{
		using var game = new GameFixture().NewGame();
		var enemy = SpawnOne(game, kind);
		var events = GameFixture.Record<EnemyEvent>();
		var body = enemy.GetBodySprites()[0];
		Lose(enemy);
		// Steps to 0.05 s before the fade and checks the body is still opaque, then to 0.05 s
		// before DIED and checks none has come yet. These kinds die with no death animation
		// message sent. A wolf's fade time equals its DIED time, so its fade is not checked.
		game.Step(fadeFrom - 0.05f);
		Assert.Equal(1f, body.color.a);
		game.Step(died - fadeFrom);
		Assert.DoesNotContain(events, e => e.type == EnemyEvent.EventType.DIED);
		if (died > fadeFrom) Assert.True(body.color.a < 0.1f);
		game.Step(0.1f);
		Assert.Contains(events, e => e.type == EnemyEvent.EventType.DIED);
		Assert.False(enemy.isActive);
	}

	[Fact]
	public void Enemy_Knockback_FirstCooldownOneFrameThenInterval_ShakeAlways()
	{
		using var game = new GameFixture().NewGame();
		var cat = Spawner("spawner_cats").enemies[0];
		// The player stands one unit to the left, so a push moves the cat 0.6 units right.
		cat.rb.position = new Vector2(4, -3);
		Place(game, 3, -3);
		void Hit() => Game.gameStream.Publish(new CombatEvent { type = CombatEvent.EventType.ATTACK_RESOLVED, source = Game.instance.player, target = cat });
		float x = 4;
		// Hits come at 0, 0.3, 0.6 and 1.1 s. The second push lands 0.3 s after the first, but the
		// hit 0.3 s after that is refused, and the one 0.8 s after the second push lands.
		foreach (var pushed in new[] { true, true, false, true })
		{
			Hit();
			game.Step(0.2f);
			x += pushed ? 0.6f : 0;
			Assert.Equal(x, cat.GetPosition().x, 3);
			game.Step(pushed ? 0.1f : 0.3f);
		}
		// This last hit comes 0.3 s after a push, the gap that refused the third hit, yet after
		// one frame the container is offset by the shake.
		Hit();
		game.Step(Host.Frame);
		Assert.NotEqual(Vector3.zero, cat.enemyContainer.transform.localPosition);
	}

	[Fact]
	public void Enemy_WarningCircle_ScaledAndReturned_DeathDoesNotHideAnothersCircle()
	{
		using var game = new GameFixture().NewGame();
		var cats = Spawner("spawner_cats").enemies.ToArray();
		var attacks = GameFixture.Record<CombatEvent>();
		EnemyTell Tell() => Game.instance.GetComponentsInChildren<EnemyTell>().SingleOrDefault();

		cats[0].OnAttackAnimationStart();
		var tell = Tell();
		Assert.Equal(2f, tell.transform.localScale.x); // attack radius 1 over the circle's 0.5
		cats[0].OnAttackAnimationUpdate(0.5f);
		game.Step(Host.Frame);
		// Half the attack animation scales the duration ring to 0.5.
		Assert.Equal(0.5f, tell.transform.Find("Duration").localScale.x);
		// The hit publishes one ATTACK and the circle goes away.
		cats[0].OnAttackAnimationHit();
		Assert.Equal(CombatEvent.EventType.ATTACK, attacks.Single().type);
		Assert.Null(Tell());
		cats[0].OnAttackAnimationEnd();

		cats[0].OnAttackAnimationStart();
		// Losing mid-attack removes its circle at once, and the second cat's attack then shows the
		// same circle object.
		Lose(cats[0]);
		Assert.Null(Tell());
		cats[1].OnAttackAnimationStart();
		Assert.Same(tell, Tell());
		// The first cat's later death must not take the circle that now belongs to the second.
		cats[0].SendMessage("OnDeathAnimationEnd");
		game.Step(1.2f);
		Assert.False(cats[0].isActive);
		Assert.Same(tell, Tell());
	}

	[Fact]
	public void Enemy_AttackCutByPauseOrDespawn_LeavesItFreeAndKeepsNoCircle()
	{
		using var game = new GameFixture().NewGame();
		var cats = Spawner("spawner_cats").enemies.ToArray();
		EnemyTell Tell() => Game.instance.GetComponentsInChildren<EnemyTell>().SingleOrDefault();
		cats[0].OnAttackAnimationStart();
		// Pausing and resuming mid-attack must leave only the rotation frozen.
		Game.instance.Deactivate(); // a menu scene pauses the game
		Game.instance.Activate();
		Assert.Equal(RigidbodyConstraints2D.FreezeRotation, cats[0].rb.constraints);

		// Despawned mid-attack with its cell, then back: it moves, and its death keeps another's circle.
		cats[0].OnAttackAnimationStart();
		var tell = Tell();
		// Its cell turns off and on while the attack runs. Afterwards it is still one of the
		// spawner's enemies and can move.
		Place(game, 40, -40);
		Place(game, 1, -1);
		Assert.Contains(cats[0], Spawner("spawner_cats").enemies);
		cats[0].MoveTowards(cats[0].GetPosition() + new Vector3(-1, 0));
		Assert.True(cats[0].data.worldmap.isMoving.Value);
		cats[1].OnAttackAnimationStart();
		// The one circle shown, the same object the first cat had, now belongs to the second cat
		// and survives the first one's death.
		Lose(cats[0]);
		Assert.Same(tell, Tell());
	}

	/// <summary>
	/// Includes inactive objects and matches pooled instances by their "(Clone)" name.
	/// </summary>
	static Animator[] Effects(string name, GameObject root = null)
		=> (root ?? Game.instance.gameObject).GetComponentsInChildren<Animator>(true).Where(a => a.name == name + "(Clone)").ToArray();

	[Fact]
	public void J11_EffectsAndPickups()
	{
		using var game = new GameFixture().NewGame();
		var cat = Spawner("spawner_cats").enemies[0];
		// RESOLVE_ATTACK plays a Basic Attack effect at the cat's hit box, which switches off
		// within a second.
		Game.gameStream.Publish(new CombatEvent { type = CombatEvent.EventType.RESOLVE_ATTACK, source = Game.instance.player, target = cat });
		var hit = Effects("Basic Attack").Single(a => a.enabled);
		Assert.True((cat.hitBox.transform.position - hit.transform.position).magnitude < 1e-3f);
		game.Step(1);
		Assert.False(hit.enabled);

		var coin = Game.instance.GetComponentsInChildren<Collectible>().Single(c => c.isActive && c.type == Collectible.Type.GOLD);
		Assert.Equal((5, new Vector3(2, -1)), (coin.value, coin.GetPosition()));
		// Triggering the coin and the orb pays 5 gold and 10 xp, and the coin is no longer active.
		Host.Trigger("Game/VFXSystem/#0/GoldCoinCollectible(Clone)");
		Host.Trigger("Game/VFXSystem/#0/ExpOrbCollectible(Clone)");
		Assert.Equal((5, 10), (Game.instance.gameData.player.currency.gold.Value, Game.instance.gameData.player.progression.xp.Value));
		Assert.False(coin.isActive);

		VFXSystem.current.PlayTrail(VFXSystem.VFXTrail.Dust, Game.instance.player);
		var dust = Effects("Dust", GameObject.Find("VFX Trails")).Single(a => a.enabled);
		Assert.True((dust.transform.position - Game.instance.player.GetPosition()).magnitude < 1e-3f);
		game.Step(1);
		Assert.False(dust.enabled);

		var attacks = GameFixture.Record<CombatEvent>();
		var trap = Game.instance.skillManager.GetSkill("cattrap");
		// Two activation events for the same laid trap give a single ATTACK carrying the trap's
		// skill.
		VFXSystem.current.PlaySkill("cattrap", Game.instance.player, trap);
		var laid = Effects("cattrap").Single(a => a.enabled).gameObject;
		for (int i = 0; i < 2; i++)
			Game.gameStream.Publish(new CombatAnimationEvent { type = CombatAnimationEvent.EventType.TRAP_SKILL_ACTIVATED, sender = laid });
		Assert.Same(trap, attacks.Single(e => e.type == CombatEvent.EventType.ATTACK).skill);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PooledEffect_FreedWhenItsAnimatorLeavesTheVfxState()
	{
		using var game = new GameFixture().NewGame();
		VFXSystem.current.Play(VisualEffect.Dying, Vector3.zero);
		VFXSystem.current.Play(VisualEffect.Dying, Vector3.one);
		// Two frames let both animators enter their vfx state.
		game.Step(Host.Frame * 2);
		var used = Effects(VisualEffect.Dying).Where(a => a.enabled).ToArray();
		Assert.Equal(2, used.Length);
		Assert.All(used, a => Assert.Equal(Animator.StringToHash("vfx"), a.GetCurrentAnimatorStateInfo(0).shortNameHash));

		// Leaving the vfx state frees that effect within a frame. The next Play reuses it at the
		// new position while the other keeps running.
		used[1].Play("empty");
		game.Step(Host.Frame);
		Assert.True(used[0].enabled);
		Assert.False(used[1].enabled);
		VFXSystem.current.Play(VisualEffect.Dying, new Vector3(-1, 0));
		Assert.True(used[1].enabled);
		Assert.Equal(0f, (new Vector3(-1, 0) - used[1].transform.position).magnitude);
	}

	[Fact]
	public void Collectibles_LevelOneGoldMultiplierRoundsToEven_XpShownButNotCredited()
	{
		using var game = new GameFixture().NewGame();
		var data = Game.instance.gameData;
		Collectible Drop(Collectible.Type type, int value)
		{
			var before = Game.instance.GetComponentsInChildren<Collectible>().Where(c => c.isActive).ToList();
			VFXSystem.current.PlayCollectible(type, new Vector3(1, -1), value);
			return Game.instance.GetComponentsInChildren<Collectible>().Single(c => c.isActive && !before.Contains(c));
		}
		// Outside a bonus game, a 5 gold drop stays 5.
		Assert.Equal(5, Drop(Collectible.Type.GOLD, 5).value);
		data.mew.isMewGame = true;
		data.mew.modifiers = MewGameModifiers.LevelOne;
		var drops = new[] { Drop(Collectible.Type.GOLD, 5), Drop(Collectible.Type.GOLD, 3), Drop(Collectible.Type.INVISIBLE_GOLD, 7), Drop(Collectible.Type.EXP, 5) };
		// With Level One, gold is multiplied by 1.5 and rounded half to even: 7.5 to 8, 4.5 to 4
		// and 10.5 to 10. The xp orb stays 5.
		Assert.Equal(new[] { 8, 4, 10, 5 }, drops.Select(c => c.value));

		game.Step(1);
		foreach (var c in drops) Game.instance.player.SendMessage("OnTriggerEnter2D", c.cachedCollider);
		// Picking all up credits 8 + 4 + 10 = 22 gold and no xp, though "+5" still appears on
		// screen.
		Assert.Equal(22, data.player.currency.gold.Value);
		Assert.Equal(0, data.player.progression.xp.Value);
		Assert.Contains("+5", Host.ScreenTexts());
	}

	[Fact]
	public void CollectibleSpawnCount_ByTier()
	{
		using var game = new GameFixture().NewGame();
		var vfx = VFXSystem.current;
		// Below 10 gives 1, 10 to 49 gives 3, and 50 and up gives 5. With the tier caps cleared
		// the count is 0.
		Assert.Equal(new[] { 1, 1, 3, 3, 5, 5 }, new[] { 0, 9, 10, 49, 50, 1000 }.Select(vfx.GetCollectibleSpawnCount));
		vfx.collectibleTierCaps.Clear();
		Assert.Equal(0, vfx.GetCollectibleSpawnCount(5));
	}

	[Fact]
	public void J12_PlayerUpkeep()
	{
		using var game = new GameFixture().NewGame();
		var combat = Game.instance.gameData.player.combat;
		combat.currentHealth.Value = 17;
		combat.currentMana.Value = 3;
		var hp = new List<int>();
		var mana = new List<int>();
		// Subscribing to a reactive property emits its current value first, so the lists start at
		// 17 and 3.
		combat.currentHealth.Subscribe(hp.Add);
		combat.currentMana.Subscribe(mana.Add);
		var events = GameFixture.Record<PlayerEvent>();
		game.Publish("PlayerAction CATNAP");
		Game.instance.player.SendMessage("OnSleepAnimationEnd");
		game.Step(2.4f);
		// Each tick adds 10 health and 4 mana, capped at 50 and 20, so 4 and 5 ticks fit in 2.4 s.
		// SLEPT comes between 2.4 and 2.6 s, and the catnap leaves a saved game.
		Assert.Equal(new[] { 17, 27, 37, 47, 50 }, hp);
		Assert.Equal(new[] { 3, 7, 11, 15, 19, 20 }, mana);
		Assert.DoesNotContain(events, e => e.type == PlayerEvent.EventType.SLEPT);
		game.Step(0.2f);
		Assert.Contains(events, e => e.type == PlayerEvent.EventType.SLEPT);
		Assert.True(Game.instance.saveManager.IsSavedGame);
		Game.instance.player.SendMessage("OnWakeAnimationEnd");
		Assert.Equal(PlayerEvent.EventType.WAKE_ANIM_END, events.Last().type);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void DefenceRegen_AfterDelayPlusInterval_ThenEveryInterval_HeldInCombat()
	{
		using var game = new GameFixture().NewGame();
		var defence = Game.instance.gameData.player.combat.currentDefence;
		defence.Value = 2;
		game.Publish("CombatEvent ENTER");
		// Inside combat there is no regeneration, even after 5 s.
		game.Step(5);
		Assert.Equal(2, defence.Value);
		game.Publish("CombatEvent EXIT");
		// After leaving combat, the first point comes between 3.9 and 4.1 s, then one per second.
		// Entering and leaving again starts the full 4 s wait over.
		game.Step(3.9f);
		Assert.Equal(2, defence.Value);
		game.Step(0.2f);
		Assert.Equal(3, defence.Value);
		game.Step(1);
		Assert.Equal(4, defence.Value);
		game.Publish("CombatEvent ENTER");
		game.Publish("CombatEvent EXIT");
		game.Step(3.9f);
		Assert.Equal(4, defence.Value);
		game.Step(0.2f);
		Assert.Equal(5, defence.Value);
	}

	[Theory]
	[InlineData(null, false)]
	[InlineData("Cave_001", true)]
	[InlineData("Subscene_Hut", true)]
	public void Death_ReloadsIfSaved_RespawnsAtCheckpointAfterLeavingTheSubscene(string subscene, bool saved)
	{
		using var game = new GameFixture().NewGame();
		// Registers Subscene_Hut as a scene holding only tagged scene settings, so the subscene
		// case has something to load.
		Engine.RegisterScene("Subscene_Hut", () => new GameObject("SceneSettings") { tag = "SceneSettings" }.AddComponent<SceneInfo>());
		var data = Game.instance.gameData;
		var player = Game.instance.player;
		if (saved)
		{
			game.Publish("PlayerAction CATNAP");
			player.SendMessage("OnSleepAnimationEnd");
			player.SendMessage("OnWakeAnimationEnd");
		}
		if (subscene != null) Game.instance.worldmapManager.EnterSubscene(subscene, null);
		game.Step(2);
		data.player.worldmap.lastCheckpoint.Value = new Vector3(5, -5);
		data.player.combat.currentMana.Value = 3;
		var caves = GameFixture.Record<CaveEvent>();
		var camera = GameFixture.Record<GBCameraEvent>();

		// The death reloads the world map and puts player and camera at the last checkpoint.
		// Leaving the cave on the way sends one cave exit event.
		Lose(player);
		player.SendMessage("OnDeathAnimationEnd");
		Assert.False(data.system.GameStarted);
		game.Publish("PanelSystemEvent HIDDEN");
		game.Step(2);
		Assert.Equal(GardaroConstants.MainWorldMap, SceneManager.GetActiveScene().name);
		Assert.Equal(subscene == "Cave_001" ? 1 : 0, caves.Count(e => e.type == CaveEvent.EventType.EXITED));
		Assert.Equal(new Vector3(5, -5), player.GetPosition());
		Assert.Equal(new Vector3(5, -5), camera.Last(e => e.type == GBCameraEvent.EventType.Move).info.position);
		// With a save, the reload brings mana back to the saved 20; without one, the 3 set here
		// stays.
		Assert.Equal(saved ? 20 : 3, data.player.combat.currentMana.Value);
		Assert.False(data.system.GameStarted);
		player.SendMessage("OnWakeAnimationEnd");
		// The game counts as started again only when the wake animation ends.
		Assert.True(data.system.GameStarted);
		Assert.Empty(Engine.Errors);
	}
}
