using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Background music over MasterAudio. The player's music and sound choices are kept in
/// PlayerPrefs (1 on, 0 off, on when never set) and applied to the MUSIC and FX buses.
/// </summary>
public class SoundManager : Singleton<SoundManager> {
	public const string IsMusicEnabledKey = "IsMusicEnabled";
	public const string IsFxEnabledKey = "IsFxEnabled";

	private const string MusicBus = "MUSIC";
	private const string FxBus = "FX";
	private const string MusicPlaylist = "BackgroundMusic";

	public void Init() {
		if (PlayerPrefs.GetInt(IsMusicEnabledKey, 1) == 1) {
			MasterAudio.UnmuteBus(MusicBus);
		}
		else {
			MasterAudio.MuteBus(MusicBus);
		}

		if (PlayerPrefs.GetInt(IsFxEnabledKey, 1) == 1) {
			MasterAudio.UnmuteBus(FxBus);
		}
		else {
			MasterAudio.MuteBus(FxBus);
		}

		RestartMusic();
	}

	/// <summary>
	/// Fades the music bus to target volume (0 silent, 1 full) over duration seconds; the music
	/// keeps playing underneath.
	/// </summary>
	public void FadeBackgroundMusic(float target, float duration) {
		MasterAudio.FadeBusToVolume(MusicBus, target, duration);
	}

	/// <summary>
	/// Back to full volume and the playlist from its start, after a fade-out for a jingle.
	/// </summary>
	public void RestartMusic() {
		MasterAudio.FadeBusToVolume(MusicBus, 1f, 0f);
		MasterAudio.StartPlaylist(MusicPlaylist);
	}
}
