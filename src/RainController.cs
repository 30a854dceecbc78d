/*
 * Keeps the rain emitter just ahead of the player's car, sends drops toward it at a speed tied to
 * the car's speed, and sets rain density and camera water drops from the quality level whenever
 * that level changes.
 */
using UnityEngine;

public class RainController : MonoBehaviour {

    public ParticleSystem spitParticleSystem;

    private Transform myTransform;
    private ParticleSystem myParticleSystem;
    private CarController carController;

    private void Start()
    {
        myTransform = transform;
        myTransform.rotation = Quaternion.identity;
        myParticleSystem = transform.GetComponent<ParticleSystem>();

        carController = GameController.carController;

        SetQuality(DataController.instance.qualityLevel);
    }

    private void Update()
    {
        // Sits 10 units up and 10 ahead, plus speed × 0.12: at a speed of 100 that is 22 ahead.
        Vector3 pos = new Vector3(0, 10, carController.carTransform.position.z + 10 + carController.currentSpeed * 0.12f);
        myTransform.position = pos;

        // Negative start speed, so at a speed of 100 drops leave at -50.
        myParticleSystem.startSpeed = carController.currentSpeed * -0.5f;
    }

    public void SetQuality(int level)
    {
        // The quality event can fire before Start, so it initializes first.
        if(myParticleSystem == null)
        {
            Start();
        }

        if(level == 3)
        {
            myParticleSystem.emissionRate = 3000;
            spitParticleSystem.emissionRate = 1000;
            CameraController.instance.showWaterDrops(true);
        }
        else if (level == 2)
        {
            myParticleSystem.emissionRate = 2000;
            spitParticleSystem.emissionRate = 500;
            CameraController.instance.showWaterDrops(true);
        }
        else if (level == 1)
        {
            myParticleSystem.emissionRate = 1500;
            spitParticleSystem.emissionRate = 300;
            CameraController.instance.showWaterDrops(true);
        }
        else
        {
            myParticleSystem.emissionRate = 500;
            spitParticleSystem.emissionRate = 200;
            CameraController.instance.showWaterDrops(false);
        }
    }

    /// <summary>
    /// Subscription is paired with the removal in OnDisable, so a disabled object gets no quality
    /// callbacks.
    /// </summary>
    private void OnEnable()
    {
        DataController.qualityChanged += SetQuality;
    }

    private void OnDisable()
    {
        DataController.qualityChanged -= SetQuality;
    }
}
