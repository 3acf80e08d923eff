using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class J24_SmallHelpersTests
{
	// A game-side singleton as the game's services would derive one.
	class Service : SingletonMonoBehaviour<Service>
	{
		public int initializations;
		protected override void Initialize() => initializations++;
	}

	// One placed in a scene, and a script of that scene reading it in its own Awake.
	class SceneService : SingletonMonoBehaviour<SceneService> { }

	class EarlyReader : MonoBehaviour
	{
		public SceneService seen;
		void Awake() => seen = SceneService.Instance;
	}

	static bool Playing(string container, string name)
		=> GameObject.Find(container).transform.Cast<Transform>().Any(t => t.name == name + "(Clone)" && t.GetComponent<Animator>().enabled);

	[Fact]
	public void J24_SmallHelpers()
	{
		using var game = new GameFixture();
		Assert.False(game.Find("Title/Menu/LeftHint").activeSelf); // the gamepad glyph hides at start
		game.NewGame();
		var data = Game.instance.gameData;
		var audio = Game.instance.audioManager;
		var actions = GameFixture.Record<PlayerAction>();

		// The level-up effect follows the player, plays on a level-up and hides at the clip's end.
		data.player.worldmap.position.Value = new Vector3(3, -2);
		data.player.progression.xp.Value += 50;
		game.Step(0.1f);
		var vfx = game.Find("Game/LevelUpVFX");
		Assert.Equal(new Vector3(3, -2), vfx.transform.position);
		Assert.True(game.Find("Game/LevelUpVFX/Effect").activeSelf);
		Host.Send("Game/LevelUpVFX", "OnAnimationEnd");
		Assert.False(game.Find("Game/LevelUpVFX/Effect").activeSelf);
		Assert.False(vfx.GetComponent<Animator>().enabled);

		game.Click("Game/GUI/HUD/TopRight/Settings");
		Assert.Equal(PlayerAction.ActionType.UI_SYSTEM_PAUSE, Assert.Single(actions).type);

		// Animation events of the player's body: sounds, and a trail of dust or of water splashes.
		Host.Send("Game/Player/Body", "Footstep");
		Assert.Equal("sfx_footstep", audio.lastEffect);
		Assert.True(Playing("VFX Trails", "Dust"));
		var lake = new GameObject("Lake") { layer = LayerMask.NameToLayer("Water") };
		lake.transform.position = new Vector3(3, -2);
		lake.AddComponent<CircleCollider2D>().radius = 1;
		Host.Send("Game/Player/Body", "Footstep");
		Assert.Equal("sfx_water_splash", audio.lastEffect);
		Assert.True(Playing("VFX Trails", "WaterSplash"));
		Host.Send("Game/Player/Body", "Slash");
		Assert.Equal("sfx_slash", audio.lastEffect);
		Host.Send("Game/Player/Body", "PlayChime", "chime_quest");
		Assert.Equal("chime_quest", audio.lastEffect);

		// The warning circle grows inside its range with the progress and hides with the minimap.
		var tell = VFXSystem.current.PlayTell("tell_circle", Vector3.zero);
		var range = tell.transform.Find("Range");
		range.localScale = new Vector3(4, 4, 1);
		tell.progress.Value = 0.5f;
		game.Step(0.1f);
		Assert.Equal(new Vector3(2, 2, 0.5f), tell.transform.Find("Duration").localScale);
		tell.progress.Value = 3f;
		Assert.Equal(range.localScale, tell.transform.Find("Duration").localScale);
		game.Publish("PlayerAction OPEN_MINIMAP");
		Assert.False(range.GetComponent<SpriteRenderer>().enabled);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PlayOnceAnimation_ResetsAfterItsEnd_AndOnGameReset()
	{
		using var game = new GameFixture();
		var animator = game.Find("Game/LevelUpVFX").GetComponent<Animator>();
		var effect = game.Find("Game/LevelUpVFX/Effect");
		int play = Animator.StringToHash("Play");
		game.Publish("PlayerEvent LEVELED_UP");
		game.Publish("PlayerEvent LEVELED_UP");
		game.Step(0.1f);
		Assert.True(animator.enabled && animator.GetTrigger(play) && effect.activeSelf);

		// The end hides the effect (callback), then clears the trigger and goes back to Empty.
		Host.Send("Game/LevelUpVFX", "OnAnimationEnd");
		Assert.False(animator.enabled || animator.GetTrigger(play) || effect.activeSelf);
		Assert.Equal(Animator.StringToHash("Empty"), animator.GetCurrentAnimatorStateInfo(0).shortNameHash);

		game.Publish("PlayerEvent LEVELED_UP");
		game.Step(0.1f);
		game.Publish("SystemEvent RESET");
		Assert.False(animator.enabled || animator.GetTrigger(play) || effect.activeSelf);
	}

	[Fact]
	public void FPSText_ShowsTheAverageOfEachHalfSecond()
	{
		using var game = new GameFixture();
		var text = game.Text("Game/GUI/FPS");
		string Next(float dt)
		{
			string before = text.text;
			for (int i = 0; i < 60 && text.text == before; i++) Engine.Step(dt);
			return text.text;
		}
		Next(1f / 60);
		Assert.Equal("16.7 ms (60 fps)", Next(1f / 60));
		Next(1f / 30);
		Assert.Equal("33.3 ms (30 fps)", Next(1f / 30));
	}

	[Fact]
	public void Loading_ShowsEachSpriteInItsWindow_AndCycles()
	{
		using var game = new GameFixture(); // the boot scene has run for a second
		var image = game.Find("Loading/Image").GetComponent<Image>();
		string seen = "";
		for (int frame = 0; frame < 13; frame++)
		{
			Engine.Step(0.4f);
			seen += image.sprite == null ? "-" : image.sprite.name[^1..];
		}
		Assert.True(game.Find("Loading/Dots").activeSelf);
		// 0.4 s frames from 1 s: 0 at 1.8 s, 1 at 2.6 s, 2 at 3.8 s; past 4.5 s the time starts over.
		Assert.Equal("-001112222220", seen);
	}

	[Fact]
	public void Singleton_KeepsOneInstance_InitializedOnce()
	{
		using var game = new GameFixture();
		var first = Service.Instance;
		Assert.Same(first, Service.Instance);
		Assert.Equal(1, first.initializations);
		Assert.Equal(-1, first.gameObject.scene.handle); // kept across scene loads

		var copy = new GameObject("Copy");
		copy.AddComponent<Service>();
		Assert.True(copy == null); // destroyed at once
		Assert.Same(first, Service.Instance);
	}

	[Fact]
	public void Singleton_InTheScene_ReadBeforeItsAwake_Stays()
	{
		using var game = new GameFixture();
		Engine.RegisterScene("Services", () => {
			new GameObject("Reader").AddComponent<EarlyReader>();
			new GameObject("Service").AddComponent<SceneService>();
		});
		Engine.LoadScene("Services");
		var seen = game.Find("Reader").GetComponent<EarlyReader>().seen;
		Assert.True(seen != null);
		Assert.Same(seen, SceneService.Instance);
	}

	[Fact]
	public void LevelUpVFX_Destroyed_NoLongerFollowsThePlayerOrPlays()
	{
		using var game = new GameFixture().NewGame();
		var vfx = game.Find("Game/LevelUpVFX");
		var effect = game.Find("Game/LevelUpVFX/Effect");
		var at = vfx.transform.position;
		Object.Destroy(vfx);
		game.Step(0.1f);
		Game.instance.gameData.player.worldmap.position.Value = new Vector3(3, -2);
		game.Publish("PlayerEvent LEVELED_UP");
		game.Step(0.1f);
		Assert.Equal(at, vfx.transform.position);
		Assert.False(effect.activeSelf);
	}

	[Fact]
	public void RTCameraFix_TakesTheAspectOfItsTargetTexture()
	{
		using var game = new GameFixture().NewGame();
		var cam = game.Find("MinimapCamera").GetComponent<Camera>();
		Assert.Equal(2f, cam.aspect);
		// The right edge of the view lands on the right edge of the texture.
		Assert.Equal(512f, cam.WorldToScreenPoint(new Vector3(cam.orthographicSize * 2, 0)).x, 3);
	}

	[Fact]
	public void MaskedButton_And_ExpText_Layout()
	{
		using var game = new GameFixture().Open("CombatTextTest");
		var masked = game.Find("CombatTextTest/MaskedButton").GetComponent<MaskedButton>();
		var mask = masked.GetComponentInChildren<RectMask2D>();
		((RectTransform)masked.GetComponentInChildren<Button>().transform).sizeDelta = new Vector2(80, 100);
		masked.UpdateButton(0.5f);
		game.Step(0.4f);
		Assert.Equal(new Vector2(80, 51), mask.rectTransform.sizeDelta);
		masked.Reset();
		Assert.Equal(new Vector2(80, 1), mask.rectTransform.sizeDelta);

		var exp = game.Find("CombatTextTest/ExpText").GetComponent<ExpText>();
		var (text, xp) = (exp.transform.Find("Text").GetComponent<TextMeshPro>(), exp.transform.Find("Xp").GetComponent<TextMeshPro>());
		exp.SetText("+120");
		exp.SetFontSize(10);
		exp.SetAlpha(0.5f);
		Assert.Equal((6.5f, 0.5f, 0.5f), (xp.fontSize, text.alpha, xp.alpha));
		exp.Center();
		// Side by side, 0.06 apart, centred as a pair on the origin.
		float tw = text.GetPreferredValues().x, xw = xp.GetPreferredValues().x, half = (tw + xw + 0.06f) / 2;
		Assert.Equal(-half, text.rectTransform.anchoredPosition.x - tw / 2, 4);
		Assert.Equal(half, xp.rectTransform.anchoredPosition.x + xw / 2, 4);
		Assert.Equal(tw, text.rectTransform.sizeDelta.x);
	}
}
