// Stand-in for the Unity engine (UnityEngine 4.6 API): AudioSource, AudioClip, AudioListener (state only, no sound).
namespace UnityEngine {
    public sealed class AudioClip : Object {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) {
            var clip = new AudioClip();
            clip.name = name; clip.samples = lengthSamples; clip.frequency = frequency;
            return clip;
        }
    }

    // Playback runs on real time (Unity audio ignores timeScale); a non-looping clip stops once its length has passed.
    public class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        float m_Volume = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        bool m_Playing, m_Paused;
        float m_StartReal, m_PausedAt;
        public bool isPlaying {
            get {
                if (!m_Playing || m_Paused) return false;
                if (!loop && (clip == null || Time.realtimeSinceStartup - m_StartReal >= clip.length)) m_Playing = false;
                return m_Playing;
            }
        }
        public void Play() {
            if (m_Paused) { m_Paused = false; m_StartReal = Time.realtimeSinceStartup - m_PausedAt; return; }
            m_Playing = true; m_StartReal = Time.realtimeSinceStartup;
        }
        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() {
            if (!isPlaying) return;
            m_PausedAt = Time.realtimeSinceStartup - m_StartReal; m_Paused = true;
        }
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class AudioListener : Behaviour {
        static float s_Volume = 1f;
        public static float volume { get { return s_Volume; } set { s_Volume = value; } }
    }
}
