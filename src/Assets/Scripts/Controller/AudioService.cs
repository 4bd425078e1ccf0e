/*
 * Plays sound effects through one AudioSource, which Awake creates on its own GameObject. Two mute
 * flags are stored in PlayerPrefs as 0 or 1. Start resolves the DataProvider that PlayEffect uses
 * to look up a clip's path, volume and loop setting, so effects can only play after Start has run.
 */
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.Framework.Services
{
	public class AudioService : IService
	{
		private const string MUTE_KEY = "audio_muted";
		private const string MUSIC_MUTE_KEY = "music_muted";

		private DataProvider dataProvider;
		private AudioSource effectSource;

		public void Awake()
		{
			effectSource = new GameObject("AudioService").AddComponent<AudioSource>();
		}

		public void Start()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
		}

		public void Destroy()
		{
			Object.Destroy(effectSource.gameObject);
		}

		public bool IsMuted()
		{
			return PlayerPrefs.GetInt(MUTE_KEY, 0) == 1;
		}

		public bool IsMusicMuted()
		{
			return PlayerPrefs.GetInt(MUSIC_MUTE_KEY, 0) == 1;
		}

		public void ToggleAudio()
		{
			PlayerPrefs.SetInt(MUTE_KEY, IsMuted() ? 0 : 1);
		}

		public void ToggleMusic()
		{
			PlayerPrefs.SetInt(MUSIC_MUTE_KEY, IsMusicMuted() ? 0 : 1);
		}

		public AudioSource PlayEffect(string audioClipId, float volume = 1, float pitch = 1, bool loop = false)
		{
			// Only the effect mute flag is checked here; the music flag does not silence effects.
			if (IsMuted() || string.IsNullOrEmpty(audioClipId))
				return null;
			AudioClipDataVO audioData = dataProvider.GetAudioData(audioClipId);
			if (audioData == null)
				return null;
			// Every call reuses the same source, so a new effect replaces whatever clip was
			// playing.
			AudioSource source = effectSource;
			source.clip = Resources.Load<AudioClip>(audioData.clipPath);
			// The clip's configured volume is multiplied by the caller's, e.g. 0.8 with a volume
			// argument of 0.5 plays at 0.4.
			source.volume = audioData.volume * volume;
			source.pitch = pitch;
			source.loop = loop || audioData.loop;
			source.Play();
			return source;
		}
	}
}
