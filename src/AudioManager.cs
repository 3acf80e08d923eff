using DG.Tweening;
using UnityEngine;

/// <summary>
/// Music, ambience and sound effects by sound group id. There is no sound device: what would play
/// is kept in the properties below (and the music volume fades as it would).
/// </summary>
public class AudioManager : MonoBehaviour {
	[SerializeField] private string overworldMusic = "overworld";

	public string currentMusic { get; private set; }
	public float musicVolume { get; private set; }
	public string currentAmbience { get; private set; }
	public string lastEffect { get; private set; }
	public string lastChime { get; private set; }
	public int effectsPlayed { get; private set; }

	Tween musicFade;

	public void PlayMusic(string id) {
		KillFade();
		currentMusic = id;
		musicVolume = 1f;
	}

	public void PlayOverworldMusic() {
		PlayMusic(overworldMusic);
	}

	/// <summary>
	/// Fades the music out over the given seconds (real time), then stops it.
	/// </summary>
	public void StopMusic(float fadeSeconds) {
		KillFade();
		if (currentMusic == null) return;
		if (fadeSeconds <= 0f) {
			currentMusic = null;
			musicVolume = 0f;
			return;
		}
		musicFade = DOTween.To(() => musicVolume, v => musicVolume = v, 0f, fadeSeconds)
			.SetUpdate(true)
			.OnComplete(() => {
				currentMusic = null;
				musicFade = null;
			});
	}

	void KillFade() {
		if (musicFade != null) {
			musicFade.Kill();
			musicFade = null;
		}
	}

	/// <summary>
	/// One ambience loops at a time; a new one replaces it.
	/// </summary>
	public void PlayAmbience(string id) {
		currentAmbience = id;
	}

	public void StopAmbience() {
		currentAmbience = null;
	}

	public void PlayEffect(string id) {
		lastEffect = id;
		effectsPlayed++;
	}

	/// <summary>
	/// Chimes are musical stingers, played over the music.
	/// </summary>
	public void PlayChime(string id) {
		lastChime = id;
	}

	/// <summary>
	/// confirm: a press that accepts (the default); false for a press that only moves between
	/// entries or pages.
	/// </summary>
	public void PlayButtonPress(bool confirm = true) {
		PlayEffect(confirm ? SoundEffect.ButtonPress : SoundEffect.ButtonNavigate);
	}

	public void PlayButtonSelect() {
		PlayEffect(SoundEffect.ButtonSelect);
	}
}
