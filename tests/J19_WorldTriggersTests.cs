/*
 * Tests that drive world map triggers through a WorldMap fixture, either with Enter or by sending
 * raw enter and exit events with Host.Trigger and then advancing time with Step. They check the
 * audio manager, sprite alphas, shown messages, and the data on message and chest trigger
 * components. Each test owns its map through using.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class J19_WorldTriggersTests
{
	/// <summary>
	/// Reads the alpha of every sprite renderer on a trigger object and under it, in hierarchy
	/// order.
	/// </summary>
	static float[] Alphas(WorldMap w, string trigger)
		=> w.Find("Triggers/" + trigger).GetComponentsInChildren<SpriteRenderer>().Select(r => r.color.a).ToArray();

	[Fact]
	public void J19_WorldTriggers()
	{
		using var w = new WorldMap();
		var audio = Game.instance.audioManager;
		w.Enter("forest_ambience");
		Assert.Equal("amb_forest", audio.currentAmbience);
		w.Enter("forest_ambience", exit: true);
		Assert.Null(audio.currentAmbience);

		w.Enter("house_roof");
		Assert.Equal(new[] { 0f, 0f }, Alphas(w, "house_roof"));
		w.Enter("house_roof", exit: true);
		Assert.Equal(new[] { 1f, 1f }, Alphas(w, "house_roof"));
		// The hidden path starts invisible and only appears once it is entered.
		Assert.Equal(new[] { 0f }, Alphas(w, "hidden_path"));
		w.Enter("hidden_path");
		Assert.Equal(new[] { 1f }, Alphas(w, "hidden_path"));

		w.Enter("tree");
		Assert.Equal("sfx_rustle", audio.lastEffect);
		// The tree plays its sound but shows no message.
		Assert.Empty(w.Shown());

		var signpost = w.Find("Triggers/signpost").GetComponent<MessageTrigger>();
		Assert.Equal(new[] { "North: the capital.", "South: the harbour." }, signpost.data.lines);
		var chest = w.Find("Triggers/chest_gold").GetComponent<ChestTrigger>();
		Assert.Equal("chest_gold", chest.GetComponentInChildren<SpriteRenderer>().sprite.name);
		Assert.Equal(3, chest.level);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TreeShakesOncePerEntry()
	{
		using var w = new WorldMap();
		var tree = w.Find("Triggers/tree").transform;
		Host.Trigger("Triggers/tree");
		// Host.Trigger does not advance time, so this step lands 0.05 s into the shake.
		w.Step(0.05f);
		Assert.NotEqual(Vector3.one, tree.localScale);
		// A second enter while inside does not restart the 0.3 s shake.
		Host.Trigger("Triggers/tree");
		// 0.05 + 0.27 = 0.32 s is past the 0.3 s shake, while a restart at 0.05 s would still be
		// shaking at 0.32 s.
		w.Step(0.27f);
		Assert.Equal(Vector3.one, tree.localScale);
		Host.Trigger("Triggers/tree", exit: true);
		// Leaving and entering again starts a new shake.
		Host.Trigger("Triggers/tree");
		w.Step(0.05f);
		Assert.NotEqual(Vector3.one, tree.localScale);
	}

	[Fact]
	public void ChestLevelInABonusGame_ChestLooks_MessagesByIdFromTheDatabase()
	{
		using var w = new WorldMap();
		var chest = w.Find("Triggers/chest_001").GetComponent<ChestTrigger>();
		Game.instance.gameData.mew.isMewGame = true;
		// In a bonus game the chest reports level 20, and with useMewSettings off it falls back to
		// its own level 3.
		Assert.Equal(20, chest.level);
		chest.useMewSettings = false;
		Assert.Equal(3, chest.level);

		// A chest's type picks its sprite; an invisible one shows none.
		var go = Scenes.Obj("chest_invisible");
		go.AddComponent<BoxCollider2D>();
		Scenes.Obj("Chest", go).AddComponent<SpriteRenderer>();
		Scenes.Obj("Shadow", go).AddComponent<SpriteRenderer>();
		// The object is inactive while the trigger is added, so its type is set before its Awake
		// runs on activation.
		go.SetActive(false);
		go.AddComponent<ChestTrigger>().type = ChestType.Invisible;
		go.SetActive(true);
		// Both the Chest and Shadow renderers end up disabled.
		Assert.All(go.GetComponentsInChildren<SpriteRenderer>(), r => Assert.False(r.enabled));
		Assert.Equal("chest_regular", chest.GetComponentInChildren<SpriteRenderer>().sprite.name);

		// A message trigger whose id is not in the database says so.
		var sign = Scenes.Obj("sign_unknown");
		sign.AddComponent<BoxCollider2D>();
		sign.AddComponent<MessageTrigger>().messageTriggerId = "no_such_message";
		// A step lets the new trigger look up its id and log the error.
		w.Step(0.1f);
		Assert.Contains(Engine.Errors, e => e.Contains("no data found for messageTriggerId no_such_message"));
		Assert.Equal("An old monument. The carving shows a cat facing a dragon.", w.Find("Triggers/monument").GetComponent<MessageTrigger>().data.lines[0]);
	}
}
