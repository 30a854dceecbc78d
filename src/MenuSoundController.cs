/*
 * Builds, on Awake, one child AudioSource per clip of every AudioPool and indexes the pools by
 * their AudioType, so playFromPool can start a sound by type alone. Sound effect and music volumes
 * come from DataController. They are applied once in Start and again on each change event while
 * the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled UI sounds (menu, scenario and game scenes) and the menu music.
/// </summary>
public class MenuSoundController : MonoBehaviour {
    /// <summary>
    /// Optional: only the menu scene sets it.
    /// </summary>
    public AudioSource audioMusic;
    public AudioPool[] pool;

    private Dictionary<AudioType, AudioPool> audioList;

    private static MenuSoundController _instance;

    public static MenuSoundController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<MenuSoundController>();
            }
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
        // A later pool with the same type replaces the earlier one in this dictionary.
        audioList = new Dictionary<AudioType, AudioPool>();
        for (int i = 0; i < pool.Length; i++) {
            AudioPool audioPool = pool[i];
            // length and sources are overwritten from clips, so only clips has to be set in the
            // inspector.
            audioPool.length = audioPool.clips.Length;
            audioPool.sources = new AudioSource[audioPool.length];
            for (int j = 0; j < audioPool.length; j++) {
                GameObject sourceGO = new GameObject();
                sourceGO.name = audioPool.clips[j].name;
                sourceGO.transform.SetParent(transform);
                audioPool.sources[j] = sourceGO.AddComponent<AudioSource>();
                audioPool.sources[j].clip = audioPool.clips[j];
            }
            audioList[audioPool.type] = audioPool;
        }
    }

    private void OnEnable() {
        DataController.sfxVolumeChanged += new DataController.sfxVolumeChangedDelegate(sfxVolumeChanged);
        DataController.musicVolumeChanged += new DataController.musicVolumeChangedDelegate(musicVolumeChanged);
    }

    private void OnDisable() {
        // Removing a freshly built delegate works because delegates compare equal by target and
        // method.
        DataController.sfxVolumeChanged -= new DataController.sfxVolumeChangedDelegate(sfxVolumeChanged);
        DataController.musicVolumeChanged -= new DataController.musicVolumeChangedDelegate(musicVolumeChanged);
    }

    private void Start() {
        // Brings every pool and the music to the stored levels before any change event arrives.
        sfxVolumeChanged(DataController.instance.sfxVolume);
        musicVolumeChanged(DataController.instance.musicVolume);
        if (audioMusic != null) {
            audioMusic.Play();
        }
    }

    public void playFromPool(AudioType type) {
        // An AudioType with no pool throws KeyNotFoundException.
        AudioPool audioPool = audioList[type];
        if (Time.timeScale > 0) {
            audioPool.play();
        } else {
            // Time.time is frozen while paused, so AudioPool's rate limit would drop every click.
            audioPool.sources[audioPool.index].Play();
            // Round-robin over the pool's sources: with 3 clips and index 2, the next index is 0.
            audioPool.index = (audioPool.index + 1) % audioPool.length;
        }
    }

    public static void stopMenuMusic() {
        // In a scene without menu music this does nothing.
        if (instance.audioMusic != null) {
            instance.audioMusic.Stop();
        }
    }

    private void sfxVolumeChanged(float volume) {
        foreach (AudioPool audioPool in audioList.Values) {
            audioPool.setVolume(volume);
        }
    }

    private void musicVolumeChanged(float volume) {
        if (audioMusic != null) {
            audioMusic.volume = volume;
        }
    }
}
