// Stand-in for the Unity engine (UnityEngine 4.6 API): ParticleSystem (play state and settings only, no simulation).
namespace UnityEngine {
    public sealed class ParticleSystem : Component {
        bool m_Playing;
        public float emissionRate { get; set; } = 10f;
        public float startSpeed { get; set; } = 5f;
        public bool isPlaying { get { return m_Playing; } }
        // Play and Stop act on the child systems too, as Unity's default withChildren does.
        public void Play() { SetPlaying(true); }
        public void Stop() { SetPlaying(false); }
        void SetPlaying(bool on) { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.m_Playing = on; }
    }
}
