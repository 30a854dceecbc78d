/*
 * Drives the interior cockpit view. Start spawns the driver under the steering wheel and attaches
 * this rig to the player's car, so GameController.carController must be set by then. Each frame
 * the rig's tilt is damped, the wheel is eased toward the steering input, and the speed and RPM
 * needles are set from curves.
 */
using UnityEngine;

public class CockpitController : MonoBehaviour {

    public GameObject driverPrefab;
    public Transform wheelTransform;
    CarController carController;
    public Transform _transform, cameraTransform;
    public Transform pinForSpeed, pinForRPM;
    public AnimationCurve curveForSpeed, curveForRPM;

    void Start()
    {
        GameObject driver = Instantiate(driverPrefab) as GameObject;
        driver.transform.parent = wheelTransform;

        carController = GameController.carController;
        _transform.parent = carController.transform;
        _transform.localPosition = Vector3.zero;
    }

	void Update () 
    {
        // Lerp with t = 0.85 places the rotation 85% of the way toward world-aligned, so the
        // cockpit keeps only 15% of the car's tilt.
        _transform.rotation = Quaternion.Lerp(carController.transform.rotation, Quaternion.identity, 0.85f);
        // Full steering input turns the wheel 30 degrees. A blend factor of 20 × deltaTime eases
        // it there over a few frames instead of snapping.
        wheelTransform.rotation = Quaternion.Lerp(wheelTransform.rotation, Quaternion.Euler(338, 180, InputController.steeringAngle * 30), 20 * Time.deltaTime);

        // The curves map speed and RPM to needle angles around z; the other two axes stay fixed to
        // match the gauge faces.
        pinForSpeed.eulerAngles = new Vector3(321, 180, curveForSpeed.Evaluate(carController.currentSpeed));
        pinForRPM.eulerAngles = new Vector3(321, 180, curveForRPM.Evaluate(carController.currentRPM));
	}
}
