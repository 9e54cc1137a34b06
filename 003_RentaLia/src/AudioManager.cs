/*
 * Plays looping background music, one-shot sound effects and a temporary music sting, and fades
 * music volume over real time. Volume ramps are Fader records kept in a list that Update advances
 * every frame and drops once finished. The methods that change music volume over time only queue
 * faders. Music sources ignore the listener volume, so SoundOn drives AudioListener.volume for
 * effects, MusicOn mutes the current music source, and AudioOn overrides both. The on/off toggles
 * are written back to GameOptions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
	public class Fader
	{
		public AudioSource source;
		public float startVolume;
		public float targetVolume;
		public float fadeTime;
		public float fadeTimer;
		public float delayTime;
		public UnityEngine.Events.UnityAction<AudioSource> onDone;
		
		/// <summary>
		/// Returns true, after invoking onDone, once both the delay and the fade have run out. It
		/// uses unscaled time, so fades keep running while timeScale is 0. If fadeTimer starts at
		/// 0, the fade is skipped and the first call after the delay ends at targetVolume.
		/// </summary>
		public bool DoFade()
		{
			float dt = Time.unscaledDeltaTime;
			float alpha = 0;
			if (delayTime > 0)
			{
				alpha = 1;
				source.Pause();
				delayTime -= dt;
				if (delayTime <= 0)
				{
					source.UnPause();
					// Carries the overshoot into the fade: with 0.02 s of delay left and a 0.05 s
					// frame, the fade starts 0.03 s in.
					dt = Mathf.Abs(delayTime);
					delayTime = 0;					
					alpha = 0;
				}
			}
			if (delayTime == 0 && fadeTimer > 0)
			{
				fadeTimer -= dt;
				if (fadeTimer <= 0) fadeTimer = 0;
				// alpha falls from 1 to 0, so the volume moves from startVolume to targetVolume;
				// with start 0, target 1 and fadeTime 0.5, after 0.25 s alpha is 0.5 and the
				// volume is 0.5.
				alpha = fadeTimer/fadeTime;				
			}
			source.volume = targetVolume + (startVolume-targetVolume)*alpha;
			if (delayTime == 0 && fadeTimer == 0)
			{
				onDone?.Invoke(source);
				return true;
			}
			return false;
		}
	}
	private static AudioManager instance = null;
	AudioSource currentSong = null;
	AudioSource oneShotSource = null;
	public float musicVolume = 1.0f;
	private bool musicOn = true;
	private bool soundOn = true;
	private bool audioOn = true;
	List<Fader> faders = new List<Fader>();

	public bool MusicOn
	{
		get
		{
			return musicOn;
		}
		set
		{
			musicOn = value;
			if (currentSong != null) 
			{
                currentSong.mute = !musicOn || !AudioOn;
            }

            PlayerInventory.Instance.FindItemDataByType<GameOptions>().Music = value;
        }
	}
	
	public bool SoundOn
	{
		get
		{
			return soundOn;
		}
		set
		{
			soundOn = value;
            AudioListener.volume = value && AudioOn ? 1 : 0;
            PlayerInventory.Instance.FindItemDataByType<GameOptions>().Sound = value;
        }
	}

	public bool AudioOn
	{
		get
		{
			return audioOn;
		}
		set
		{
			audioOn = value;
			if (audioOn)
			{
				// Assigning each property to itself runs the MusicOn and SoundOn setters, which
				// reapply the stored toggles now that the master switch is on and also rewrite
				// them into GameOptions.
				MusicOn = MusicOn;
				SoundOn = SoundOn;
			}
			else
			{
				if (currentSong != null)
				{
					currentSong.mute = true;
				}
				AudioListener.volume = 0;				
			}
		}
	}

	public static AudioManager Instance 
	{
		get
		{
			return instance;
		}
	}
	
	void Awake()
	{
		instance = this;
		oneShotSource = gameObject.AddComponent<AudioSource>();
	}

	void Start()
	{


    }

    public void LoadSettings()
	{
        MusicOn = PlayerInventory.Instance.FindItemDataByType<GameOptions>().Music;
        SoundOn = PlayerInventory.Instance.FindItemDataByType<GameOptions>().Sound;
    }

	// Update is called once per frame
	public void Update () 
	{
		int i = 0;
		// Removes finished faders in place; the index advances only when nothing was removed, so
		// the next fader, which slides into slot i, is not skipped.
		while (i < faders.Count)
		{
			if (faders[i].DoFade())
			{
				faders.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	void RemoveFaders(AudioSource source)
	{
		// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
		for (int i = faders.Count - 1; i >= 0; --i)
		{
			if (faders[i].source == source)
			{
				faders.RemoveAt(i);
			}
		}
	}
	
	public void PlayMusic(AudioClip song, float fade = 0)
	{
		if (currentSong != null && currentSong.clip == song)
		{
			return;
		}
		// Crossfade: the old source fades to 0 and its onDone destroys it, while a new source,
		// created at volume 0, fades up to musicVolume alongside it.
		if (currentSong != null && fade > 0)
		{
			RemoveFaders(currentSong);
			faders.Add(new Fader{
				source = currentSong,
				startVolume = currentSong.volume,
				targetVolume = 0,
				fadeTime = fade,
				fadeTimer = fade,
				onDone = (source) => {Destroy(source);}
			});		
			currentSong = CreateMusicSource();
			currentSong.clip = song;
			currentSong.Play();
			faders.Add(new Fader{
				source = currentSong,
				startVolume = 0,
				targetVolume = musicVolume,
				fadeTime = fade,
				fadeTimer = fade,
				onDone = delegate(AudioSource source) {currentSong = source;}
			});		
			return;
		}
		if (currentSong != null)
		{
			RemoveFaders(currentSong);
			Destroy(currentSong);
		}
		currentSong = CreateMusicSource();
		currentSong.clip = song;
		currentSong.volume = musicVolume;
		currentSong.Play();
		// Reached with fade above 0 only when there was no previous song; the fader then ramps the
		// volume up from 0, starting on the next Update.
		if (fade > 0)
		{
			faders.Add(new Fader{
				source = currentSong,
				startVolume = 0,
				targetVolume = musicVolume,
				fadeTime = fade,
				fadeTimer = fade
			});		
		}
	}

	public void PlayMusicOnce(AudioClip song, float fadeTime = 0.3F)
	{
		AudioSource source = CreateMusicSource();
		source.clip = song;
		source.loop = false;
		source.volume = musicVolume;
		source.Play();
		currentSong.Pause();
		// Pauses the current song and queues a fader whose delay equals the sting's length; DoFade
		// keeps the song paused for that long, then unpauses it and fades it back in from 0.
		faders.Add(new Fader{
			source = currentSong,
			startVolume = 0,
			targetVolume = musicVolume,
			fadeTime = fadeTime,
			fadeTimer = fadeTime,
			delayTime = source.clip == null ? 0 : source.clip.length
		});
		StartCoroutine(DestroyWhenDone(source));
	}
	
	public void PlayMusicWithDelay(AudioClip song, float delay, float fadeTime = 0.3F)
	{
		StartCoroutine(WaitPlayMusic(song, delay, fadeTime));
	}
	
	AudioSource CreateMusicSource()
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.loop = true;
		source.volume = 0;
		// Muted whenever either MusicOn or AudioOn is off. ignoreListenerVolume keeps music
		// independent of the SoundOn listener volume.
		source.mute = !musicOn || !audioOn;
        source.ignoreListenerVolume = true;

        return source;
	}

	public void PlaySound(AudioClip clip, float delay = 0)
	{
		if (clip != null)
		{			
			StartCoroutine(WaitPlaySound(clip, delay));
		}
	}

	public void MuteMusic(float fadeTime = 0.3F)
	{
		faders.Add(new Fader{
			source = currentSong,
			startVolume = currentSong.volume,
			targetVolume = 0,
			fadeTime = fadeTime,
			fadeTimer = fadeTime,
			delayTime = 0
		});
	}
	public void UnmuteMusic(float fadeTime = 0.3F)
	{
		faders.Add(new Fader{
			source = currentSong,
			startVolume = 0,
			targetVolume = musicVolume,
			fadeTime = fadeTime,
			fadeTimer = fadeTime
		});
	}

	IEnumerator WaitPlaySound(AudioClip clip, float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSecondsRealtime(delay);
		}
		oneShotSource.PlayOneShot(clip);
	}
	
	IEnumerator WaitPlayMusic(AudioClip song, float delay, float fade)
	{
		if (delay > 0)
		{
			yield return new WaitForSecondsRealtime(delay);
		}
		PlayMusic(song, fade);
	}
	
	IEnumerator DestroyWhenDone(AudioSource source)
	{
		// Waits the clip's length in real time, then removes the non-looping source component.
		yield return new WaitForSecondsRealtime(source.clip == null ? 0 : source.clip.length);
		Destroy(source);
	}
}
