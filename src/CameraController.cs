/*
 * Drives the scene camera every LateUpdate so it follows the car from the controller found in
 * Start, in one of four modes taken from DataController's camera mode. FRONT and HOOD parent the
 * camera to a car pivot and move it in local space, while BACK and DEFAULT detach it and chase the
 * car in world space. changeCamera picks the settings entry, sets parenting, fog, skybox and field
 * of view, and runs from Start and on every camera-changed event. LateUpdate blends an
 * acceleration value from nitro, gas and brake into distance, tilt, field of view and shake, then
 * adds random jitter and curve-based sway. A three-second intro coroutine, started once per run by
 * the screen timer event, eases the chase camera from ahead of its usual spot back into place.
 */
using UnityEngine;
using System;
using System.Collections;

public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Length in seconds of the blend window opened by changeCamera(true); LateUpdate uses t =
	/// elapsed / 0.01, so the blend reaches t ≥ 1 within about one frame.
	/// </summary>
	private const float animationDuration = 0.01f;
	public AnimationCurve	starterAnimationCurve;
	
	public float		cameraHeight = 9.6f;
	public float		cameraAngle = 28f;
	
	public Camera		cam;
	public Camera		carcam;
	
	[NonSerialized]
	public CameraSettings 	currentCameraSettings;
	public CameraSettings[] cameraSettings;

	private Transform		camTransform;
	public GameObject		skyboxGO;
	
	private Vector3			shakePosition;
	private Vector3			shakeRotation;
	
	/// <summary>
	/// Added to the chase target's z; animateCarZ eases it from 10 down to 0.
	/// </summary>
	private float			animationZOffset;
	
	public AnimationCurve   cameraShakeCurveX;
	public AnimationCurve   cameraShakeCurveY;
	/// <summary>
	/// Phase in [0,1] for cameraShakeCurveX; it grows by 0.1 per second, so it wraps every 10
	/// seconds.
	/// </summary>
	private float 			shakeAnimationTime;
	
	/// <summary>
	/// Nonzero only while a blend window is open; LateUpdate resets it once animationEnd has
	/// passed.
	/// </summary>
	private float 			animationStart;
	private float 			animationEnd;
    /// <summary>
    /// Car speed along z measured between frames; after a crash it keeps the camera gliding forward
    /// and decays.
    /// </summary>
    private float 			cameraSpeed;
	
	private static CameraController 	_instance;
	
	private CarController carController;
	
	private Vector3		oldCarPosition;
	private Vector3 	carPosition;
	private Vector3		startingPosition;
	
    private Vector3		targetPosition;
	private Quaternion	targetRotation;
	
	private bool		cameraAnimated;
	
	private float 		shakeIntensity;
	
	private float 		camFieldofView;
	/// <summary>
	/// Smoothed input value: it moves toward -1 with nitro, -0.5 with gas and 0.5 with brake, and
	/// shifts chase distance, pitch and field of view.
	/// </summary>
	private float 		acceleration;
	
	public 	GameObject	waterDrops;
	public 	GameObject	snowDrops;
	public 	GameObject	lightning;
	
	private IEnumerator		cameraEnumerator;
	
	private float	totalRoadLenght;

	/// <summary>
	/// Looks up a scene instance when read before Start has assigned _instance.
	/// </summary>
	public static CameraController instance
	{
		get
		{
			if(_instance == null) {
				_instance = FindObjectOfType<CameraController>();
			}
			return _instance;
		}
	}

	void Start ()
	{
			_instance = this;
			
			// The car comes from GameController when one exists, otherwise from
			// ScenarioController.
			if(GameController.instance != null) {
				carController = GameController.carController; 
			}
			else {
				carController = ScenarioController.carController;
			}

			LevelController currentLevelController = LevelController.instance;

			// The vertical sway curve is replaced by the level's road curve, which LateUpdate
			// samples by the car's progress along the level.
			cameraShakeCurveY = currentLevelController.roadCurve;
			totalRoadLenght = currentLevelController.levelLength;

			changeCamera(false);
			
			// An event mask of 0 stops this camera from sending mouse events to scene objects.
			cam.eventMask = 0;
			
			camTransform = transform;
			
			// Position restored by resetCamera.
			startingPosition = camTransform.position;
	}

	void OnEnable()
	{
		// Each subscription is removed in OnDisable, so a disabled camera no longer reacts to
		// these static events.
		InGameController.screenTimerBegan += screenTimerBegan;
		GameController.gameRestarted		 += gameRestarted;
		DataController.cameraChanged 	 +=	cameraSettingsChanged;
	}

	void OnDisable()
	{
		InGameController.screenTimerBegan -= screenTimerBegan;
		GameController.gameRestarted		 -= gameRestarted;
		DataController.cameraChanged     -= cameraSettingsChanged;
	}

	/// <summary>
	/// Lets the intro run again on the next screen timer and stops one in progress.
	/// </summary>
	void gameRestarted () 
	{
		cameraAnimated = false;

		if(cameraEnumerator != null)
		{
			StopCoroutine(cameraEnumerator);
			cameraEnumerator = null;
		}
	}
	
	public void showLightning(bool state)
	{
		lightning.SetActive(state);
	}

	public void showWaterDrops(bool state)
	{
		waterDrops.SetActive(state);
	}

	public void showSnowDrops(bool state)
	{
		snowDrops.SetActive(state);
	}
	
	public void cameraSettingsChanged()
	{
		changeCamera(false);
	}
	
	private void changeCamera(bool animate)
	{
		camTransform = transform;
		// The last entry whose mode matches wins; if none match, the previous settings stay in
		// place.
		foreach(CameraSettings settings in cameraSettings) {
			if(settings.mode == DataController.instance.cameraMode) {
				currentCameraSettings = settings;
			}
		}
		
		if(currentCameraSettings.mode == CameraMode.FRONT) {
			// First-person view: attached to the head pivot with a small offset, and the rider is
			// hidden so its model does not block the view.
			camTransform.SetParent(carController.getHeadPivot() );
			camTransform.localPosition = new Vector3(0, -0.18f, -0.2f);
			camTransform.localRotation = Quaternion.identity;
			
			carController.hideRider(true);
		}
		else if(currentCameraSettings.mode == CameraMode.HOOD) {
			camTransform.SetParent(carController.getCamPivot() );
			camTransform.localPosition = Vector3.zero;
			camTransform.localRotation = Quaternion.identity;
			
			carController.hideRider(true);
		}
		else if(currentCameraSettings.mode == CameraMode.BACK) {
			// Chase modes are detached so LateUpdate can place the camera in world space.
			camTransform.SetParent(null);
			
			carController.hideRider(false);
		}
		else {
			camTransform.SetParent(null);
			carController.hideRider(false);
		}
		
		// Fog is drawn only when the settings ask for it and the quality level is above 0; the
		// weather setup below still runs at quality 0.
		RenderSettings.fog = currentCameraSettings.fog && DataController.instance.qualityLevel > 0;
		
		if(currentCameraSettings.fog)
		{
			var weatherData = LevelController.instance.getWeatherForType(
				ApplicationController.currentWeatherType
			);

			cam.backgroundColor = weatherData.fogColor;
			
			// The weather's sky light is moved under the skybox so it follows it; the skybox shows
			// the weather's texture or is hidden when there is none.
			weatherData.skyLight.parent = skyboxGO.transform;
			weatherData.skyLight.gameObject.SetActive(true);

			if(weatherData.skyboxTexture != null) {
				skyboxGO.SetActive(true);
				skyboxGO.GetComponent<MeshRenderer>().material.mainTexture = weatherData.skyboxTexture;
			}
			else {
				skyboxGO.SetActive(false);
			}
		}
		
		// An animated switch opens the blend window; otherwise the field of view is applied to
		// both cameras at once.
		if(animate) {
			animationStart = Time.time;
			animationEnd = animationStart + animationDuration;
		}
		else {
			cam.fieldOfView = currentCameraSettings.fov;
			carcam.fieldOfView = currentCameraSettings.fov;
		}
	}

	void screenTimerBegan()
	{
		// The intro runs once per start or restart, and never in multiplayer games.
		if(!cameraAnimated && ApplicationController.currentGameType != GameType.Multiplayer) {
			cameraEnumerator = animateCarZ();
			StartCoroutine(cameraEnumerator);
			cameraAnimated = true;
		}
	}
	
	/// <summary>
	/// Over 3 seconds the offset goes from 10 to 0 along starterAnimationCurve; if the curve gives
	/// 0.5 at 1.5 s, the offset is 5.
	/// </summary>
	IEnumerator animateCarZ()
	{
		float beginTime = Time.time;
		while(Time.time < beginTime + 3f) {
			float zOffsetEaser = starterAnimationCurve.Evaluate((Time.time - beginTime) / 3f);
			animationZOffset = Mathf.Lerp(10f, 0f, zOffsetEaser);
			yield return null;
		}
		animationZOffset = 0f;
		cameraEnumerator = null;
	}
	
	/// <summary>
	/// At speed 80, 80/160 = 0.5 gives intensity 0.5 and a duration clamped to 0.4; at speed 16,
	/// 0.1 gives intensity 0.1 and duration 0.2.
	/// </summary>
	public void shakeCamera(float carSpeed)
	{
		float intensity = Mathf.Clamp(carSpeed / 160f, 0.1f, 1f);
		float duration = Mathf.Clamp(carSpeed / 160f, 0.2f, 0.4f);
		StartCoroutine(shakeCameraAnim (intensity, duration));
	}
	
	/// <summary>
	/// Every 0.04 s step picks a random x/y offset of up to ±0.2·intensity and blends shakePosition
	/// between the previous and the new offset, zeroing it when the duration ends.
	/// </summary>
	public IEnumerator shakeCameraAnim (float intensity, float duration)
	{
		float endTime = Time.time + duration;
		while(Time.time < endTime) {
			Vector3 startPos = shakePosition;
			Vector3 endPos = new Vector3(UnityEngine.Random.Range (-0.2f, 0.2f) * intensity, UnityEngine.Random.Range (-0.2f, 0.2f) * intensity, 0);
			float innerEndTime = Time.time + 0.04f;
			while(Time.time < innerEndTime) {
				shakePosition =  Vector3.Lerp (startPos, endPos, (innerEndTime - Time.time)/0.04f);
				yield return new WaitForEndOfFrame();
			}
		}
		shakePosition = Vector3.zero;
	}

	/// <summary>
	/// Puts the camera back at its start position, drops the intro offset and reapplies the current
	/// mode.
	/// </summary>
	public void resetCamera()
	{
		camTransform.position = startingPosition;
		animationZOffset = 0;
		changeCamera(false);
	}
	
	void LateUpdate ()
	{
		// Shake phase advances slowly and wraps back to 0 after passing 1.
		shakeAnimationTime += Time.deltaTime * 0.1f;
		if (shakeAnimationTime > 1f)
			shakeAnimationTime = 0;
		if(GameController.isNitroActive) {
			acceleration = Mathf.Lerp(acceleration, -1f, Time.deltaTime * 2);
		}
		else if(InputController.isGasPressed) {
			acceleration = Mathf.Lerp(acceleration, -0.5f, Time.deltaTime);
		}
		else if(InputController.isBrakePressed) {
			acceleration = Mathf.Lerp(acceleration, 0.5f, Time.deltaTime);
		}
		else {
			acceleration = Mathf.Lerp(acceleration, 0f, Time.deltaTime);
		}

		// Shake scales with speed: at speed 200 with nitro it is 0.06 in chase modes and 0.02 in
		// FRONT/HOOD. Nitro widens the view by 5, and braking hard enough to push acceleration
		// above 0.4 narrows it by 5.
		if(GameController.isNitroActive) {
			if(currentCameraSettings.mode == CameraMode.FRONT || currentCameraSettings.mode == CameraMode.HOOD) {
				shakeIntensity = carController.currentSpeed * 0.0001f;
			}
			else {
				shakeIntensity = carController.currentSpeed * 0.0003f;
			}
			camFieldofView = currentCameraSettings.fov + 5;
		}
		else if(acceleration > 0.4f) {
			shakeIntensity = carController.currentSpeed * 0.0002f;
			camFieldofView = currentCameraSettings.fov - 5f;
		}
		else {
			shakeIntensity = carController.currentSpeed * 0.0001f;
			camFieldofView = currentCameraSettings.fov;
		}

		if(carController.carStatus	!= CarStatus.CRASHED) {
			carPosition = carController.getPosition();
			
			// Read before oldCarPosition is updated at the end of this method, so it spans exactly
			// one frame.
			cameraSpeed = (carPosition.z - oldCarPosition.z) / Time.deltaTime;
			
			// In FRONT and HOOD the target is local to the pivot; pitch follows acceleration, and
			// yaw and roll follow steering.
			if(currentCameraSettings.mode == CameraMode.FRONT) {	
				targetPosition = new Vector3(0, -0.18f, -0.2f);
				targetRotation = Quaternion.Euler (acceleration * 5, carController.steeringAngle * 7, carController.steeringAngle * carController.carData.xRotationFactor * 0.5f);
			}
			else if(currentCameraSettings.mode == CameraMode.HOOD) {
				targetPosition = new Vector3(carController.steeringAngle * 0.1f, 0, 0);
				targetRotation = Quaternion.Euler (acceleration * 5, carController.steeringAngle * 7, carController.steeringAngle * carController.carData.xRotationFactor * 0.8f);
			}
			else if(currentCameraSettings.mode == CameraMode.BACK) {
				// BACK sits 2 up and about 3 behind: car z 100, offset 0, acceleration -0.5 and
				// lift 0 give z 96.5. Front lift moves the camera back and lowers its pitch.
				targetPosition.x = carPosition.x + carController.steeringAngle * 0.1f;
				targetPosition.y = 2;
				targetPosition.z = carPosition.z + animationZOffset + acceleration - 3 - (carController.frontLiftAngle * 0.5f);
				
				targetRotation = Quaternion.Euler(10f - carController.frontLiftAngle, 0, carController.steeringAngle * -3);
			}
			else if(currentCameraSettings.mode == CameraMode.DEFAULT) {
				targetPosition.x = carPosition.x + carController.steeringAngle * 0.3f;
				targetPosition.y = 3;
				targetPosition.z = carPosition.z + animationZOffset + acceleration - 5 - (carController.frontLiftAngle * 0.5f);
				
				// Pitch is 20 − speed/100 clamped to 10..50; at speed 500 it is 15.
				targetRotation = Quaternion.Euler(Mathf.Clamp(20f - carController.currentSpeed/100, 10, 50), 0, carController.steeringAngle * -3);
			}
		}
		else {
			// After a crash the camera detaches and keeps moving along z at the last measured
			// speed, which drops by 30 per second; height stays within 0.3..3.
			if(camTransform.parent != null) {
				camTransform.SetParent(null);
			}
			
			carPosition = carPosition + cameraSpeed * Time.deltaTime * Vector3.forward;
			cameraSpeed = Mathf.Max(cameraSpeed - Time.deltaTime * 30f, 0);
			targetPosition.y = Mathf.Clamp(camTransform.position.y, 0.3f, 3);
			targetPosition.x = carPosition.x;
			targetPosition.z = carPosition.z + animationZOffset;
		}
		// Smoothed random jitter with a vertical range three times the horizontal; rotation jitter
		// is scaled by timeScale so it stops while time is paused.
		shakePosition = Vector3.Lerp(shakePosition, new Vector3(UnityEngine.Random.Range(-shakeIntensity, shakeIntensity), UnityEngine.Random.Range(-shakeIntensity * 3 , shakeIntensity * 3), 0), Time.deltaTime * 20);
		shakeRotation = new Vector3(UnityEngine.Random.Range(-shakeIntensity, shakeIntensity), UnityEngine.Random.Range(-shakeIntensity * 0.3f, shakeIntensity * 0.3f), 0) * Time.timeScale;
		
		// x sway comes from the time-cycling curve, and y from the road curve at the car's
		// fraction of the level length, halved.
		Vector3 curveOffset = new Vector3(cameraShakeCurveX.Evaluate(shakeAnimationTime), cameraShakeCurveY.Evaluate(carController.getPosition().z/totalRoadLenght) * 0.5f, 0) * Time.timeScale;

		// Inside the blend window the camera is pulled toward its target by
		// elapsed/animationDuration instead of being placed with offsets.
		if(animationStart != 0) {
			if(currentCameraSettings.mode == CameraMode.FRONT || currentCameraSettings.mode == CameraMode.HOOD) {
				camTransform.localEulerAngles = shakeRotation;
			}
			else {
				camTransform.position = Vector3.Lerp(camTransform.position, targetPosition, (Time.time - animationStart)/ animationDuration);
				camTransform.rotation = Quaternion.Lerp(camTransform.rotation, targetRotation, (Time.time - animationStart)/ animationDuration);
			}
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, camFieldofView, (Time.time - animationStart)/ animationDuration );
			carcam.fieldOfView = cam.fieldOfView;
		}
		else {
			if(currentCameraSettings.mode == CameraMode.FRONT || currentCameraSettings.mode == CameraMode.HOOD) {
				// FRONT/HOOD use a tenth of the positional shake, and chase modes use half.
				camTransform.localPosition = targetPosition + shakePosition * 0.1f + curveOffset;
				camTransform.localRotation = Quaternion.Lerp (camTransform.localRotation, targetRotation, Time.deltaTime * 5);
				camTransform.localEulerAngles	+= shakeRotation;
			}
			else {
				camTransform.position = targetPosition + shakePosition * 0.5f + curveOffset;
				camTransform.localRotation = Quaternion.Lerp (camTransform.localRotation, targetRotation, Time.deltaTime * 5);
				camTransform.localEulerAngles += shakeRotation * 0.5f;
			}
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, camFieldofView, Time.deltaTime * 2);
			carcam.fieldOfView = cam.fieldOfView;
		}
		
		// Closes the blend window once its end time has passed.
		if(animationEnd < Time.time) {
			animationStart = 0;
			animationEnd = 0;
		}

		oldCarPosition = carController.getPosition();
		// The skybox stays 145 units ahead of the camera along z.
		skyboxGO.transform.position = new Vector3(0, 0, camTransform.position.z + 145);
	}
}

/// <summary>
/// One selectable camera entry: its mode, field of view and whether fog is drawn.
/// </summary>
[Serializable]
public class CameraSettings
{
	public string 		name;
	
	public CameraMode 	mode;
	public float 		fov;
	public bool 		fog;
}
