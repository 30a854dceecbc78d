// Stand-in for the Unity engine (UnityEngine 4.6 API): ParticleSystem (play state and settings only, no simulation).
namespace UnityEngine {
    public sealed class ParticleSystem : Component {
        bool m_Playing;
        public float emissionRate { get; set; } = 10f;
        public float startSpeed { get; set; } = 5f;
        public bool isPlaying { get { return m_Playing; } }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { SetPlaying(true, withChildren); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { SetPlaying(false, withChildren); }
        void SetPlaying(bool on, bool withChildren) {
            if (!withChildren) { m_Playing = on; return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.m_Playing = on;
        }
    }
}
