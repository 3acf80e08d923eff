using System.Collections.Generic;
using StandIn;
using UnityEngine.UI;
using Xunit;

// The core loop prototype: its window under Game/GUI, initialized by Game, the cat at Game/Cat.
public class J20_CoreLoopTests
{
	const string W = "Game/GUI/CoreLoopDemo/";

	static string T(GameFixture game, string name) => game.Find(W + name).GetComponent<Text>().text;

	// Runs 0.1 s frames (every wait of the loop is at least 0.1 s) until the condition holds.
	static void StepUntil(GameFixture game, System.Func<bool> done, float seconds = 30)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f) Engine.Step(0.1f);
		Assert.True(done());
	}

	[Fact]
	public void J20_CoreLoop()
	{
		using var game = new GameFixture();
		Assert.Equal(("Lv: 1", "Hp: 10", "Dmg: 1", "Points: 0", "0/3"), (T(game, "Level"), T(game, "Hp"), T(game, "Dmg"), T(game, "Points"), T(game, "Xp")));
		Assert.False(game.Find(W + "AddHp").activeSelf);

		game.Click(W + "Dungeon");
		Assert.Equal("Exit\nDungeon", T(game, "Dungeon/Text"));
		// Waves 1 and 2 give 1 + 2 xp: level 2 and two stat points; the buttons show.
		StepUntil(game, () => T(game, "Status") == "Level Up!!!");
		Assert.True(game.Find(W + "AddHp").activeSelf);
		StepUntil(game, () => T(game, "Wave") == "Wave: 3");
		Assert.Equal(("Lv: 2", "Points: 2", "0/6", "Max Wave: 3"), (T(game, "Level"), T(game, "Points"), T(game, "Xp"), T(game, "MaxWave")));

		// In battle a point of hp raises max hp without healing.
		string catHp = T(game, "CatHp");
		game.Click(W + "AddHp");
		Assert.Equal("Hp: 11", T(game, "Hp"));
		Assert.Equal(catHp.Replace("/10", "/11"), T(game, "CatHp"));
		game.Click(W + "AddDmg");
		Assert.Equal(("Dmg: 2", "Points: 0"), (T(game, "Dmg"), T(game, "Points")));
		Assert.False(game.Find(W + "AddHp").activeSelf);
		Assert.False(game.Find(W + "AddDmg").activeSelf);

		// Leaving (or dying) restores the cat and starts again from wave 1; the level is kept.
		game.Click(W + "Dungeon");
		StepUntil(game, () => T(game, "Dungeon/Text") == "Start\nDungeon");
		Assert.Equal(("Hp: 11/11", "Wave: 1", "Lv: 2"), (T(game, "CatHp"), T(game, "Wave"), T(game, "Level")));
		Assert.False(game.Find(W + "EnemyHp").activeSelf);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Battle_EnemyStrikesFirst_WavesGrowByOne_UntilTheCatDies()
	{
		using var game = new GameFixture();
		game.Click(W + "Dungeon");
		var states = new List<string>();
		StepUntil(game, () => {
			string s = T(game, "CatHp") + " " + T(game, "EnemyHp");
			if (states.Count == 0 || states[states.Count - 1] != s) states.Add(s);
			return T(game, "Dungeon/Text") == "Start\nDungeon";
		}, 40);
		// Each exchange: the enemy hits, then the cat; wave n has n hp and hits for n. The cat
		// (10 hp, 1 damage) dies to the third enemy and is restored.
		Assert.Equal(new[] {
			"Hp: 10/10 Hp: 1/1", "Hp: 9/10 Hp: 1/1", "Hp: 9/10 Hp: 0/1",
			"Hp: 9/10 Hp: 2/2", "Hp: 7/10 Hp: 2/2", "Hp: 7/10 Hp: 1/2", "Hp: 5/10 Hp: 1/2", "Hp: 5/10 Hp: 0/2",
			"Hp: 5/10 Hp: 3/3", "Hp: 2/10 Hp: 3/3", "Hp: 2/10 Hp: 2/3", "Hp: 0/10 Hp: 2/3", "Hp: 10/10 Hp: 2/3" }, states);
		Assert.Equal(("Wave: 1", "Max Wave: 3", "Lv: 2"), (T(game, "Wave"), T(game, "MaxWave"), T(game, "Level")));

		// A new run starts again from the first enemy.
		game.Click(W + "Dungeon");
		StepUntil(game, () => T(game, "Status") == "Battle..");
		Assert.Equal("Hp: 1/1", T(game, "EnemyHp"));
	}

	[Fact]
	public void Exit_WaitsForTheCurrentExchange()
	{
		using var game = new GameFixture();
		game.Click(W + "Dungeon");
		StepUntil(game, () => T(game, "CatHp") == "Hp: 9/10");
		game.Click(W + "Dungeon");
		// The cat still strikes, the next wave still comes; then the dungeon is left.
		StepUntil(game, () => T(game, "EnemyHp") == "Hp: 0/1");
		StepUntil(game, () => T(game, "Status") == "Exiting Dungeon..");
		Assert.Equal(("Wave: 2", "Hp: 2/2", "Hp: 9/10"), (T(game, "Wave"), T(game, "EnemyHp"), T(game, "CatHp")));
		StepUntil(game, () => T(game, "Dungeon/Text") == "Start\nDungeon", 2);
		Assert.Equal(("Wave: 1", "Max Wave: 2", "Hp: 10/10"), (T(game, "Wave"), T(game, "MaxWave"), T(game, "CatHp")));
	}
}
