using UnityEngine;

/// <summary>
/// Music, ambience and sound effects by sound group id. There is no sound device: what would play
/// is kept in the properties below (the music and the ambience playing, the last one-shot sound).
/// </summary>
public class AudioManager : MonoBehaviour {
	[SerializeField] private string overworldMusic = "overworld";

	public string currentMusic { get; private set; }
	public string currentAmbience { get; private set; }
	public string lastEffect { get; private set; }

	public void PlayMusic(string id) {
		currentMusic = id;
	}

	public void PlayOverworldMusic() {
		PlayMusic(overworldMusic);
	}

	/// <summary>
	/// Fades the music out over the given seconds; with no device it stops at once.
	/// </summary>
	public void StopMusic(float fadeSeconds) {
		currentMusic = null;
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
	}

	/// <summary>
	/// Chimes are musical stingers, played over the music.
	/// </summary>
	public void PlayChime(string id) {
		lastEffect = id;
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
