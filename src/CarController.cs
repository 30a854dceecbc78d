/*
 * Drives one car, either the local player or a network opponent as chosen by carType. The static
 * Instantiate methods load a prefab, paint it and call prepareForGame, which builds the gear speed
 * table, adds muzzle and exhaust effects and attaches an IK rider. Each frame, player cars turn
 * input into speed, gear, RPM, body tilt and sideways motion, wrap forward by the level length and
 * keep to the road. Opponent cars interpolate between received position samples instead. AI
 * collision callbacks change speed and carStatus, and carStatus decides which later hits count and
 * drives the blinking phase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;

/// <summary>
/// Mixes serialized prefab references with runtime state. The NonSerialized fields are not kept
/// from the prefab: prepareForGame, resetCar and the per-frame update set them.
/// </summary>
public class CarController : MonoBehaviour
{
	/// <summary>
	/// Key passed to ApplicationController.getCarWithModel to fetch this car's data for carData and
	/// cachedCarData.
	/// </summary>
	public string model;
	/// <summary>
	/// Chooses between UpdatePlayer and UpdateOpponent each frame; the Instantiate methods set it.
	/// </summary>
	public CarType carType;

	/// <summary>
	/// setDecal assigns one of these two to bodyColorMat: the plain shader for decal folder "0",
	/// the decal shader for any other folder.
	/// </summary>
	public Shader bodyShader;
	public Shader bodyWithDecalShader;

	/// <summary>
	/// Sampled by UpdatePlayer with frontLiftDuration rising from 0 to 1 while lifting, and falling
	/// from 1 to 0 while lowering.
	/// </summary>
	public AnimationCurve frontLiftCurve;
	public AnimationCurve frontLiftDownCurve;

	/// <summary>
	/// Edited directly by setColor, setDecal and setTires rather than through each renderer.
	/// </summary>
	public Material bodyColorMat;
	public Material tireColorMat;

	/// <summary>
	/// headlight must carry a Light component when set; SetLights and SetMirrors both skip a null
	/// reference.
	/// </summary>
	public GameObject headlight;
	public GameObject stoplight;
	public GameObject mirrors;

	/// <summary>
	/// pivotOrbit is pitched from frontLiftAngle; camPivot is handed to the rider and returned by
	/// getCamPivot.
	/// </summary>
	public Transform pivotOrbit;
	public Transform camPivot;
	public Transform headPivot;

	/// <summary>
	/// prepareForGame puts one muzzle and one exhaust effect under each container. Of tires, only
	/// the first two entries are spun.
	/// </summary>
	public Transform[] muzzleContainers;
	public Transform[] tires;

	/// <summary>
	/// Rebuilt by prepareForGame with one entry per muzzle container, so any values set on the
	/// prefab are replaced.
	/// </summary>
	public ParticleSystem[] muzzleParticleSystems;
	public ExhaustController[] exhaustControllers;

	/// <summary>
	/// Overwritten with this object's own transform in prepareForGame; movement code reads and
	/// writes position through it.
	/// </summary>
	public Transform carTransform;
	/// <summary>
	/// bodyTransform is rolled, pitched and slid sideways by UpdatePlayer and is the rider's
	/// parent; steeringTransform holds the hand IK targets and is yawed with steering.
	/// </summary>
	public Transform bodyTransform;
	public Transform steeringTransform;
	public Transform dashboardTransform;
	public Transform shadowGameTransform;
 
	/// <summary>
	/// SetCarProperties sets halfWidth and halfLength from carData.size; InstantiateOpponent does
	/// not set them.
	/// </summary>
	[System.NonSerialized]
	public float halfWidth;

	[System.NonSerialized]
	public float halfLength;
	/// <summary>
	/// Position advances by currentSpeed * speedFactor units per second. A head-on crash in
	/// AIColliderEnter can make it negative.
	/// </summary>
	[System.NonSerialized]
	public float currentSpeed;
	[System.NonSerialized]
	public bool hasExtraLife = true;
	[System.NonSerialized]
	public float acceleration;
	[System.NonSerialized]
	public float frontLiftAngle;
	[System.NonSerialized]
	public float currentRPM;
	/// <summary>
	/// Divisor for the engine pitch value passed to the sound controller.
	/// </summary>
	[System.NonSerialized]
	public float maxRPM = 3000;
	/// <summary>
	/// Index into speedAtGears, kept between 1 and cachedCarData.maxEngineGear by the shift logic.
	/// </summary>
	[System.NonSerialized]
	public int currentGear = 1;
	/// <summary>
	/// Grows by levelLength at each forward wrap; together with the current z it gives getDistance.
	/// </summary>
	[System.NonSerialized]
	public float totalDistance;
	/// <summary>
	/// Seconds the gas has been held without a break. Braking, releasing, crashing and a roadside
	/// bump reset it. maxGasDuration keeps the longest run and is not reset here.
	/// </summary>
	[System.NonSerialized]
	public float totalGasDuration;
	[System.NonSerialized]
	public float maxGasDuration;
	/// <summary>
	/// Sideways speed factor. It is normally upgradedHandling and is zeroed while pressing into an
	/// AI on the side.
	/// </summary>
	[System.NonSerialized]
	public float currentStrafeSpeed;
	[System.NonSerialized]
	public float steeringAngle;
	/// <summary>
	/// Recomputed from x in setDrivingDinamics; resetCar sets it to startLaneIndex.
	/// </summary>
	[System.NonSerialized]
	public int currentLaneIndex;
	/// <summary>
	/// frontLift and frontLiftDown each set one of frontLifting and frontLiftDowning and clear the
	/// others. UpdatePlayer moves a finished lift into frontLifted.
	/// </summary>
	[System.NonSerialized]
	public bool frontLifting;
	[System.NonSerialized]
	public bool frontLiftDowning;
	/// <summary>
	/// Kept between 0 and 1 by the lift stages in UpdatePlayer.
	/// </summary>
	[System.NonSerialized]
	public float frontLiftDuration;

	/// <summary>
	/// Collected in prepareForGame and toggled while blinking, apart from the named light objects.
	/// </summary>
	private MeshRenderer[] renderers;

	/// <summary>
	/// Set by prepareForGame; until then turnStopsOn and turnStopsOff do nothing.
	/// </summary>
	private bool inGame;

	/// <summary>
	/// currentBlinkDuration counts time since the last visibility toggle; totalBlinkDuration counts
	/// time since blinking began.
	/// </summary>
	private float currentBlinkDuration;
	private float totalBlinkDuration;

	/// <summary>
	/// Equal to speedAtGears[1]. Braking cannot go below it outside SMALL_HIT, and the cruise
	/// slowdown stops at it.
	/// </summary>
	private float baseSpeed;

	private SoundController soundController;
	private RiderController riderController;

	/// <summary>
	/// Used to turn the distance travelled into a wheel spin angle.
	/// </summary>
	private float originalTireHeight = 0.287f;
	/// <summary>
	/// Blinking toggles visibility every 0.1 s for 1 s, so about ten toggles occur before
	/// makeVulnerable.
	/// </summary>
	private float singleblinkDuration = 0.1f;
	private float invulnerableDuration = 1.0f;

	/// <summary>
	/// True while a GearUp or GearDown coroutine runs. Gas acceleration, cruise slowdown and the
	/// RPM recomputation wait until it clears.
	/// </summary>
	private bool isChangingGear = false;

	/// <summary>
	/// Latch so each roadside contact calls hitRoadSide once. It re-arms after the car is 0.2 units
	/// back inside the limit.
	/// </summary>
	private bool canHitRoadSide = true;

	/// <summary>
	/// The car's centre is clamped to ±availableRoadWidth = roadWidth - halfWidth; for example,
	/// with halfWidth 0.9 the limit is 5.1.
	/// </summary>
	private float roadWidth = 6.0f;
	private float availableRoadWidth;

	private float yRotationAngle;
	private float zRotationAngle;
	private float xRotationFactor;

	/// <summary>
	/// Replaced in prepareForGame by 2 or 1, depending on DataController.instance.trafficDirRight.
	/// </summary>
	private int startLaneIndex = 2;
	/// <summary>
	/// Entry speed for each gear: entry g is where gear g begins and entry g+1 is where it shifts
	/// up.
	/// </summary>
	private float[] speedAtGears;

	private Quaternion targetRotation;
	/// <summary>
	/// Lane x positions from TrafficController. Lane detection treats them as evenly spaced from
	/// the first two.
	/// </summary>
	private float[] lanePositions;

	public CarStatus carStatus = CarStatus.NORMAL; 

	private bool frontLifted;
	/// <summary>
	/// Converts speed units into world units per second, for both movement and wheel spin.
	/// </summary>
	private const float speedFactor = 0.4f;


	/// <summary>
	/// Throttles recordData to one sample every 0.1 s.
	/// </summary>
	private float lastPositionSend;

	private float opponentPositionTimestamp;
	private Vector3 opponentVelocity;

	private Vector3 opponentPosition;
	private Vector3 opponentRotation;
	/// <summary>
	/// Shader property ID for _OpponentOpacity, set in SetOpponentShaders.
	/// </summary>
	private int opponentOpacityShaderID;

	private CarData _carData;
	private CachedCarData _cachedCarData;

	public CarData carData
	{
		get
		{
			// Looked up on first access and stored by the ?? assignment. A null result is not
			// stored, so the lookup runs again next time.
			return _carData ?? (_carData = ApplicationController.getCarWithModel (model));
		}
	}

	/// <summary>
	/// Built once from the car data; per-frame reads such as upgradedMaxSpeed and maxEngineGear go
	/// through it.
	/// </summary>
	public CachedCarData cachedCarData
	{
		get
		{
			if (_cachedCarData != null)
			{
				return _cachedCarData;
			}

			var carData = ApplicationController.getCarWithModel (model);
			_cachedCarData = new CachedCarData (carData);
			return _cachedCarData;
		}
	}

	/// <summary>
	/// Loads the prefab from Resources "Cars/" + model. Color, decal and tires are picked by index
	/// into the car data's available lists, so each ID must be a valid index. Shaders are swapped
	/// to opponent variants before prepareForGame collects the renderers.
	/// </summary>
	public static CarController InstantiateOpponent (string model, int colorID, int decalID, int tireID)
	{
		GameObject carObject = Instantiate (Resources.Load ("Cars/" + model) as GameObject) as GameObject;
		CarController carController = carObject.GetComponent<CarController> ();

		carController.carType = CarType.OPPONENT;

		carController.setColor (carController.carData.availableColors [colorID]);
		carController.setDecal (carController.carData.availableDecals [decalID]);
		carController.setTires (carController.carData.availableTires [tireID]);

		carController.SetOpponentShaders ();

		carController.prepareForGame ();

		return carController;
	}

	/// <summary>
	/// Loads the prefab by model path; the overload below clones a prefab that is already loaded.
	/// Both finish in SetCarProperties.
	/// </summary>
	public static CarController InstantiatePlayer (string model)
	{
		GameObject carObject = Instantiate (Resources.Load ("Cars/" + model) as GameObject) as GameObject;
		CarController carController = carObject.GetComponent<CarController>();

		SetCarProperties (carController);

		return carController;
	}

	public static CarController InstantiatePlayer (GameObject carResource)
	{
		GameObject carObject = Instantiate(carResource) as GameObject;
		CarController carController = carObject.GetComponent<CarController>();

		SetCarProperties (carController);

		return carController;
	}

	/// <summary>
	/// Size is set before prepareForGame because that method derives availableRoadWidth from
	/// halfWidth.
	/// </summary>
	private static void SetCarProperties (CarController carController)
	{
		carController.halfWidth = carController.carData.size.x / 2.0f;
		carController.halfLength = carController.carData.size.y / 2.0f;

		carController.carType = CarType.PLAYER;

		carController.setColor (carController.carData.lastSelectedColor);
		carController.setDecal (carController.carData.lastSelectedDecal);
		carController.setTires (carController.carData.lastSelectedTire);
		carController.prepareForGame ();
	}

	/// <summary>
	/// Sets a global shader value, so every material reading _OpponentOpacity sees it, not only
	/// this car. opponentOpacityShaderID must already be set by SetOpponentShaders.
	/// </summary>
	public void SetOpacity (float opacity) {
		Shader.SetGlobalFloat (opponentOpacityShaderID, opacity);
	}

	/// <summary>
	/// For each child renderer, looks up the shader whose name has "Car" replaced by "Opponent".
	/// Reading Renderer.material gives each renderer its own material instance, so the swap stays
	/// on this car's copies.
	/// </summary>
	public void SetOpponentShaders ()
	{
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer> ();
		for (int i = 0, length = renderers.Length; i < length; i++)
		{
			renderers [i].material.shader = Shader.Find (renderers [i].material.shader.name.Replace ("Car", "Opponent"));
		}

		opponentOpacityShaderID = Shader.PropertyToID ("_OpponentOpacity");
	}

	/// <summary>
	/// Folder "0" keeps the plain body shader. Any other folder switches to the decal shader and
	/// loads Resources "Decals/&lt;folder&gt;/decal" with the decal's tint.
	/// </summary>
	public void setDecal(CarDecal decal)
	{
		if (decal.folder == "0")
		{
			bodyColorMat.shader = bodyShader;
		}
		else
		{
			bodyColorMat.shader = bodyWithDecalShader;
			bodyColorMat.SetTexture ("_DecalTex", Resources.Load ("Decals/" + decal.folder +"/decal") as Texture2D);
			bodyColorMat.SetColor ("_DecalColor", decal.color);
		}
	}

	/// <summary>
	/// Gloss comes from reflection: reflection 0 gives 0.5 and reflection 1 gives 1.0. setTires
	/// uses the same mapping.
	/// </summary>
	public void setColor(CarColor color)
	{
		bodyColorMat.color = color.mainColor;
		bodyColorMat.SetColor ("_SpecColor", color.specColor);
		bodyColorMat.SetFloat ("_Reflection", color.reflection);
		bodyColorMat.SetFloat ("_Gloss", 0.5f + color.reflection * 0.5f);
	}

	public void setTires(CarTire tire)
	{
		tireColorMat.color = tire.mainColor;
		tireColorMat.SetColor ("_SpecColor", tire.specColor);
		tireColorMat.SetFloat ("_Reflection", tire.reflection);
		tireColorMat.SetFloat ("_Gloss", 0.5f + tire.reflection * 0.5f);
	}

	/// <summary>
	/// Draws the collision rect in local space. Subtracting transform.position.x turns rect's world
	/// x centre into a local offset. The 1.5-high box is centred at 0.75 so it sits on the ground.
	/// </summary>
	void OnDrawGizmosSelected ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube (new Vector3(rect.center.x - transform.position.x, 0.75f, 0), new Vector3(rect.width, 1.5f, ApplicationController.getCarWithModel(model).size.y));
	}

	/// <summary>
	/// Paired with OnDisable so the quality handler is removed whenever the car is disabled.
	/// </summary>
	void OnEnable ()
	{
		DataController.qualityChanged += qualityChanged;
	}

	void OnDisable ()
	{
		DataController.qualityChanged -= qualityChanged;
	}

	/// <summary>
	/// Mirrors are shown only at quality level 3, and the handler acts only while a GameController
	/// instance exists.
	/// </summary>
	void qualityChanged (int level)
	{
		if (GameController.instance != null)
		{
			SetMirrors (level == 3);
		}
	}

	/// <summary>
	/// Readies a freshly spawned car. carTransform, lanePositions, the sound setup and the gear
	/// table must be in place before the update loop and SetRider use them.
	/// </summary>
	private void prepareForGame()
	{
		inGame = true;
		carTransform = transform;
 
		hasExtraLife = carData.hasExtraLife;
		lanePositions = TrafficController.instance.lanePositions;
		startLaneIndex = DataController.instance.trafficDirRight ? 2 : 1;
		xRotationFactor = carData.xRotationFactor;
		currentStrafeSpeed = carData.upgradedHandling;
		soundController = SoundController.instance;
		// halfWidth must already be set; an opponent with halfWidth 0 gets the full roadWidth.
		availableRoadWidth = roadWidth - halfWidth;
		soundController.setCarEngineSound(carData.engineSoundID, transform);
		soundController.startCarEngineSound();
		soundController.fadeInCarEngineVolume();
		renderers = GetComponentsInChildren<MeshRenderer> ();
		// Sized maxEngineGear + 2 so speedAtGears[currentGear + 1] is valid even in top gear.
		speedAtGears = new float[cachedCarData.maxEngineGear + 2];

		if (cachedCarData.maxEngineGear > 1)
		{
			// Equal steps from 0 to max speed. For example, max 200 with 4 gears gives a step of
			// 200 / 5 = 40, so the table is [0, 40, 80, 120, 160, 200].
			for (int i = 0; i < speedAtGears.Length; i++)
			{
				speedAtGears [i] = i * (cachedCarData.upgradedMaxSpeed / (cachedCarData.maxEngineGear + 1));
			}
		}
		else
		{
			// With one gear the table is [0, 20, max]: the car starts at 20 and never shifts.
			speedAtGears [1] = 20;
			speedAtGears [2] = cachedCarData.upgradedMaxSpeed;
		}

		// The car starts every run at gear 1's entry speed, for example 40 in the 4-gear table.
		baseSpeed = speedAtGears [1];
		currentSpeed = baseSpeed;

		muzzleParticleSystems = new ParticleSystem[muzzleContainers.Length];
		exhaustControllers = new ExhaustController[muzzleContainers.Length];

		// Both effects sit at the container's origin with no local rotation, so they fire along
		// the container's own axes.
		for (int i = 0; i < muzzleContainers.Length; i++)
		{
			GameObject muzzleObject = Instantiate(Resources.Load ("Effects/muzzle") as GameObject) as GameObject;
			muzzleObject.transform.SetParent (muzzleContainers [i]);
			muzzleObject.transform.localPosition = Vector3.zero;
			muzzleObject.transform.localRotation = Quaternion.identity;

			muzzleParticleSystems [i] = muzzleObject.GetComponent<ParticleSystem> ();

			GameObject exhaustObject = Instantiate(Resources.Load ("Effects/exhaust") as GameObject) as GameObject;
			exhaustObject.transform.SetParent (muzzleContainers [i]);
			exhaustObject.transform.localPosition = Vector3.zero;
			exhaustObject.transform.localRotation = Quaternion.identity;

			exhaustControllers [i] = exhaustObject.GetComponent<ExhaustController> ();
		}

		// Headlight is on only for night weather; mirrors follow the same quality-3 rule as
		// qualityChanged.
		SetLights (ApplicationController.currentWeatherType == WeatherType.Night);
		SetMirrors (DataController.instance.qualityLevel == 3);

		SetRider ();
	}

	public void SetLights (bool state)
	{
		if (headlight != null)
		{
			headlight.GetComponent<Light> ().enabled = state;
		}
	}

	public void SetMirrors (bool state)
	{
		if (mirrors != null)
		{
			mirrors.SetActive (state);
		}
	}

	/// <summary>
	/// Spawns the rider under bodyTransform and points its BipedIK solvers at named children. Spine
	/// and look targets hang off the car root, hand targets off steeringTransform and foot targets
	/// off bodyTransform. The RiderController gets the same pivots plus a back reference to this
	/// car.
	/// </summary>
	public RiderController SetRider ()
	{
		GameObject riderObject = Instantiate(Resources.Load ("Driver/" + carData.rider)) as GameObject;
		riderObject.transform.SetParent (bodyTransform);
		riderObject.transform.localScale = Vector3.one;
		riderObject.transform.localPosition = Vector3.zero;
		riderObject.transform.localRotation = Quaternion.identity;

		BipedIK bipedIK = riderObject.GetComponent<BipedIK>();
		bipedIK.solvers.spine.target = carTransform.FindChild ("spineIK");
		// The spine follows its target at only 0.3 weight, while hands, feet and head use full
		// weight.
		bipedIK.solvers.spine.SetIKPositionWeight (0.3f);
		bipedIK.solvers.spine.tolerance = 0.5f;
		bipedIK.solvers.spine.useRotationLimits = true;

		bipedIK.solvers.rightHand.target = steeringTransform.FindChild ("rightHandIK");
		bipedIK.solvers.rightHand.SetIKPositionWeight (1.0f);
		bipedIK.solvers.rightHand.SetIKRotationWeight (1.0f);
		bipedIK.solvers.rightHand.bendModifierWeight = 0.5f;
		// Arms bend using the arm bend modifier; feet further down use the target's orientation
		// instead.
		bipedIK.solvers.rightHand.bendModifier = IKSolverLimb.BendModifier.Arm;

		bipedIK.solvers.leftHand.target = steeringTransform.FindChild ("leftHandIK");
		bipedIK.solvers.leftHand.SetIKPositionWeight (1.0f);
		bipedIK.solvers.leftHand.SetIKRotationWeight (1.0f);
		bipedIK.solvers.leftHand.bendModifierWeight = 0.5f;
		bipedIK.solvers.leftHand.bendModifier = IKSolverLimb.BendModifier.Arm;

		bipedIK.solvers.lookAt.target = carTransform.FindChild ("lookIK");
		bipedIK.solvers.lookAt.SetIKPositionWeight (1.0f);
		bipedIK.solvers.lookAt.bodyWeight = 0.1f;
		bipedIK.solvers.lookAt.headWeight = 1.0f;
		bipedIK.solvers.lookAt.eyesWeight = 0.5f;

		bipedIK.solvers.rightFoot.target = bodyTransform.FindChild ("rightFootIK");
		bipedIK.solvers.rightFoot.SetIKPositionWeight (1.0f);
		bipedIK.solvers.rightFoot.SetIKRotationWeight (1.0f);
		bipedIK.solvers.rightFoot.bendModifierWeight = 0.5f;
		bipedIK.solvers.rightFoot.bendModifier = IKSolverLimb.BendModifier.Target;

		bipedIK.solvers.leftFoot.target = bodyTransform.FindChild ("leftFootIK");
		bipedIK.solvers.leftFoot.SetIKPositionWeight (1.0f);
		bipedIK.solvers.leftFoot.SetIKRotationWeight (1.0f);
		bipedIK.solvers.leftFoot.bendModifierWeight = 0.5f;
		bipedIK.solvers.leftFoot.bendModifier = IKSolverLimb.BendModifier.Target;

		riderController = riderObject.GetComponent<RiderController>();
		riderController.carController = this;
		riderController.pelvisPivot = bodyTransform.FindChild ("pelvisPos");
		riderController.spinePivot = carTransform.FindChild ("spineIK");
		riderController.leftFootPivot = bodyTransform.FindChild ("leftFootIK");
		riderController.rightFootPivot = bodyTransform.FindChild ("rightFootIK");
		riderController.lookatPivot = carTransform.FindChild ("lookIK");
		riderController.camPivot = camPivot;

		return riderController;
	}

	/// <summary>
	/// exhaustControllers holds entries only after prepareForGame, so earlier calls loop over
	/// nothing.
	/// </summary>
	public void turnExhaustOn()
	{
		foreach (var exhaustController in exhaustControllers)
		{
			exhaustController.TurnOn ();
		}
	}

	public void turnExhaustOff()
	{
		foreach (var exhaustController in exhaustControllers)
		{
			exhaustController.TurnOff ();
		}
	}

	public void turnStopsOn()
	{
		if (inGame)
		{
			stoplight.SetActive (true);
		}
	}

	public void turnStopsOff()
	{
		if (inGame)
		{
			stoplight.SetActive (false);
		}
	}

	/// <summary>
	/// Called while contact with an AI lasts. Side contact blocks strafing toward the AI and bleeds
	/// speed. Front contact in INGAME or SCENARIO, unless CRASHED or BLINKING, restarts the 0.5 s
	/// SMALL_HIT window, caps speed and pushes the car back.
	/// </summary>
	public void AIColliderStay (CollisionType collisionType, AIController aiController)
	{
		if (collisionType == CollisionType.RIGHT)
		{
			handleRightSideHit ();
		}
		else if (collisionType == CollisionType.LEFT)
		{
			handleLeftSideHit ();
		}
		else if (collisionType == CollisionType.FRONT && (GameController.gameStatus == GameStatus.INGAME || GameController.gameStatus == GameStatus.SCENARIO))
		{
			if (carStatus != CarStatus.CRASHED && carStatus != CarStatus.BLINKING) {
				StartCoroutine (handleFrontSideHit ());
				// Speed is capped one below the AI's and floored at 0; for example, player 90 and
				// AI 60 give 59.
				currentSpeed = Mathf.Max (0.0f, Mathf.Min (currentSpeed, aiController.speed - 1.0f));

				Vector3 pos = carTransform.position;
				// Keeps the front bumper behind the AI's rear. For example, AI at z 100 with both
				// half lengths 2 limits z to 96.
				pos.z = Mathf.Min (pos.z, aiController.aiTransform.position.z - aiController.halfLength - halfLength);
				carTransform.position = pos;
			}
  		}
	}

	/// <summary>
	/// Restores strafing. It clears SMALL_HIT only, leaving CRASHED and BLINKING as they are.
	/// </summary>
	public void AIColliderExit ()
	{
		currentStrafeSpeed = carData.upgradedHandling;

		if (carStatus == CarStatus.SMALL_HIT)
		{
			carStatus = CarStatus.NORMAL;
		}
  	}

	/// <summary>
	/// Sorts a new contact into a crash or a scrape. A crash happens against oncoming traffic,
	/// against police, or when the closing speed reaches the threshold on an uncrashed AI.
	/// Otherwise the side of contact picks a scrape branch, where the player keeps moving and the
	/// AI may be knocked aside.
	/// </summary>
	public void AIColliderEnter (CollisionType collisionType, AIController aiController)
	{
		float aiSpeed = aiController.speed;
		float currentInRelevanceToAI = currentSpeed - aiSpeed;

		// Threshold shrinks as the player speeds up: at speed 100 it is 30, at 180 it is 6, and
		// from about 197 up it stays at 1.
		float currentDeltaInRelevanceToAI = Mathf.Clamp ((200 - currentSpeed) * 0.3f, 1.0f, 30.0f);

		bool isAIGoingSameDir = aiController.isSameDirection;

		// Only a car in NORMAL status reacts, and only while INGAME, STARTING or SCENARIO.
		if (carStatus != CarStatus.NORMAL || (GameController.gameStatus != GameStatus.INGAME && GameController.gameStatus != GameStatus.STARTING && GameController.gameStatus != GameStatus.SCENARIO)) {
			return;
		}

		// && binds tighter than ||. For example, player 120 behind a same-direction AI at 100
		// gives closing speed 20 against threshold 24, so there is no crash and a scrape branch
		// runs.
		if (!isAIGoingSameDir || (currentInRelevanceToAI >= currentDeltaInRelevanceToAI && !aiController.isCrashed || aiController.type == AIType.POLICE)) {
			if (GameController.gameStatus != GameStatus.SCENARIO) {
				// Outside scenarios GameController records the crash; inside a scenario the car is
				// marked CRASHED here and the scenario ends at its position.
				GameController.instance.recordCrash (collisionType, aiController, true);

				GameController.instance.playerMadeCrash (collisionType);

				if (collisionType == CollisionType.RIGHT) {
					GameController.instance.playCrashParticleAtPos (transform.position + halfWidth * Vector3.right, true);
				} else if (collisionType == CollisionType.LEFT) {
					GameController.instance.playCrashParticleAtPos (transform.position - halfWidth * Vector3.right, true);
				} else {
					GameController.instance.playCrashParticleAtPos (transform.position + halfLength * Vector3.forward, true);
				}

				// Broken glass side follows whether the AI is left of the car's centre.
				if (aiController.aiTransform.position.x < carTransform.position.x) {
					InGameController.instance.displayBrokenGlass (true);
				} else {
					InGameController.instance.displayBrokenGlass (false);
				}
			} else {
				carStatus = CarStatus.CRASHED;
				ScenarioController.instance.endScenario (carTransform.position);
			}

			CameraController.instance.shakeCamera (currentSpeed);

			soundController.playFromPool (AudioType.CRASH);

			// The player takes the AI's speed. An oncoming AI makes it negative, so the car moves
			// backward; UpdatePlayer's crash branch decays only positive speeds.
			if (aiController.isSameDirection) {
				currentSpeed = aiSpeed;
			} else {
				currentSpeed = -aiSpeed;
			}

			soundController.fadeOutCarEngineVolume ();

			// In Racing, SPORT AIs are never knocked out by the player.
			if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT) {
				aiController.isCrashed = true;
				aiController.switchStops (true);
			}
		} else if (currentInRelevanceToAI < currentDeltaInRelevanceToAI && collisionType == CollisionType.RIGHT) {
			if (!aiController.isCrashed) {
				CameraController.instance.shakeCamera (currentSpeed);

				soundController.playFromPool (aiController.hornType);
				soundController.playFromPool (AudioType.HIT);

				if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT) {
					if (GameController.gameStatus != GameStatus.SCENARIO) {
						GameController.instance.recordCrash (collisionType, aiController, false);
					}

					aiController.isCrashed = true;
					aiController.yRotation = 1;
					aiController.switchStops (true);
				}
			}
  		} else if (currentInRelevanceToAI < currentDeltaInRelevanceToAI && collisionType == CollisionType.LEFT) {
			if (!aiController.isCrashed) {
				soundController.playFromPool (aiController.hornType);
				soundController.playFromPool (AudioType.HIT);

				CameraController.instance.shakeCamera (currentSpeed);

				if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT) {
					if (GameController.gameStatus != GameStatus.SCENARIO) {
						GameController.instance.recordCrash (collisionType, aiController, false);
					}

					aiController.isCrashed = true;
					aiController.yRotation = -1;
					aiController.switchStops (true);
				}
			}
 		} else if (currentInRelevanceToAI < currentDeltaInRelevanceToAI && collisionType == CollisionType.FRONT) {
			carStatus = CarStatus.SMALL_HIT;

			Vector3 position = carTransform.position;
			position.z = Mathf.Min (position.z, aiController.aiTransform.position.z - aiController.halfLength - halfLength);
			carTransform.position = position;

			if (!aiController.isCrashed) {
				// Loses half the closing speed below the AI's speed; for example, player 70 and AI
				// 60 give min(70, 60 - 5) = 55.
				currentSpeed = Mathf.Max (0.0f, Mathf.Min (currentSpeed, aiController.speed - (currentSpeed - aiController.speed) * 0.5f));

				CameraController.instance.shakeCamera (currentSpeed);

				soundController.playFromPool (aiController.hornType);
				soundController.playFromPool (AudioType.HIT);

				if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT) {
					if (GameController.gameStatus != GameStatus.SCENARIO) {
						GameController.instance.recordCrash (collisionType, aiController, false);
					}

					aiController.isCrashed = true;
					aiController.switchStops (true);

					float delta = carTransform.position.x - aiController.transform.position.x;

					// Within 1 unit of the AI's centre, the AI spins straight; beyond that, it
					// turns toward the side away from the player.
					if (delta > 1.0f) {
						aiController.yRotation = 1;
					} else if (delta >= -1.0f) {
						aiController.yRotation = 0;
					} else {
						aiController.yRotation = -1;
					}
				}
			}
		} else if (currentInRelevanceToAI < currentDeltaInRelevanceToAI && collisionType == CollisionType.BACK) {
			carStatus = CarStatus.SMALL_HIT;

			if (!aiController.isCrashed) {
				CameraController.instance.shakeCamera (currentSpeed);

				soundController.playFromPool (aiController.hornType);
				soundController.playFromPool (AudioType.HIT);

				if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT) {
					if (GameController.gameStatus != GameStatus.SCENARIO) {
						GameController.instance.recordCrash (collisionType, aiController, false);
					}
					aiController.speed = Mathf.Max(0, currentSpeed - 2);
					aiController.isCrashed = true;
					aiController.switchStops (true);

					float delta = carTransform.position.x - aiController.transform.position.x;

					if (delta > 1.0f) {
						aiController.yRotation = 1;
					} else if (delta < -1.0f) {
						aiController.yRotation = -1;
					} else {
						aiController.yRotation = 0;
					}
				}
			}
		}
 	}

	/// <summary>
	/// Positive steering moves right, so strafing stays allowed only when steering left, away from
	/// the AI on the right. In INGAME, speed drops 1.3 per second of contact.
	/// </summary>
	private void handleRightSideHit ()
	{
		if (InputController.steeringAngle < 0)
		{
			currentStrafeSpeed = carData.upgradedHandling;
		}
		else
		{
			currentStrafeSpeed = 0;
		}

		if (GameController.gameStatus == GameStatus.INGAME)
		{
			currentSpeed -= 1.3f * Time.deltaTime;
		}
	}

	/// <summary>
	/// Mirror of handleRightSideHit: strafing continues only when steering right, away from an AI
	/// on the left.
	/// </summary>
	private void handleLeftSideHit ()
	{
		if (InputController.steeringAngle > 0)
		{
			currentStrafeSpeed = carData.upgradedHandling;
		}
		else
		{
			currentStrafeSpeed = 0;
		}

		if (GameController.gameStatus == GameStatus.INGAME)
		{
			currentSpeed -= 1.3f * Time.deltaTime;
		}
	}
 
	/// <summary>
	/// Holds SMALL_HIT for 0.5 s, then reverts to NORMAL only if nothing changed the status in
	/// between.
	/// </summary>
	private IEnumerator handleFrontSideHit ()
	{
		carStatus = CarStatus.SMALL_HIT;

		yield return new WaitForSeconds (0.5f);

		if (carStatus == CarStatus.SMALL_HIT)
		{
			carStatus = CarStatus.NORMAL;
		}
	}

	/// <summary>
	/// Moves the car to the start lane at ground level. z is kept unless resetZ is set.
	/// </summary>
	public void realignPosition(bool resetZ = false)
	{
		carTransform.position = new Vector3 (lanePositions[startLaneIndex], 0, resetZ ? 0 : carTransform.position.z);
	}

	/// <summary>
	/// Respawn after a crash without restarting the run: z is kept, blinking begins, and speed,
	/// strafing and gear return to their starting values.
	/// </summary>
	public void realignCar()
	{
		makeInvulnerable ();

		realignPosition ();

		currentSpeed = baseSpeed;
		currentStrafeSpeed = carData.upgradedHandling;

		currentGear = 1;

		TrafficController.instance.resetAllPoliceAIs ();
		CameraController.instance.resetCamera ();

		soundController.startCarEngineSound ();
	}

	/// <summary>
	/// Full reset for a new run. Coroutines and invokes are stopped first so a pending status
	/// change cannot land after the reset. Renderers are shown again except the named light
	/// objects, which keep their state.
	/// </summary>
	public void resetCar()
	{
		StopAllCoroutines ();
		CancelInvoke ();

		for (int i = renderers.Length, j = 0; j < i; j++)
		{
			if (renderers[j].gameObject.name != "light_ground" && renderers[j].gameObject.name != "far_lights" && renderers[j].gameObject.name != "stop_left" && renderers[j].gameObject.name != "stop_right" && renderers[j].gameObject.name != "stop_middle")
			{
				renderers[j].enabled = true;
			}
		}

		turnStopsOff();

		realignPosition (true);

		currentSpeed = baseSpeed;
		currentStrafeSpeed = carData.upgradedHandling;

		hasExtraLife = carData.hasExtraLife;

		currentLaneIndex = startLaneIndex;
		currentGear = 1;
		steeringAngle = 0;
		currentBlinkDuration = 0;
		totalBlinkDuration = 0;
		totalDistance = 0;
		totalGasDuration = 0;
		frontLifting = false;
		frontLiftDowning = false;
		frontLifted = false;

		carStatus = CarStatus.NORMAL;

		CameraController.instance.resetCamera ();
	}

	/// <summary>
	/// BLINKING makes AIColliderEnter ignore new hits and AIColliderStay skip front hits until
	/// makeVulnerable runs.
	/// </summary>
	private void makeInvulnerable()
	{
		carStatus = CarStatus.BLINKING;
		turnStopsOff ();
	}

	public void stopCar ()
	{
		currentSpeed = 0;
		currentStrafeSpeed = 0;

		soundController.fadeOutCarEngineVolume ();
	}

	/// <summary>
	/// Ends the blink: renderers are shown again apart from the named lights, stop lights are
	/// turned on and the status returns to NORMAL.
	/// </summary>
	private void makeVulnerable()
	{
		for (int i = renderers.Length, j = 0; j < i; j++)
		{
			if (renderers[j].gameObject.name != "light_ground" && renderers[j].gameObject.name != "far_lights" && renderers[j].gameObject.name != "stop_left" && renderers[j].gameObject.name != "stop_right" && renderers[j].gameObject.name != "stop_middle")
			{
				renderers[j].enabled = true;
			}
		}

		turnStopsOn ();
	  
		currentBlinkDuration = 0;
		totalBlinkDuration = 0;

		CameraController.instance.resetCamera ();

		carStatus = CarStatus.NORMAL;
	}

	/// <summary>
	/// frontLiftDuration is not reset, so a lift started mid-lowering continues from the current
	/// value.
	/// </summary>
	public void frontLift()
	{
		frontLifting = true;
		frontLiftDowning = false;
		frontLifted = false;
	}

	public void frontLiftDown()
	{
		frontLifting = false;
		frontLiftDowning = true;
		frontLifted = false;
	}

	/// <summary>
	/// Does nothing outside the in-game menu state or while paused.
	/// </summary>
	void Update ()
	{
		if (MenuController.menuState != MenuState.INGAME || GameController.gameStatus == GameStatus.PAUSED)
		{
			return;
		}

		if (carType == CarType.PLAYER)
		{
			UpdatePlayer ();
		}
		else
		{
			UpdateOpponent ();
		}

	}

	/// <summary>
	/// Pair of received samples around gameTime; UpdateOpponent interpolates between them.
	/// </summary>
	private CarPositionData nextCarPositionData;
	private CarPositionData previousCarPositionData;

	/// <summary>
	/// Plays back the opponent from received samples. A crash coasts and decays at 100 per second.
	/// Otherwise it blinks like the player without the rider, advances the sample pair,
	/// interpolates position, then derives speed, rotation, stop lights and opacity.
	/// </summary>
	void UpdateOpponent ()
	{
		if (carStatus == CarStatus.CRASHED)
		{
			carTransform.Translate (new Vector3 (0, 0, currentSpeed) * Time.deltaTime * speedFactor);
			currentSpeed = Mathf.Max(currentSpeed - Time.deltaTime * 100, 0);
			return;
		}

		if (carStatus == CarStatus.BLINKING)
		{
			if (currentBlinkDuration > singleblinkDuration)
			{
				for (int i = renderers.Length, j = 0; j < i; j++)
				{
					if (renderers[j].gameObject.name != "light_ground" && renderers[j].gameObject.name != "far_lights" && renderers[j].gameObject.name != "stop_left" && renderers[j].gameObject.name != "stop_right" && renderers[j].gameObject.name != "stop_middle")
					{
						renderers[j].enabled = !renderers[j].enabled;
					}
				}

				currentBlinkDuration = 0;
			}

			currentBlinkDuration += Time.deltaTime;
			totalBlinkDuration += Time.deltaTime;

			if (totalBlinkDuration >= invulnerableDuration)
			{
				makeVulnerable ();
			}
		}

		// Advances until next is at or after gameTime. With samples at 1.0, 1.1 and 1.2 and
		// gameTime 1.15, the loop ends with previous at 1.1 and next at 1.2.
		while (MultiplayerConnection.GameData.MultiplayerData.HasPositionDataLeft && (nextCarPositionData == null || nextCarPositionData.Time < GameController.gameTime))
		{
			if (nextCarPositionData != null)
			{
				previousCarPositionData = nextCarPositionData.Clone ();
			}

			nextCarPositionData = MultiplayerConnection.GameData.MultiplayerData.GetNextOppponentPosition ();
		}

		// No bracketing pair yet, or the first sample carries a negative time: the car stays where
		// it is.
		if (previousCarPositionData == null || previousCarPositionData.Time < 0)
		{
			return;
		}

		Vector3 oldPosition = carTransform.position;
		// Mathf.Lerp clamps t to 0..1, so once the samples run out the car holds at the newest
		// one. Here t = (1.15 - 1.1) / 0.1 = 0.5.
		carTransform.position = new Vector3 (Mathf.Lerp (previousCarPositionData.PosX, nextCarPositionData.PosX, (GameController.gameTime - previousCarPositionData.Time) / (nextCarPositionData.Time - previousCarPositionData.Time)), 0, Mathf.Lerp (previousCarPositionData.PosZ, nextCarPositionData.PosZ, (GameController.gameTime - previousCarPositionData.Time) / (nextCarPositionData.Time - previousCarPositionData.Time)));

		// Speed is recovered from this frame's z step, undoing the speedFactor scaling the
		// player's movement uses.
		currentSpeed = (carTransform.position.z - oldPosition.z) / Time.deltaTime / speedFactor;

		// Pitch comes from the sample; yaw and roll come from sideways velocity divided by 1.5 and
		// 2.
		Quaternion playerAngle = Quaternion.Euler(nextCarPositionData.RotationX, (carTransform.position.x - oldPosition.x) / Time.deltaTime / 1.5f, (carTransform.position.x - oldPosition.x) / Time.deltaTime / 2);

		// With a zero deltaTime the divisions above can give NaN, so the rotation is skipped.
		if (float.IsNaN (playerAngle.x))
		{
			return;
		}

		carTransform.rotation = Quaternion.Slerp (transform.rotation, playerAngle, Time.deltaTime * 10);

		// Stop lights follow the sampled pitch: on for angles strictly between 0 and 180 degrees.
		if (nextCarPositionData.RotationX > 0 && nextCarPositionData.RotationX < 180)
		{
			turnStopsOn ();
		}
		else
		{
			turnStopsOff ();
		}

		var playerDistance = Vector3.Distance (carTransform.position, GameController.carController.carTransform.position);
		// Opacity grows with distance to the player: 0.3 at 6.4 units or closer, 0.5 at 8, and 1
		// from 12 up.
		float opacity = Mathf.Clamp ((playerDistance - 4.0f) / 8.0f, 0.3f, 1.0f);
		SetOpacity (opacity);

		GameController.opponentScore = nextCarPositionData.Score;
	}

	/// <summary>
	/// Player physics for one frame, in order: input to speed, cruise slowdown, gear shifts and
	/// RPM, smoothed acceleration and front lift, body and steering visuals, forward and sideways
	/// movement, then lane, wrap and road checks, sound and stats.
	/// </summary>
	void UpdatePlayer ()
	{
		float previousSpeed = currentSpeed;
		bool isNormalCurving = false;

		// Crashed, or finished in multiplayer: the body is levelled and the car coasts, with
		// positive speed decaying 200 per second.
		if (carStatus == CarStatus.CRASHED || (ApplicationController.currentGameType == GameType.Multiplayer && MultiplayerConnection.GameData.SelfFinished)) {
			totalGasDuration = 0;
			bodyTransform.localEulerAngles = Vector3.zero;
			carTransform.Translate (new Vector3 (0, 0, currentSpeed) * Time.deltaTime * speedFactor);

			if (currentSpeed > 0) {
				currentSpeed = Mathf.Max (currentSpeed - Time.deltaTime * 200, 0);
			}

			recordData ();
			return;
		}

		if (GameController.gameStatus == GameStatus.INGAME || GameController.gameStatus == GameStatus.SCENARIO) {
			steeringAngle = InputController.steeringAngle;

			// At a full lift (duration 1) steering is cut to a quarter.
			if (frontLifting || frontLifted || frontLiftDowning) {
				steeringAngle *= (1 - frontLiftDuration * 0.75f);
			}

			if (InputController.isBrakePressed) {
				totalGasDuration = 0;
				// Speed cannot fall below baseSpeed by braking unless SMALL_HIT, so a front hit
				// can brake lower.
				currentSpeed = currentSpeed - cachedCarData.upgradedBraking * Time.deltaTime;

				if (carStatus != CarStatus.SMALL_HIT) {
					currentSpeed = Mathf.Max (currentSpeed, baseSpeed);
				}

				turnStopsOn ();
			} else if (InputController.isGasPressed || GameController.isNitroDown) {
				totalGasDuration += Time.deltaTime;
				maxGasDuration = Mathf.Max (maxGasDuration, totalGasDuration);

				float nitroBonus = GameController.isNitroActive ? 4.0f : 1.0f;

				// Above gear 2 with steering past 0.3, acceleration is halved.
				if (currentGear > 2 && Mathf.Abs (steeringAngle) > 0.3f) {
					isNormalCurving = true;
				}

				if (!isChangingGear) {
					turnStopsOff ();

					if (cachedCarData.maxEngineGear == 1) {
						// Acceleration cancels out here, giving (max - v + 20) / 3.5 per second;
						// for example, max 150 at v 100 gains 20 per second.
						currentSpeed += Time.deltaTime * ((cachedCarData.upgradedAcceleration / 3.5f) * ((cachedCarData.upgradedMaxSpeed - currentSpeed + 20) / cachedCarData.upgradedAcceleration)) * nitroBonus;
					} else if (currentGear == 1) {
						currentSpeed = currentSpeed + Time.deltaTime * cachedCarData.upgradedAcceleration * nitroBonus;
					} else if (currentGear > 1) {
						if (isNormalCurving) {
							// currentGear / 2 is integer division, so the divisor is 3 in gear 2,
							// 4 in gear 3 and 6 in gear 4.
							currentSpeed += Time.deltaTime * (cachedCarData.upgradedAcceleration / (currentGear + currentGear / 2)) * 0.5f * nitroBonus;
						} else {
							currentSpeed += Time.deltaTime * (cachedCarData.upgradedAcceleration / (currentGear + currentGear / 2)) * nitroBonus;
						}
					}

					if (!GameController.isNitroActive) {
						// Crossing max speed clamps to it. Already above max, for example after
						// nitro, holds the previous speed so gas adds nothing. With nitro the cap
						// is max + 50.
						if (previousSpeed <= cachedCarData.upgradedMaxSpeed && currentSpeed > cachedCarData.upgradedMaxSpeed) {
							currentSpeed = cachedCarData.upgradedMaxSpeed;
						}
						else if (previousSpeed > cachedCarData.upgradedMaxSpeed) {
							currentSpeed = previousSpeed;
						}
					}
					else {
						currentSpeed = Mathf.Min(currentSpeed, cachedCarData.upgradedMaxSpeed + 50);
					}
				}
			} else {
				totalGasDuration = 0;
				turnStopsOff ();
			}
		}

		// Cruise slowdown of 5 per second above baseSpeed, paused during a gear change.
		if (currentSpeed > baseSpeed && !isChangingGear) {
			currentSpeed -= 5.0f * Time.deltaTime;
		}

		// Upshift once past the next entry speed; in the 4-gear table, 81 in gear 1 passes 80 and
		// moves to gear 2. The target RPM is taken after the gear changes.
		if (currentSpeed > speedAtGears [currentGear + 1]) {
			if (currentGear < cachedCarData.maxEngineGear) {
				currentGear++;

				StartCoroutine (GearUp (rpmForSpeed ()));
				playMuzzle ();
			}
		}

		// Downshift 20 below the gear's entry speed, for example below 60 in gear 2 whose entry is
		// 80. The 20 gap stops rapid back-and-forth shifting.
		if (currentSpeed < speedAtGears [currentGear] - 20) {
			if (currentGear > 1) {
				currentGear--;
			}

			StartCoroutine (GearDown (rpmForSpeed ()));
			playMuzzle ();
		}

		if (!isChangingGear) {
			currentRPM = rpmForSpeed ();
		}

		// Speed change per second divided by 100, clamped to ±1 and smoothed; gaining 30 per
		// second tends to 0.3.
		acceleration = Mathf.Lerp (acceleration, Mathf.Clamp ((currentSpeed - previousSpeed) / (Time.deltaTime * 100), -1, 1), Time.deltaTime * 5);

		if (frontLifting) {
			frontLiftDuration += Time.deltaTime;
			frontLiftAngle = frontLiftCurve.Evaluate (frontLiftDuration);
			
			if (frontLiftDuration >= 1) {
				frontLifting = false;
				frontLifted = true;
				frontLiftDuration = 1;
			}
		} else if (frontLiftDowning) {
			frontLiftDuration -= Time.deltaTime * 1.3f;
			frontLiftAngle = frontLiftDownCurve.Evaluate (frontLiftDuration);
			
			if (frontLiftDuration <= 0) {
				frontLiftDowning = false;
				frontLiftDuration = 0;
			}
		} else if (!frontLifted) {
			// Without a manual lift, the nose rises by acceleration above 0.3 and dips at a fifth
			// of the amount below -0.3. For example, 0.5 gives 0.2, which is 5 degrees on
			// pivotOrbit.
			float targetLiftAngle = 0;
			
			if (acceleration > 0.3f) {
				targetLiftAngle = acceleration - 0.3f;
			} else if (acceleration < -0.3f) {
				targetLiftAngle = (acceleration + 0.3f) * 0.2f;
			}
			
			frontLiftAngle = Mathf.Lerp (frontLiftAngle, targetLiftAngle, Time.deltaTime * 10);
		}

		pivotOrbit.localRotation = Quaternion.Lerp (pivotOrbit.localRotation, Quaternion.Euler (frontLiftAngle * 25, 0, 0), Time.deltaTime * 30);

		// Steering yaw per unit input is 15 degrees up to speed 50 and shrinks to 5 from speed 150
		// on; roll scales between half and full over the same range.
		yRotationAngle = steeringAngle * Mathf.Clamp (150 / currentSpeed, 1.0f, 3) * 5;
		zRotationAngle = -steeringAngle * xRotationFactor * Mathf.Clamp (currentSpeed / 150, 0.5f, 1.0f);

		targetRotation = Quaternion.Euler (frontLiftAngle * -35, 0, zRotationAngle);
		bodyTransform.localRotation = Quaternion.Lerp (bodyTransform.localRotation, targetRotation, Time.deltaTime * 10);
		// The body slides 0.01 units per degree of roll and the shadow 0.0075, so the lean reads
		// sideways.
		bodyTransform.localPosition = Vector3.Lerp (bodyTransform.localPosition, new Vector3 (zRotationAngle * 0.01f, bodyTransform.localPosition.y, bodyTransform.localPosition.z), Time.deltaTime * 10);
		shadowGameTransform.localPosition = Vector3.Lerp (shadowGameTransform.localPosition, new Vector3 (zRotationAngle * 0.0075f,  0.01f, shadowGameTransform.localPosition.z), Time.deltaTime * 10);

		steeringTransform.localRotation = Quaternion.Euler (steeringTransform.localEulerAngles.x, yRotationAngle, steeringTransform.localEulerAngles.z);

		Vector3 trajectory;
		trajectory = new Vector3();
		// The double negative adds steering; steering 1 with strafe speed 20 moves 2 units per
		// second sideways.
		trajectory.x = carTransform.position.x - -steeringAngle * currentStrafeSpeed * 0.1f * Time.deltaTime;
		trajectory.z = carTransform.position.z + currentSpeed * speedFactor * Time.deltaTime;

		Vector3 direction = (trajectory - carTransform.position).normalized;
		carTransform.position = trajectory;

		// Adding forward to the unit direction keeps heading within 45 degrees of straight and
		// stays valid when the car has not moved.
		Quaternion newRotation = Quaternion.LookRotation(direction + Vector3.forward);
		carTransform.rotation = Quaternion.Slerp (carTransform.rotation, newRotation, Time.deltaTime * 5);

		setDrivingDinamics ();

		// Runs after the lane and wrap checks, so a wrapped position is clamped to the road too.
		checkRoadCollission ();

		if (MenuController.menuState == MenuState.INGAME) {
			soundController.setCarEngineSoundPitch (currentRPM / maxRPM, currentGear, !isNormalCurving && previousSpeed < currentSpeed);
			soundController.setWindSoundVolume (Mathf.Clamp (currentSpeed / 150 - 0.5f, 0f, 0.5f));

			setDrivingValues ();

			recordData ();
		}
	}

	/// <summary>
	/// Per-frame stats: seconds at 100 or more, seconds lifting, wrong-lane time in two-way
	/// missions, and score.
	/// </summary>
	private void setDrivingValues ()
	{
		if (currentSpeed >= 100)
		{
			GameController.finalHighspeedDuration += Time.deltaTime;
		}

		if (frontLifting)
		{
			GameController.finalFrontliftDuration += Time.deltaTime;
		}

		// Wrong side means more than 0.5 units across x = 0, on the side set by trafficDirRight.
		if (ApplicationController.currentGameType == GameType.Missions && ApplicationController.currentLaneType == LaneType.Twoway)
		{
			bool isWrongLane = false;

			if (DataController.instance.trafficDirRight)
			{
				if (carTransform.position.x < -0.5f)
				{
					isWrongLane = true;
				}
			}

			if (!DataController.instance.trafficDirRight)
			{
				if (carTransform.position.x > 0.50f)
				{
					isWrongLane = true;
				}
			}
  
			if (isWrongLane)
			{
				GameController.currentOppositeLaneDuration += Time.deltaTime;
				GameController.finalWrongLaneDuration += Time.deltaTime;
			}
			else
			{
				GameController.currentOppositeLaneDuration = 0;
			}
		}

		if (currentSpeed > 60)
		{
			// Score grows with the cube of speed once above 60. It is added once per frame: at 100
			// each frame adds 0.1 times timeScale.
			GameController.selfScore += (currentSpeed * currentSpeed * currentSpeed * 0.0000001f * Time.timeScale);
		}
	}

	/// <summary>
	/// Spins the front tires, runs the blink timer with the rider, updates the lane index, and
	/// wraps the car back by one level length.
	/// </summary>
	private void setDrivingDinamics ()
	{
		for (int i = 0; i < 2; i++)
		{
			// Degrees this frame from distance over tire height; at speed 100 that is about 2,787
			// degrees per second.
			float wheelRotationAngle = currentSpeed * speedFactor * Time.deltaTime / originalTireHeight * 20;

			tires [i].Rotate (wheelRotationAngle, 0f, 0f);
		}

		if (carStatus == CarStatus.BLINKING)
		{
			if (currentBlinkDuration > singleblinkDuration)
			{
				for (int i = renderers.Length, j = 0; j < i; j++)
				{
					if (renderers [j].gameObject.name != "light_ground" && renderers [j].gameObject.name != "far_lights" && renderers [j].gameObject.name != "stop_left" && renderers [j].gameObject.name != "stop_right" && renderers [j].gameObject.name != "stop_middle")
					{
						renderers [j].enabled = !renderers [j].enabled;
					}
				}
				// The rider blinks together with the body renderers.
				riderController.ToggleRenderers ();

				currentBlinkDuration = 0;
			}

			currentBlinkDuration += Time.deltaTime;
			totalBlinkDuration += Time.deltaTime;

			if (totalBlinkDuration >= invulnerableDuration)
			{
				makeVulnerable ();
			}
		}
 
		// A lane matches within half the spacing of the first two lanes; the first match wins, and
		// an x outside every lane leaves the index unchanged.
		float tolerance = (lanePositions[1] - lanePositions[0]) * 0.5f;

		for (int i = 0; i < lanePositions.Length; i++)
		{
			if (carTransform.position.x > lanePositions[i] - tolerance)
			{
				if (carTransform.position.x < lanePositions[i] + tolerance)
				{
					currentLaneIndex = i;
					break;
				}
			}
		}

		float levelLength = LevelController.instance.levelLength;

		// Past levelLength + 20, the car and traffic shift back together so their gaps hold. For
		// example, level 500 at z 520 becomes 20, and totalDistance gains 500.
		if (carTransform.position.z >= levelLength + 20)
		{
			totalDistance += levelLength;

			carTransform.position = new Vector3(carTransform.position.x, carTransform.position.y, carTransform.position.z - levelLength);
			TrafficController.instance.moveTraffic (levelLength);

			// Finish line appears once the remaining race distance is shorter than one level,
			// except in Elimination races.
			if (ApplicationController.currentGameType == GameType.Racing && RacingController.instance.currentRace.raceMode != RaceMode.Elimination && RacingController.instance.currentRace.distance - totalDistance < levelLength)
			{
				GameController.instance.showFinishLine (RacingController.instance.currentRace.distance - totalDistance);
			}
		}
	}

	/// <summary>
	/// In recorded multiplayer games, appends five floats per 0.1 s in this order: game time, x, z,
	/// x rotation and score.
	/// </summary>
	public void recordData ()
	{
		if (ApplicationController.currentGameType == GameType.Multiplayer && GameController.isRecording && lastPositionSend < Time.time - 0.1f)
		{
			lastPositionSend = Time.time;
			GameController.multiplayerDataCar.Add (GameController.gameTime);
			GameController.multiplayerDataCar.Add (carTransform.position.x);
			GameController.multiplayerDataCar.Add (carTransform.position.z);
			GameController.multiplayerDataCar.Add (carTransform.eulerAngles.x);
			GameController.multiplayerDataCar.Add (GameController.selfScore);
		}
	}

	public Vector3 getPosition()
	{
		return carTransform.position;
	}

	public Transform getHeadPivot()
	{
		return headPivot.transform;
	}

	public Transform getCamPivot()
	{
		return camPivot;
	}

	/// <summary>
	/// Distance in thousands of units; 1500 travelled plus z 500 gives 2.
	/// </summary>
	public float getDistance()
	{
		return (totalDistance + carTransform.position.z) / 1000;
	}

	/// <summary>
	/// The dashboard is made active when the rider is hidden and inactive when shown.
	/// </summary>
	public void hideRider(bool hide = true)
	{
		riderController.HideRider (hide);

		if (dashboardTransform != null)
		{
			dashboardTransform.gameObject.SetActive (hide);
  		}
	}

	/// <summary>
	/// Footprint on the x/z plane, with x shifted by tan(roll) * 0.3 so the lean counts. For
	/// example, a 10 degree roll shifts about 0.05, and a roll read as 350 degrees gives a negative
	/// tangent for the other side.
	/// </summary>
	public Rect rect
	{
		get
		{
			float separation = Mathf.Tan(bodyTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad) * 0.3f;

			return new Rect(carTransform.position.x - halfWidth - separation, carTransform.position.z - halfLength, halfWidth * 2, halfLength * 2);
		}
	}

	/// <summary>
	/// Clamps the centre to ±availableRoadWidth, straightens the car and fires hitRoadSide once per
	/// contact. The latch re-arms only after the car is 0.2 units back inside on both sides.
	/// </summary>
	private void checkRoadCollission ()
	{
		if (!canHitRoadSide)
		{
			if (carTransform.position.x < availableRoadWidth - 0.2f)
			{
				if (carTransform.position.x > -availableRoadWidth + 0.2f)
				{
					canHitRoadSide = true;
				}
			}
		}

		if (carTransform.position.x > availableRoadWidth)
		{
			carTransform.position = new Vector3 (availableRoadWidth, carTransform.position.y, carTransform.position.z);

			carTransform.rotation = Quaternion.identity;

			if (canHitRoadSide)
			{
				canHitRoadSide = false;
				hitRoadSide (false);
 			}
		}
		else if (carTransform.localPosition.x < -availableRoadWidth)
		{
			carTransform.position = new Vector3 (-availableRoadWidth, carTransform.position.y, carTransform.position.z);

			carTransform.rotation = Quaternion.identity;

			if (canHitRoadSide)
			{
				canHitRoadSide = false;
				hitRoadSide (true);
			}
		}
  	}

	/// <summary>
	/// Below speed 50 or in a scenario, it is a bump: lose 15 speed, floored at baseSpeed.
	/// Otherwise it is a crash: speed drops to 0, broken glass shows, and the engine sound fades.
	/// </summary>
	private void hitRoadSide (bool isLeft)
	{
		if (currentSpeed < 50 || GameController.gameStatus == GameStatus.SCENARIO)
		{
			CameraController.instance.shakeCamera (currentSpeed);
			totalGasDuration = 0;
			currentSpeed = Mathf.Max(baseSpeed, currentSpeed - 15);

			soundController.playFromPool (AudioType.HIT);
		}
		else
		{
			GameController.instance.playerMadeCrash (CollisionType.NONE);

			CameraController.instance.shakeCamera (currentSpeed);

			InGameController.instance.displayBrokenGlass (isLeft);

			if (GameController.gameStatus != GameStatus.SCENARIO)
			{
				if (isLeft)
				{
					GameController.instance.playCrashParticleAtPos (transform.position - halfWidth * Vector3.right, true);
				}
				else
				{
					GameController.instance.playCrashParticleAtPos (transform.position + halfWidth * Vector3.right, true);
				}
			}

			currentSpeed = 0;
 
			soundController.playFromPool (AudioType.CRASH);

			soundController.fadeOutCarEngineVolume ();
		}
	}

	/// <summary>
	/// RPM falls at upgradedAcceleration * 170 per second until it reaches the new gear's value.
	/// For example, acceleration 30 drops from 3000 to 2000 in about 0.2 s, with isChangingGear
	/// holding gas and RPM recomputation meanwhile.
	/// </summary>
	private IEnumerator GearUp(float newRPM)
	{
		isChangingGear = true;

		while (currentRPM > newRPM)
		{
			currentRPM = currentRPM - cachedCarData.upgradedAcceleration * Time.deltaTime * 170;
			yield return new WaitForEndOfFrame ();
		}

		isChangingGear = false;
	}
 
	/// <summary>
	/// Mirror of GearUp: RPM climbs at the same rate until it reaches the lower gear's value.
	/// </summary>
	private IEnumerator GearDown(float newRPM)
	{
		isChangingGear = true;

		while (currentRPM < newRPM)
		{
			currentRPM = currentRPM + cachedCarData.upgradedAcceleration * Time.deltaTime * 170;
			yield return new WaitForEndOfFrame ();
		}

		isChangingGear = false;
	}

	/// <summary>
	/// Shift flames play only above quality level 0.
	/// </summary>
	private void playMuzzle ()
	{
		if (DataController.instance.qualityLevel > 0)
		{
			for (int i = 0; i < muzzleParticleSystems.Length; i++)
			{
				muzzleParticleSystems [i].Play ();
			}
		}
	}

	/// <summary>
	/// Gear 1 maps its speed range to 500..3000 RPM and higher gears to 2000..3000. For example,
	/// gear 2 spanning 80..120 at speed 100 gives 1000 * 21 / 40 + 2000 = 2525.
	/// </summary>
	private float rpmForSpeed ()
	{
		float newRPM;

		if (cachedCarData.maxEngineGear > 1)
		{
			if (currentGear == 1)
			{
				newRPM = 2500 * ((currentSpeed - speedAtGears [currentGear] + 1) / (speedAtGears [currentGear + 1] - speedAtGears [currentGear])) + 500;
			}
			else if (currentGear > 1)
			{
				newRPM = 1000 * ((currentSpeed - speedAtGears [currentGear] + 1) / (speedAtGears [currentGear + 1] - speedAtGears [currentGear])) + 2000;
			}
			else
			{
				newRPM = 0;
			}
		}
		else
		{
			// Single gear: RPM scales over the whole range; max 150 at full speed gives 2500 * 131
			// / 150 + 500, about 2683.
			newRPM = 2500 * ((currentSpeed - speedAtGears [1] + 1) / (speedAtGears [2])) + 500;
		}

		return newRPM;
	}
}
