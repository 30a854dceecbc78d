using UnityEngine;

/// <summary>
/// Nitro exhaust flame (Effects/exhaust), one per muzzle; off until nitro starts.
/// </summary>
public class ExhaustController : MonoBehaviour {
    public ParticleSystem[] particles;

    private void Awake() {
        TurnOff();
    }

    public void TurnOn() {
        for (int i = 0; i < particles.Length; i++) {
            particles[i].Play();
        }
    }

    public void TurnOff() {
        for (int i = 0; i < particles.Length; i++) {
            particles[i].Stop();
        }
    }
}
