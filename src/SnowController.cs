using UnityEngine;

/// <summary>
/// Snow effect (Effects/Snow): kept ahead of the player car like RainController.
/// </summary>
public class SnowController : MonoBehaviour {

    private Transform myTransform;
    private ParticleSystem myParticleSystem;
    private CarController carController;

    private void Start()
    {
        myTransform = transform;
        myTransform.rotation = Quaternion.identity;
        myParticleSystem = GetComponent<ParticleSystem>();

        // The player car exists by the time Start runs.
        carController = GameController.carController;

        SetQuality(DataController.instance.qualityLevel);
    }

    private void Update()
    {
        myTransform.position = new Vector3(0, 10, carController.carTransform.position.z + 10 + carController.currentSpeed * 0.12f);
        myParticleSystem.startSpeed = carController.currentSpeed * -0.5f;
    }

    /// <summary>
    /// May run before Start, right after the prefab is instantiated.
    /// </summary>
    public void SetQuality(int level)
    {
        if (myParticleSystem == null)
        {
            myParticleSystem = GetComponent<ParticleSystem>();
        }

        if (level == 3)
        {
            myParticleSystem.emissionRate = 1500;
        }
        else if (level == 2)
        {
            myParticleSystem.emissionRate = 1000;
        }
        else if (level == 1)
        {
            myParticleSystem.emissionRate = 600;
        }
        else
        {
            myParticleSystem.emissionRate = 250;
        }
        // Snow drops on the camera only above the lowest quality, as rain's water drops.
        CameraController.instance.showSnowDrops(level >= 1 && level <= 3);
    }

    private void OnEnable()
    {
        DataController.qualityChanged += SetQuality;
    }

    private void OnDisable()
    {
        DataController.qualityChanged -= SetQuality;
    }
}
