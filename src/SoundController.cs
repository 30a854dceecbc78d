/*
 * Runs game audio: it owns the engine, nitro, brake, wind and music sources, and at Start builds
 * pooled sources from the configured AudioPool entries. Volume and pause, resume and restart
 * events arrive through static events that are subscribed only while the component is enabled. The
 * cached sfx and music volumes scale the later fades and the per-frame engine levels. Pause and
 * resume fade the global listener volume in one coroutine, while engine and music fades use Go
 * tweens that ignore time scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class SoundController : MonoBehaviour
{
	public AudioSource audioCarEngine;

	public AudioSource audioCarEngineLoad;

	public AudioSource audioCarNitroStart;

	public AudioSource audioCarNitroLoop;

	public AudioSource audioCarNitroEnd;

	public AudioSource audioCarBrake;

	public AudioSource audioWind;

	public AudioSource audioMusic;

	public AudioClip[] musicSounds;

	public AudioPool[] pool;

	private float sfxVolume;

	private float musicVolume;

	private IEnumerator audioCarBrakeEnumerator;

	private IEnumerator fadeAllSoundsEnumerator;

	private Dictionary<AudioType, AudioPool> audioList;

	private int lastShiftState = 1;

	private bool lastLoadState;

	private static SoundController _instance;

	/// <summary>
	/// Returns the cached instance, searching the scene once if none is cached; Start replaces it
	/// with this component.
	/// </summary>
	public static SoundController instance
	{
		get
		{
			if (SoundController._instance == null)
			{
				SoundController._instance = (UnityEngine.Object.FindObjectOfType(typeof(SoundController)) as SoundController);
			}
			return SoundController._instance;
		}
	}

	/// <summary>
	/// Handlers are attached on enable and removed on disable with equal delegates, so a disabled
	/// controller receives no volume or game state events.
	/// </summary>
	private void OnEnable()
	{
		DataController.sfxVolumeChanged += new DataController.sfxVolumeChangedDelegate(this.sfxVolumeChanged);
		DataController.musicVolumeChanged += new DataController.musicVolumeChangedDelegate(this.musicVolumeChanged);
		GameController.gamePaused += new GameController.GameStatusHandler(this.gamePaused);
		GameController.gameResumed += new GameController.GameStatusHandler(this.gameResumed);
		GameController.gameRestarted += new GameController.GameStatusHandler(this.gameRestarted);
	}

	private void OnDisable()
	{
		DataController.sfxVolumeChanged -= new DataController.sfxVolumeChangedDelegate(this.sfxVolumeChanged);
		DataController.musicVolumeChanged -= new DataController.musicVolumeChangedDelegate(this.musicVolumeChanged);
		GameController.gamePaused -= new GameController.GameStatusHandler(this.gamePaused);
		GameController.gameResumed -= new GameController.GameStatusHandler(this.gameResumed);
		GameController.gameRestarted -= new GameController.GameStatusHandler(this.gameRestarted);
	}

	private void Start()
	{
		SoundController._instance = this;
		GameObject gameObject = new GameObject();
		gameObject.name = "AudioPool";
		this.audioList = new Dictionary<AudioType, AudioPool>();
		for (int i = 0; i < this.pool.Length; i++)
		{
			AudioPool audioPool = this.pool[i];
			// Each clip gets its own child object and AudioSource, so sources[j] plays clips[j]; a
			// pool with two clips gets two sources.
			audioPool.length = audioPool.clips.Length;
			audioPool.sources = new AudioSource[audioPool.length];
			for (int j = 0; j < audioPool.length; j++)
			{
				AudioClip audioClip = audioPool.clips[j];
				GameObject gameObject2 = new GameObject();
				gameObject2.name = audioClip.name;
				gameObject2.transform.SetParent(gameObject.transform);
				gameObject2.AddComponent<AudioSource>();
				gameObject2.GetComponent<AudioSource>().clip = audioClip;
				audioPool.sources[j] = gameObject2.GetComponent<AudioSource>();
			}
			// Pools sharing a type overwrite each other here, so only the last such pool is
			// reachable through playFromPool.
			this.audioList[audioPool.type] = audioPool;
		}
		// The stored volumes are applied only after audioList is built, since sfxVolumeChanged
		// iterates it.
		this.sfxVolumeChanged(DataController.instance.sfxVolume);
		this.musicVolumeChanged(DataController.instance.musicVolume);
	}

	public void playFromPool(AudioType audioType)
	{
		// A type with no configured pool throws KeyNotFoundException from the dictionary lookup.
		this.audioList[audioType].play();
	}

	private void gamePaused()
	{
		this.fadeOutAllSounds();
	}

	private void gameResumed()
	{
		this.fadeInAllSounds();
	}

	private void gameRestarted()
	{
		AudioListener.volume = 1f;
	}

	/// <summary>
	/// Engine sources and every pooled source take the new level directly; other effect sources
	/// read the cached sfxVolume when they are next started or faded.
	/// </summary>
	public void sfxVolumeChanged(float newVolume)
	{
		this.sfxVolume = newVolume;
		this.audioCarEngine.volume = newVolume;
		this.audioCarEngineLoad.volume = newVolume;
		using (Dictionary<AudioType, AudioPool>.Enumerator enumerator = this.audioList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<AudioType, AudioPool> current = enumerator.Current;
				current.Value.setVolume(newVolume);
			}
		}
	}

	public void musicVolumeChanged(float newVolume)
	{
		this.musicVolume = newVolume;
		this.audioMusic.volume = newVolume;
		// Music plays only while its volume is above zero, and the wind loop plays only while the
		// music volume is exactly zero, so muting music brings in wind instead.
		if (this.musicVolume > 0f)
		{
			if (!this.audioMusic.isPlaying)
			{
				this.audioMusic.Play();
			}
		}
		else
		{
			this.audioMusic.Stop();
		}
		if (this.musicVolume == 0f)
		{
			this.audioWind.Play();
		}
		else
		{
			this.audioWind.Stop();
		}
	}

	public void fadeInAllSounds()
	{
		// The master listener goes back to full; the sfx and music volumes are set on their sources.
		this.startFadeAllSounds(1f);
	}

	public void fadeOutAllSounds()
	{
		this.startFadeAllSounds(0f);
	}

	/// <summary>
	/// A fade still running is stopped first, so it does not end at its own target after this one.
	/// </summary>
	private void startFadeAllSounds(float volume)
	{
		if (this.fadeAllSoundsEnumerator != null)
		{
			base.StopCoroutine(this.fadeAllSoundsEnumerator);
		}
		this.fadeAllSoundsEnumerator = this.fadeAllSounds(volume);
		base.StartCoroutine(this.fadeAllSoundsEnumerator);
	}

	private IEnumerator fadeAllSounds(float volume)
	{
		// Steps the listener volume by twice the unscaled frame time, so a full 0 to 1 fade takes
		// about half a second and still runs at time scale zero. The last assignment lands exactly
		// on the target after any overshoot.
		float vol = AudioListener.volume;
		if (vol < volume)
		{
			while (vol < volume)
			{
				yield return new WaitForEndOfFrame();
				AudioListener.volume = vol;
				vol += Time.unscaledDeltaTime * 2f;
			}
		}
		else
		{
			while (vol > volume)
			{
				yield return new WaitForEndOfFrame();
				AudioListener.volume = vol;
				vol -= Time.unscaledDeltaTime * 2f;
			}
		}
		AudioListener.volume = volume;
		yield break;
	}

	public void setCarEngineSound(string id, Transform carTransform)
	{
		// Clips are loaded from Resources by car id, with the _off clip for the idle engine source
		// and the _on clip for the load source.
		this.audioCarEngine.clip = (Resources.Load("Sounds/Car/" + id + "_off") as AudioClip);
		this.audioCarEngineLoad.clip = (Resources.Load("Sounds/Car/" + id + "_on") as AudioClip);
		// Engine, nitro and wind sources follow the car transform; all sit at its origin except
		// wind, placed 1.33 units above.
		this.audioCarEngine.transform.SetParent(carTransform);
		this.audioCarEngineLoad.transform.SetParent(carTransform);
		this.audioCarNitroStart.transform.SetParent(carTransform);
		this.audioCarNitroLoop.transform.SetParent(carTransform);
		this.audioCarNitroEnd.transform.SetParent(carTransform);
		this.audioWind.transform.SetParent(carTransform);
		this.audioCarEngine.transform.localPosition = Vector3.zero;
		this.audioCarEngineLoad.transform.localPosition = Vector3.zero;
		this.audioCarNitroStart.transform.localPosition = Vector3.zero;
		this.audioCarNitroLoop.transform.localPosition = Vector3.zero;
		this.audioCarNitroEnd.transform.localPosition = Vector3.zero;
		this.audioWind.transform.localPosition = new Vector3(0f, 1.33f, 0f);
	}

	public void setWindSoundVolume(float vol)
	{
		// Scaled by the effects volume, so vol 0.5 with sfxVolume 0.8 gives 0.4.
		this.audioWind.volume = vol * this.sfxVolume;
	}

	public void startMusic()
	{
		if (this.musicSounds.Length > 0 && this.musicVolume > 0f)
		{
			// Random.Range with integer bounds excludes the upper bound, so any index from 0 to
			// Length - 1 can be picked.
			this.audioMusic.clip = this.musicSounds[UnityEngine.Random.Range(0, this.musicSounds.Length)];
			this.audioMusic.Play();
		}
	}

	public void stopMusic()
	{
		this.audioMusic.Pause();
	}

	public void resumeMusic()
	{
		this.audioMusic.Play();
	}

	public void fadeInMusicVolume()
	{
		// startMusic may still leave music silent when there are no clips or the music volume is
		// zero; the tween then targets the cached musicVolume.
		if (!this.audioMusic.isPlaying)
		{
			this.startMusic();
		}
		Go.to(this.audioMusic, 0.4f, new GoTweenConfig().floatProp("volume", this.musicVolume, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}

	public void fadeOutMusicVolume()
	{
		Go.to(this.audioMusic, 0.4f, new GoTweenConfig().floatProp("volume", 0f, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}

	public void startCarEngineSound()
	{
		this.audioCarEngine.volume = 0f;
		this.audioCarEngine.Play();
		this.audioCarEngineLoad.volume = 0f;
		this.audioCarEngineLoad.Play();
		if (this.musicVolume == 0f)
		{
			this.audioWind.volume = 0f;
			this.audioWind.Play();
		}
		else
		{
			this.audioWind.Stop();
		}
	}

	public void fadeInCarEngineVolume()
	{
		Go.to(this.audioCarEngineLoad, 0.4f, new GoTweenConfig().floatProp("volume", 0.4f * this.sfxVolume, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}

	public void fadeOutCarEngineVolume()
	{
		Go.to(this.audioCarEngine, 0.4f, new GoTweenConfig().floatProp("volume", 0f, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		Go.to(this.audioCarEngineLoad, 0.4f, new GoTweenConfig().floatProp("volume", 0f, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		if (this.audioWind.isPlaying)
		{
			Go.to(this.audioWind, 0.4f, new GoTweenConfig().floatProp("volume", 0f, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		}
	}

	public void setCarEngineSoundPitch(float rpm, int shift, bool load)
	{
		// Targets grow linearly with rpm: rpm 0.6 gives pitch 1.0 and volume 0.8 times sfxVolume.
		float num = 0.7f + rpm * 0.5f;
		float num2 = (0.5f + rpm * 0.5f) * this.sfxVolume;
		// A gear change drops the idle pitch to 0.9 on upshift or 0.8 on downshift and sets the
		// active source to 0.4, then the lerps below pull both back toward the rpm targets.
		if (shift != this.lastShiftState)
		{
			if (shift > this.lastShiftState)
			{
				this.audioCarEngine.pitch = 0.9f;
			}
			else
			{
				this.audioCarEngine.pitch = 0.8f;
			}
			if (load)
			{
				this.audioCarEngineLoad.volume = 0.4f;
			}
			else
			{
				this.audioCarEngine.volume = 0.4f;
			}
			this.lastShiftState = shift;
		}
		// When load toggles, the two sources crossfade through short tweens; otherwise the active
		// source is eased toward the target volume each call.
		if (load != this.lastLoadState)
		{
			if (load)
			{
				Go.to(this.audioCarEngineLoad, 0.05f, new GoTweenConfig().floatProp("volume", num2, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
				Go.to(this.audioCarEngine, 0.3f, new GoTweenConfig().floatProp("volume", 0f, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
			}
			else
			{
				Go.to(this.audioCarEngineLoad, 0.3f, new GoTweenConfig().floatProp("volume", 0f, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
				Go.to(this.audioCarEngine, 0.2f, new GoTweenConfig().floatProp("volume", num2, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
			}
			this.lastLoadState = load;
		}
		else if (load)
		{
			// Lerp factor deltaTime * 10 closes about a sixth of the remaining gap per frame at 60
			// fps.
			this.audioCarEngineLoad.volume = Mathf.Lerp(this.audioCarEngineLoad.volume, num2, Time.deltaTime * 10f);
		}
		else
		{
			this.audioCarEngine.volume = Mathf.Lerp(this.audioCarEngine.volume, num2, Time.deltaTime * 10f);
		}
		// Pitch is also multiplied by Time.timeScale, so slow motion lowers it; the load source
		// copies the idle pitch so both stay matched.
		this.audioCarEngine.pitch = Mathf.Lerp(this.audioCarEngine.pitch, num, Time.deltaTime * 10f) * Time.timeScale;
		this.audioCarEngineLoad.pitch = this.audioCarEngine.pitch;
	}

	public void startBrakeSound()
	{
		// A fade still running from endBrakeSound is stopped, otherwise it would stop the brake
		// sound just restarted here.
		if (this.audioCarBrakeEnumerator != null)
		{
			base.StopCoroutine(this.audioCarBrakeEnumerator);
			this.audioCarBrakeEnumerator = null;
		}
		this.audioCarBrake.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
		this.audioCarBrake.volume = this.sfxVolume;
		this.audioCarBrake.Play();
	}

	public void endBrakeSound()
	{
		this.audioCarBrakeEnumerator = this.endBrakeSoundEnumerator();
		base.StartCoroutine(this.audioCarBrakeEnumerator);
	}

	public IEnumerator endBrakeSoundEnumerator()
	{
		// Linear fade from sfxVolume to zero over 0.3 seconds of scaled game time; at 0.15 s the
		// volume is half of sfxVolume.
		float timeStart = Time.time;
		float duration = 0.3f;
		float timeEnd = timeStart + duration;
		float startVolume = this.sfxVolume;
		float endVolume = 0f;
		while (Time.time < timeEnd)
		{
			this.audioCarBrake.volume = Mathf.Lerp(startVolume, endVolume, (Time.time - timeStart) / duration);
			yield return new WaitForEndOfFrame();
		}
		this.audioCarBrake.Stop();
		this.audioCarBrakeEnumerator = null;
		yield break;
	}

	public void startNitroSound()
	{
		this.audioCarNitroStart.volume = this.sfxVolume;
		this.audioCarNitroStart.Play();
		this.audioCarNitroLoop.volume = this.sfxVolume;
		this.audioCarNitroLoop.Play();
	}

	public void stopNitroSound()
	{
		this.audioCarNitroStart.Stop();
		this.audioCarNitroLoop.Stop();
		this.audioCarNitroEnd.volume = this.sfxVolume;
		this.audioCarNitroEnd.Play();
	}

	public void stopCarEngineSound()
	{
		this.audioCarEngine.Stop();
		this.audioCarEngineLoad.Stop();
		this.audioWind.Stop();
	}

	public void slowDownAudio()
	{
		// Music pitch follows the current time scale, so a time scale of 0.5 plays music at half
		// pitch.
		this.audioMusic.pitch = Time.timeScale;
	}

	public void endSlowDownAudio()
	{
		this.audioMusic.pitch = 1f;
	}
}
