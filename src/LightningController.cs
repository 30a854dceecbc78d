/*
 * Plays a lightning burst every 5 to 10 seconds. A random lightning object and the camera's
 * lightning effect turn on for 0.1 s, off for 0.1 s, then on again for 0.05 s, with one random
 * thunder clip. Each burst schedules the next one.
 */
using UnityEngine;
using System.Collections;

public class LightningController : MonoBehaviour {
    public GameObject[] lightnings;
    public AudioClip[] lightningSounds;
    private AudioSource myAudio;

    private void Start() {
        myAudio = audio;
        Invoke("Show", Random.Range(5.0f, 10.0f));
    }

    private void Show() {
        StartCoroutine(ShowCoroutine());
    }
    
    private IEnumerator ShowCoroutine() {
        // Each flash picks its own random object, so the two flashes may differ; every object is
        // switched off after each flash.
        lightnings[Random.Range(0, lightnings.Length)].SetActive(true);
        CameraController.instance.showLightning(true);
        myAudio.PlayOneShot(lightningSounds[Random.Range(0, lightningSounds.Length)]);
        yield return new WaitForSeconds(0.1f);
        
        for (int i = 0; i < lightnings.Length; i++) {
            lightnings[i].SetActive(false);
        }
        CameraController.instance.showLightning(false);
        
        yield return new WaitForSeconds(0.1f);
        
        lightnings[Random.Range(0, lightnings.Length)].SetActive(true);
        CameraController.instance.showLightning(true);
        yield return new WaitForSeconds(0.05f);
        
        for (int i = 0; i < lightnings.Length; i++) {
            lightnings[i].SetActive(false);
        }
        CameraController.instance.showLightning(false);

        Invoke("Show", Random.Range(5.0f, 10.0f));
    }
}
