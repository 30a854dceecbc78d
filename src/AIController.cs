/*
 * Drives one traffic or chase car along a four-lane road, moving along world z and sliding across
 * x between lane positions. setup must run first: it caches the player's CarController, the
 * transforms, the lights and the road curve. setProperties then sets the car's direction and its
 * speed profile. While isActive, Update has checkFrontCar pick a targetSpeed and maybe start a
 * lane change, then eases speed toward that target, moves the car and checks for a near pass.
 * LateUpdate tests the car's footprint against the player's footprint. Cars that fall out of
 * range, or finish their crash blinking, go back through trafficController.makeReusable, and
 * resetAI parks them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public enum AIType {
	NORMAL,
	SPORT,
	POLICE,
	RACER
}

public enum CollisionType {
	NONE,
	FRONT,
	BACK,
	LEFT,
	RIGHT
}

public class AIController : MonoBehaviour {

	/// <summary>
	/// Turns speed into world units per second. For example, at speed 100 and 60 frames per second,
	/// one frame moves the car 100 × 0.0167 × 0.4 ≈ 0.67 units.
	/// </summary>
	const float speedFactor = 0.4f;

	public AIType type;

	public AudioType hornType;

	public float minSpeed;
	public float maxSpeed;

	public int level = 1;

	public float accelerationRate = 0.2f;
	public float brakeRate = 1f;

	/// <summary>
	/// Skid angle in action mode done over this variable.
	/// </summary>
	public float skidAngle;

	/// <summary>
	/// Half extents of the axis-aligned footprint. rect, the gap to the front car, the near-pass
	/// test and the gizmo all use them.
	/// </summary>
	public float halfLength;
	public float halfWidth;

	public Transform shadowTransform;
	public Transform[] bodyObjs;
	public Transform[] tireTransforms;
	public MeshRenderer[] renderers;

	public Renderer blinkerLeft;
	public Renderer blinkerRight;

	public GameObject sirenLights;

	public GameObject[] stopLights;
	public GameObject[] farLights;
	public GameObject[] farFlares;

	public TrailRenderer[] trails;
	public Color[] availableColors;

	[NonSerialized]
	public Transform aiTransform;

	[NonSerialized]
	public int currentLaneIndex = 0;

	[NonSerialized]
	public int targetLaneIndex = 0;

	[NonSerialized]
	public float nextLanePosition = 0f;

	[NonSerialized]
	public float previousLanePosition = 0f;

	[NonSerialized]
	public TrafficController trafficController;

	[NonSerialized]
	public bool isActive = false;

	[NonSerialized]
	public bool isSameDirection = true;

	[NonSerialized]
	public bool isColliderEnabled = true;

	[NonSerialized]
	public bool canGiveScore = true;

	/// <summary>
	/// Y axis rotation on crash.
	/// </summary>
	[NonSerialized]
	public float yRotation = 0f;
	[NonSerialized]
	public float currentBlinkDuration = 0f;
	[NonSerialized]
	public float totalBlinkDuration = 0f;
	/// <summary>
	/// After a crash, the renderers toggle every 0.1 s, and after 1 s of blinking in total the car
	/// is recycled.
	/// </summary>
	float singleblinkDuration = 0.1f;
	float invulnerableDuration = 1f;

	/// <summary>
	/// Half period of the indicator cycle: 0.15 s on, then 0.15 s off.
	/// </summary>
	float blinkerDuration = 0.15f;
	/// <summary>
	/// Recomputed every frame during a lane change from speed and type, so this starting value is
	/// replaced before it is read.
	/// </summary>
	float laneChangeDuration = 3f;
	bool isReturningToLane;

	[NonSerialized]
	public float trafficSpeed = 1f;
	[NonSerialized]
	public float trafficMobility = 1f;

	[NonSerialized]
	public float totalDistance = 0f;

	bool _canBlink;

	bool _isCrashed = false;

	bool stopLightState = true;
	bool lightState = true;

	AIController frontCar;

	/// <summary>
	/// NONE means there was no overlap at the last check. checkCollisions uses it to choose between
	/// the enter, stay and exit calls to the player controller.
	/// </summary>
	CollisionType lastCollision = CollisionType.NONE;

	[NonSerialized]
	public bool actionMode = false;

	[NonSerialized]
	public float actionDifficulty = 0f;

	[NonSerialized]
	public float raceDistance = 0f;

	/// <summary>
	/// Receives multiplayerOffset each time isCrashed is set true in multiplayer, with no duplicate
	/// check.
	/// </summary>
	public List<int> multiplayerCrashedOffsets = new List<int>();

	Transform playerTransform;
	CarController carController;

	Transform bodyContainer;

	[NonSerialized]
	public float topSpeed;

	float _speed = 0f;
	float accelerationSpeed;
	float brakeSpeed;
	float targetSpeed;
	/// <summary>
	/// Start time for both the hazard blinking in crashSimulation and its on/off phase.
	/// </summary>
	float signalsBeginTime = 0f;
	float laneChangeMovementBeginTime = 0;

	/// <summary>
	/// Read by changeLane to enforce a cooldown between lane changes.
	/// </summary>
	float lastLaneChangeTime = 0f;

	/// <summary>
	/// Time the stop lights last turned on; switchStops ignores calls for 1 s after it.
	/// </summary>
	float stopLightTime = 0f;

	bool isPlayerFront = false;
	bool isSwitchingLane = false;

	// Multiplayer
	public int multiplayerIndex = 0;
	/// <summary>
	/// Copied from the transform late in Update, after checkFrontCar has run, so checkFrontCar
	/// always sees last frame's value.
	/// </summary>
	[NonSerialized]
	public float positionZ;
	float positionX;
	public float multiplayerPositionMin;
	public float multiplayerPositionMax;
	public float multiplayerSinOffset;
	public int multiplayerOffset;
	public float multiplayerXOffset;

	public float speed {
		get {
			return _speed;
		}
		set {
			_speed = value;
		}
	}

	float acceleration;

	float velocityX;

	float playerPositionZ;

	bool emergencyBrake = false;

	/// <summary>
	/// Setting true records the crash time for the hazard blinking and, in multiplayer, logs the
	/// offset. Setting false only clears the flag.
	/// </summary>
	public bool isCrashed {
		get {
			return _isCrashed;
		}
		set {
			_isCrashed = value;

			if(value) {
				signalsBeginTime = Time.time;

				if(ApplicationController.currentGameType == GameType.Multiplayer) {
					multiplayerCrashedOffsets.Add(multiplayerOffset);
				}
			}
		}
	}

	float distanceToPlayer;

	AnimationCurve roadCurve;
	float totalRoadLenght;

	/// <summary>
	/// Collects the seconds handleLaneChange spends finding no lane. At 2 s, checkFrontCar drops
	/// the target to 30 and restarts the count.
	/// </summary>
	float laneChangeTryTime = 0f;

	/// <summary>
	/// Must be called before setProperties or Update, because both rely on aiTransform,
	/// carController and roadCurve. The player controller comes from GameController when it exists,
	/// otherwise from ScenarioController.
	/// </summary>
	public void setup() {
		if(GameController.instance != null) {
			carController = GameController.carController;
		} else {
			carController = ScenarioController.carController;
		}

		playerTransform = carController.carTransform;

		aiTransform = transform;

		// With no child named "body", bodyObjs must have at least one element.
		if(aiTransform.FindChild("body") != null) {
			bodyContainer = aiTransform.FindChild("body").transform;
		} else {
			bodyContainer = bodyObjs[0];
		}

		foreach(GameObject farLight in farLights) {
			farLight.SetActive(ApplicationController.currentWeatherType == WeatherType.Night);
		}

		if(blinkerLeft != null && blinkerRight != null) {
			blinkerLeft.enabled = false;
			blinkerRight.enabled = false;

			_canBlink = true;
		}

		for(var i = 0; i < farFlares.Length; i++) {
			farFlares[i].SetActive(false);
		}

		if(sirenLights != null) {
			sirenLights.SetActive(false);
		}

		laneChangeTryTime = 0;

		// True in any weather except Day. In that case stopLights[0] stays lit as a lamp, and
		// switchStops only changes its shader value.
		lightState = ApplicationController.currentWeatherType != WeatherType.Day;

		stopLights[0].SetActive(lightState);

		// stopLightState starts true, so this turns the stop lights off, unless less than 1 s has
		// passed since stopLightTime.
		switchStops(false);

		roadCurve = LevelController.instance.roadCurve;
		totalRoadLenght = LevelController.instance.levelLength;

		// Default top speed until setProperties replaces it.
		topSpeed = maxSpeed;
	}

	/// <summary>
	/// Oncoming cars are turned 180° about Y and get a mirrored shadow; their flares show only at
	/// night.
	/// </summary>
	public void setProperties(bool isSameDir) {
		isSameDirection = isSameDir;

		if(isSameDir) {
			aiTransform.eulerAngles = new Vector3(0f, 0f, 0f);

			shadowTransform.localScale = Vector3.one;

			for(var i = 0; i < farFlares.Length; i++) {
				farFlares[i].SetActive(false);
			}
		} else {
			aiTransform.eulerAngles = new Vector3(0f, 180f, 0f);

			shadowTransform.localScale = new Vector3(-1f, 1f, 1f);

			if(ApplicationController.currentWeatherType == WeatherType.Night) {
				for(var i = 0; i < farFlares.Length; i++) {
					farFlares[i].SetActive(true);
				}
			}
		}

		if(actionMode) {
			if(type == AIType.POLICE) {
				// Police in action mode scale with difficulty and start at full speed. With
				// difficulty 0.5 and maxSpeed 200, the brake and acceleration factors are 1.0 and
				// topSpeed = 200 × (0.25 + 0.5) = 150.
				brakeSpeed = brakeRate * (actionDifficulty + 0.5f);
				accelerationSpeed = accelerationRate * (actionDifficulty + 0.5f);

				targetSpeed = speed = topSpeed = maxSpeed * ((actionDifficulty * 0.5f) + 0.5f);

				sirenLights.SetActive(true);
			} else {
				brakeSpeed = brakeRate;
				accelerationSpeed = accelerationRate * ((actionDifficulty * 0.5f) + 0.5f);

				// Difficulty 0 gives minSpeed and difficulty 1 gives maxSpeed. The target keeps
				// the current speed until checkFrontCar runs.
				topSpeed = minSpeed + (maxSpeed - minSpeed) * actionDifficulty;

				targetSpeed = speed;
			}
		} else {
			brakeSpeed = brakeRate;
			accelerationSpeed = accelerationRate;

			// Traffic top speed scales with trafficSpeed and is capped at 200 when mobility is 0.4
			// or less.
			topSpeed = maxSpeed * trafficSpeed;
			if(trafficMobility <= 0.4f) {
				topSpeed = Mathf.Clamp(topSpeed, 0, 200);
			}

			// Start speed is random. With minSpeed 60, maxSpeed 120 and trafficSpeed 1.5, topSpeed
			// is 180 and the start speed falls in 90..180.
			targetSpeed = UnityEngine.Random.Range(minSpeed * trafficSpeed, topSpeed);

			speed = targetSpeed;

			if(type == AIType.POLICE) {
				sirenLights.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Cached lane-change rolls for willChangeLane, refreshed at most once per second so decisions
	/// don't flicker from frame to frame.
	/// </summary>
	bool mobilityResult1;
	bool mobilityResult2;
	float lastMobilityCalculation;

	/// <summary>
	/// Index 1 passes when trafficMobility beats a roll in 0.01..1. Index 2 needs a roll in 0.5..1,
	/// so it never passes at a mobility of 0.5 or below.
	/// </summary>
	bool willChangeLane(int index) {
		if(Time.time - lastMobilityCalculation > 1f) {
			mobilityResult1 = trafficMobility > UnityEngine.Random.Range(0.01f, 1f);
			mobilityResult2 = trafficMobility > UnityEngine.Random.Range(0.5f, 1f);

			lastMobilityCalculation = Time.time;
		}

		return (index == 1 ? mobilityResult1 : mobilityResult2);
	}

	/// <summary>
	/// Raises each line by 0.1 for each colour channel so that lines of different colours don't
	/// overlap. A red line, for example, is drawn at height 0.4.
	/// </summary>
	void DrawDebugLines(Transform trans, float distanceToFrontCar, Color color) {
		Vector3 start = trans.position;
		Vector3 end = trans.position + trans.forward * distanceToFrontCar;

		float height = 0.3f;
		height += color.r * 0.1f;
		height += color.g * 0.1f;
		height += color.b * 0.1f;

		start.y = height;
		end.y = height;

		Debug.DrawLine(start, end, color);
	}

	/// <summary>
	/// Recomputes targetSpeed every frame from the gap to the next car ahead. At speed 150 the
	/// factor is 1, so the evasion zone is 70 units (105 in action mode) and the base slow-down
	/// distance is 20 (10 in action mode).
	/// </summary>
	void checkFrontCar() {
		float currentDistance;
		float speed;

		float frontCarSpeedFactor = Mathf.Clamp(this.speed / 150f, 0.5f, 2f);

		float carEvasionMinDistance = frontCarSpeedFactor * 50f + 20f;
		carEvasionMinDistance *= (actionMode ? 1.5f : 1f);

		float carEvasionMaxDistance = frontCarSpeedFactor * 20f;
		carEvasionMaxDistance *= (actionMode ? 0.5f : 1f);

		var willChangeLaneIndex1 = willChangeLane(1);
		var willChangeLaneIndex2 = willChangeLane(2);

		emergencyBrake = false;

		if(actionMode) {
			willChangeLaneIndex1 = true;
			willChangeLaneIndex2 = true;
		}

		bool isFrontCarPathBlock;

		// The returned distance is treated as the front car's z and turned into a gap from this
		// car's leading edge, in the direction of travel. Only this car's halfLength is
		// subtracted.
		if(trafficController.getNextCar(this, out currentDistance, out speed, out isFrontCarPathBlock)) {
			if(isSameDirection) {
				currentDistance = currentDistance - positionZ - halfLength;
			} else {
				currentDistance = positionZ - halfLength - currentDistance;
			}

			// A blocked path makes both lane-change rolls pass.
			if(isFrontCarPathBlock) {
				willChangeLaneIndex1 = true;
				willChangeLaneIndex2 = true;
			}

			if(currentDistance < carEvasionMinDistance) {
				// The slow-down distance grows with closing speed, clamped to 1..200. At speed 150
				// behind a car at 100 it becomes 20 + 50 = 70, or (10 + 50) × 0.3 = 18 in action
				// mode.
				float calculatedMaxDistance = Mathf.Clamp(this.speed - speed, 1f, 200f);

				carEvasionMaxDistance += calculatedMaxDistance;

				if(actionMode) {
					carEvasionMaxDistance *= 0.3f;
				}

				// At overlap, when the front car is no faster, speed jumps straight to half the
				// front car's speed and braking doubles.
				if(currentDistance <= 0) {
					float targetSpeedClamp = speed * 0.5f;

					if(speed <= this.speed) {
						targetSpeed = targetSpeedClamp;
						this.speed = targetSpeed;
						emergencyBrake = true;
					}
				} else if(currentDistance < 1) {
					float targetSpeedClamp = speed * 0.9f;

					if(speed <= this.speed) {
						targetSpeed = targetSpeedClamp;
						this.speed = targetSpeed;
						emergencyBrake = true;
					}
				} else if(currentDistance < carEvasionMaxDistance) {
					if(isSameDirection && willChangeLaneIndex2 && speed < topSpeed && handleLaneChange(speed, currentDistance)) {
						targetSpeed = topSpeed;
					} else {
						float targetSpeedClamp = speed * 0.9f;

						if(targetSpeedClamp <= targetSpeed) {
							targetSpeed = targetSpeedClamp;
							emergencyBrake = true;
						}
					}
				} else {
				    // Well beyond the slow-down distance, the car resumes top speed, and in action
				    // mode it still tries to pass slower cars. In the 3-unit band just past that
				    // distance, it tries to overtake on roll 1, else follows the front car's
				    // speed, dropping to 30 after 2 s of failed tries.
				    if(currentDistance > carEvasionMaxDistance + 3f) {
						targetSpeed = topSpeed;

						if(actionMode && isSameDirection && willChangeLaneIndex2 && speed < this.speed) {
							handleLaneChange(speed, currentDistance);
						}
					} else if(isSameDirection && willChangeLaneIndex1 && speed < topSpeed && handleLaneChange(speed, currentDistance)) {
						targetSpeed = topSpeed;
					} else {
						if(laneChangeTryTime < 2) {
							targetSpeed = speed;
						} else {
							targetSpeed = 30;

                            laneChangeTryTime = 0;
						}
					}
				}
			} else {
				targetSpeed = topSpeed;
			}
		} else {
			targetSpeed = topSpeed;
		}

		// isPlayerFront is true when this car is ahead of the player. A chasing police car in the
		// player's lane slows to 60 % of the player's speed, and in another lane it tries to cut
		// across.
		if(isSameDirection && type == AIType.POLICE && actionMode && isPlayerFront) {
			if(currentLaneIndex == carController.currentLaneIndex) {
				targetSpeed = carController.currentSpeed * 0.6f;
			} else {
				if(distanceToPlayer > 10) {
					if(forceLaneChange(carController.currentLaneIndex)) {
						targetSpeed = carController.currentSpeed * 0.5f;
					} else {
						// If the cut-in fails, the car matches the player's speed while within 40
						// units ahead of the player, and 80 % of it when farther.
						if(positionZ < playerPositionZ + 40) {
							targetSpeed = carController.currentSpeed;
						} else {
							targetSpeed = carController.currentSpeed * 0.8f;
						}
					}
				}
			}
		}

		// No branch may push the target above topSpeed.
		targetSpeed = Mathf.Min(targetSpeed, topSpeed);
	}
	/// <summary>
	/// Returns false mid-change. A candidate lane counts when getAICarInArea returns true and the
	/// value it gives in tempDistance exceeds the front gap; the last such candidate is taken.
	/// </summary>
	private bool handleLaneChange(float frontCarSpeed, float frontCarDistance) {
		if(isSwitchingLane) {
			return false;
		}

		int availableIndex = -1;
		int[] indexArray = findLaneToSwitch();
		float tempDistance;
		float tempSpeed;

		for(var i = 0; i < indexArray.Length; i++) {
			if(indexArray[i] != currentLaneIndex && trafficController.getAICarInArea(indexArray[i], this, out tempSpeed, out tempDistance)) {
				if(tempDistance <= frontCarDistance) {
					continue;
				}

				availableIndex = indexArray[i];
			}
		}

		if(availableIndex > -1) {
			return changeLane(availableIndex);
		} else {
			// Failed searches build up toward the 2 s limit checked in checkFrontCar.
			laneChangeTryTime += Time.deltaTime;

			return false;
		}
	}
	/// <summary>
	/// With -1, the car takes the first neighbour that getAICarInArea accepts. With a target lane,
	/// it goes there only if that lane is a neighbour; otherwise it steps one lane toward it. For
	/// example, from lane 0 toward lane 3 it tries lane 1.
	/// </summary>
	private bool forceLaneChange(int newLaneIndex = -1) {
		if(isSwitchingLane) {
			return false;
		}

		int[] indexes = findLaneToSwitch();
		float currentDistance;
		float speed;

		for(var i = 0; i < indexes.Length; i++) {
			if(newLaneIndex == -1) {
				if(indexes[i] != currentLaneIndex && trafficController.getAICarInArea(indexes[i], this, out currentDistance, out speed)) {
					return changeLane(indexes[i]);
				}
			} else {
				if(indexes[i] == newLaneIndex) {
					if(trafficController.getAICarInArea(newLaneIndex, this, out currentDistance, out speed)) {
						return changeLane(newLaneIndex);
					}
				}
			}
		}

		if(newLaneIndex > -1) {
			int forceSwitchIndex = newLaneIndex > currentLaneIndex ? currentLaneIndex + 1 : currentLaneIndex - 1;

			if(trafficController.getAICarInArea(forceSwitchIndex, this, out currentDistance, out speed)) {
				return changeLane(forceSwitchIndex);
			}
		}

		return false;
	}

	/// <summary>
	/// Outside action mode, the cooldown is (1 − mobility) × 10 s; mobility 0.7 gives 3 s, and
	/// mobility of 1 or more gives none. A successful start records the x it starts from and the x
	/// it aims for.
	/// </summary>
	bool changeLane(int newLaneIndex) {
		if(actionMode || Time.time - lastLaneChangeTime > (1f - trafficMobility) * 10f) {
			isSwitchingLane = true;
			isReturningToLane = false;

			lastLaneChangeTime = Time.time;

			laneChangeMovementBeginTime = Time.time;

			targetLaneIndex = newLaneIndex;
			previousLanePosition = aiTransform.position.x;

			// At level 3 and above, the target x is offset by up to 0.2 so that cars don't line up
			// exactly.
			nextLanePosition = trafficController.lanePositions[newLaneIndex] + (level > 2 ? UnityEngine.Random.Range(-0.2f, 0.2f) : 0f);

			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// The order is fixed: visuals and stop lights, then the front-car decision, then the range
	/// check, which may recycle the car and return, then crash handling, speed easing, movement,
	/// lane sliding and near-pass scoring.
	/// </summary>
	void Update() {
		if(isActive) {
			setDrivingDinamics();

			if(actionMode) {
				if(GameController.gameStatus != GameStatus.STARTING) {
					checkFrontCar();

					// For racing mode
					if(ApplicationController.currentGameType == GameType.Racing) {
						// In racing, a car more than 200 ahead of the player halves its target so
						// the player can catch up.
						if(aiTransform.position.z > playerTransform.position.z + 200) {
							targetSpeed = topSpeed * 0.5f;
						}
					}

					// For police mode
					if(type == AIType.POLICE) {
						// Police cars are recycled 150 units behind the player. The return skips
						// the rest of the frame on a car that is now reusable.
						if(aiTransform.position.z < playerTransform.position.z - 150f) {
							trafficController.makeReusable(this);

							return;
						}
					}
				}
			} else {
				// Traffic outside the window from 100 behind to 300 ahead of the player is
				// recycled.
				checkFrontCar();

				// Make reusable
				if(aiTransform.position.z < playerTransform.position.z - 100 || aiTransform.position.z > playerTransform.position.z + 300) {
					trafficController.makeReusable(this);

					return;
				}
			}

			if(isCrashed) {
				crashSimulation();
			}

			// Here distanceToPlayer is measured from the car's front edge to the player's z.
			positionZ = aiTransform.position.z;
			playerPositionZ = playerTransform.position.z;
			distanceToPlayer = positionZ - playerPositionZ + halfLength;
			isPlayerFront = positionZ > playerPositionZ + halfLength;

			// acceleration only pitches the body in action mode. The dead band of +10 / −5 stops
			// small speed changes from tilting it.
			if(targetSpeed > speed + 10) {
				acceleration = 1.5f;
			} else if(targetSpeed + 5 < speed) {
				acceleration = -1.5f;
			} else {
				acceleration = 0;
			}

			// Speeding up follows an exponential Lerp, while slowing is linear at brakeSpeed × 100
			// per second, doubled under emergency braking. With brakeRate 1 that is 100 per
			// second, or 200.
			if(targetSpeed > speed) {
				speed = Mathf.Lerp(speed, targetSpeed, Time.deltaTime * accelerationSpeed);
			} else {
				speed = Mathf.MoveTowards(speed, targetSpeed, Time.deltaTime * brakeSpeed * (emergencyBrake ? 200f : 100f));
			}

			var targetPosition = aiTransform.position;

			var distanceStep = speed * Time.deltaTime * speedFactor;

			// Oncoming cars travel toward negative z.
			if(!isSameDirection) {
				distanceStep = -distanceStep;
			}

			targetPosition.z += distanceStep;

			float skid = 0f;

			if(isSwitchingLane) {
				if(type == AIType.SPORT) {
					// Faster cars change lanes faster. A sport car at speed 150 with trafficSpeed
					// 1 takes 2 − 0.75 = 1.25 s, and normal traffic at 150 takes 3 − 0.5 = 2.5 s.
					laneChangeDuration = Mathf.Clamp(2f - (speed / trafficSpeed) / 200f, 1f, 2f);
				} else if(actionMode) {
					laneChangeDuration = Mathf.Clamp(2f - (speed / trafficSpeed) / 200f, 1f, 2f);
				} else {
					laneChangeDuration = Mathf.Clamp(3f - (speed / trafficSpeed) / 300f, 1.5f, 3f);
				}
				// A return to the car's own lane takes half the time.
				if(isReturningToLane) {
					laneChangeDuration *= 0.5f;
				}

				// Elapsed time drives the easing, so the slide keeps its duration whatever the
				// frame rate.
				var elapsedLaneChangeDuration = Time.time - laneChangeMovementBeginTime;

				targetPosition.x = easeInOutQuad(elapsedLaneChangeDuration, previousLanePosition, nextLanePosition - previousLanePosition, laneChangeDuration);

				// Only for performance
				if(DataController.instance.qualityLevel > 1 && actionMode) {
					if(previousLanePosition > nextLanePosition) {
						skid = easeInOutQuad(elapsedLaneChangeDuration, 1f, -2, laneChangeDuration);
					} else {
						skid = easeInOutQuad(elapsedLaneChangeDuration, -1f, 2, laneChangeDuration);
					}

					if(trails.Length > 0) {
						for(var i = 0; i < trails.Length; i++) {
							// Trail length follows a sine wave, peaking at 0.1 halfway through the
							// change.
							trails[i].time = Mathf.Sin(Mathf.PI * (elapsedLaneChangeDuration / laneChangeDuration)) * 0.1f;
						}
					}
				}

				// Adding Vector3.forward keeps the car mostly facing down the road while it yaws
				// toward its sideways motion.
				Vector3 relativePos = (targetPosition - aiTransform.position).normalized;
				Quaternion rotation = Quaternion.LookRotation(relativePos + Vector3.forward);
				aiTransform.rotation = Quaternion.Slerp(aiTransform.rotation, rotation, Time.deltaTime * 10);

				float elapsedBlinkDuration = Time.time - laneChangeMovementBeginTime;

				if(_canBlink) {
					if(nextLanePosition < previousLanePosition) {
						// The indicator is lit during the first half of each 0.3 s cycle; at 0.2
						// s, 0.2 % 0.3 ≥ 0.15, so it is off. The left indicator is used when
						// moving toward lower x.
						if(elapsedBlinkDuration % (blinkerDuration * 2) < blinkerDuration) {
							if(!blinkerLeft.enabled) {
								blinkerLeft.enabled = true;
							}
						} else {
							if(blinkerLeft.enabled) {
								blinkerLeft.enabled = false;
							}
						}
					} else {
						if(elapsedBlinkDuration % (blinkerDuration * 2) < blinkerDuration) {
							if(!blinkerRight.enabled) {
								blinkerRight.enabled = true;
							}
						} else {
							if(blinkerRight.enabled) {
								blinkerRight.enabled = false;
							}
						}
					}
				}

				// When the change finishes, the car resets its rotation, roll and indicators.
				if(elapsedLaneChangeDuration >= laneChangeDuration) {
					isSwitchingLane = false;

					aiTransform.rotation = Quaternion.identity;

					skid = 0;

					if(_canBlink) {
						blinkerRight.enabled = false;
						blinkerLeft.enabled = false;
					}
				} else if(elapsedLaneChangeDuration >= laneChangeDuration * 0.5f) {
					currentLaneIndex = targetLaneIndex;
				}

				// Before halfway, the change is cancelled if the target lane stops being
				// available. The car heads back from its current x with a fresh start time, and
				// isReturningToLane halves the recomputed duration on later frames.
				if(currentLaneIndex != targetLaneIndex && !trafficController.checkLaneAvailable(targetLaneIndex, this)) {
					targetLaneIndex = currentLaneIndex;

					laneChangeMovementBeginTime = Time.time;

					laneChangeDuration *= 0.5f;
					isReturningToLane = true;

					previousLanePosition = aiTransform.position.x;
					nextLanePosition = trafficController.lanePositions[targetLaneIndex] + (level > 2 ? UnityEngine.Random.Range(-0.4f, 0.4f) : 0f);
				}
			}

			if(isSameDirection) {
				if(actionMode) {
					// Pitch comes from acceleration, roll comes from skid × skidAngle, and yaw is
					// kept.
					bodyContainer.localRotation = Quaternion.Lerp(bodyContainer.localRotation, Quaternion.Euler(-acceleration, bodyContainer.localEulerAngles.y, skid * skidAngle), Time.deltaTime * 5f);
				}
			}

			aiTransform.position = targetPosition;

			// The near-pass check runs once per car while canGiveScore holds, and only while the
			// player is at speed 100 or more and in NORMAL status.
			if(carController.currentSpeed >= 100 && carController.carStatus == CarStatus.NORMAL && canGiveScore) {
				if(positionZ > 0) {
					// Once this car's front is 0.5 units behind the player, the chance is used up
					// whether or not the pass was close.
					if(distanceToPlayer < -0.5f) {
						float lateralDistanceToPlayerCar = Mathf.Abs(aiTransform.position.x - playerTransform.position.x);

						canGiveScore = false;

						// A close pass leaves less than 0.8 units of clearance between the two
						// widths. The sign is +1 when this car is at greater x than the player.
						if(lateralDistanceToPlayerCar < halfWidth + carController.halfWidth + 0.8f) {
							if(aiTransform.position.x > playerTransform.position.x) {
								GameController.playerMadeNearPass(1f);
							} else {
								GameController.playerMadeNearPass(-1f);
							}

							SoundController.instance.playFromPool(AudioType.NEAR_PASS);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs after every Update, so both cars have already moved this frame.
	/// </summary>
	void LateUpdate() {
		if(isActive) {
			checkCollisions();
		}
	}

	/// <summary>
	/// Rect.y holds z. Enter fires once on first overlap, Stay fires every frame after that, and
	/// Exit fires once when the two rects separate.
	/// </summary>
	void checkCollisions() {
		if(isColliderEnabled && rect.Overlaps(carController.rect)) {
			if(lastCollision == CollisionType.NONE) {
				// These are the overlap depths on each axis. The shallower axis gives the side:
				// with a z depth of 0.5 and an x depth of 1.2, the hit is FRONT or BACK.
				float minX = carController.rect.max.x - this.rect.min.x;
				float maxX = this.rect.max.x - carController.rect.min.x;
				float minZ = this.rect.max.y - carController.rect.min.y;
				float maxZ = carController.rect.max.y - this.rect.min.y;

				if(Mathf.Min(minZ, maxZ) < Mathf.Min(maxX, minX)) {
					if(rect.center.y > carController.rect.center.y) {
						lastCollision = CollisionType.FRONT;
					} else {
						lastCollision = CollisionType.BACK;
					}
				} else {
					if(rect.center.x > carController.rect.center.x) {
						lastCollision = CollisionType.RIGHT;
					} else {
						lastCollision = CollisionType.LEFT;
					}
				}

				carController.AIColliderEnter(lastCollision, this);
			} else {
				carController.AIColliderStay(lastCollision, this);
			}
		} else {
			if(lastCollision != CollisionType.NONE) {
				lastCollision = CollisionType.NONE;
				carController.AIColliderExit();
			}
		}
	}

	/// <summary>
	/// Above quality level 1 the tires spin and the visible bodies bob with the road curve. At any
	/// quality, same-direction cars light their stop lights when the target is more than 3 below
	/// their speed.
	/// </summary>
	void setDrivingDinamics() {
		// Low performance
		if(DataController.instance.qualityLevel > 1) {
			// Only the first tire's visibility is checked before spinning them all.
			if(tireTransforms[0].renderer.isVisible) {
				for(var i = 0; i < tireTransforms.Length; i++) {
					float tireRotation = speed * Time.deltaTime * 50;
					tireTransforms[i].Rotate(tireRotation, 0, 0);
				}
			}

			if(isSameDirection) {
				// The curve is sampled at a normalized distance; with z 500 on a 2000-long road,
				// it is read at 0.25.
				var ypos = roadCurve.Evaluate(aiTransform.position.z / totalRoadLenght);

				if(type == AIType.SPORT || type == AIType.POLICE) {
					ypos *= 0.7f;
				}

				foreach(Transform bodyTransform in bodyObjs) {
					if(bodyTransform.renderer.isVisible) {
						bodyTransform.transform.localPosition = new Vector3(bodyTransform.transform.localPosition.x, ypos, bodyTransform.transform.localPosition.z);
					}
				}
			}
		}

		if(isSameDirection) {
			if(targetSpeed < speed - 3) {
				switchStops(true);
			} else {
				switchStops(false);
			}
		}
	}

	/// <summary>
	/// Crashed traffic stops, turns by yRotation and shows hazard lights; then every crashed car
	/// blinks and is recycled.
	/// </summary>
	void crashSimulation() {
		if(!actionMode) {
			// checkFrontCar runs earlier in the same Update, so this spin and sideways drift
			// repeat on each frame it left a positive target.
			if(targetSpeed > 0) {
				targetSpeed = 0;

				if(isSameDirection) {
					aiTransform.Rotate(new Vector3(0, yRotation * 5 * Time.deltaTime, 0));
					aiTransform.position += new Vector3(yRotation * Time.deltaTime, 0, 0);
				}
			}

			if(_canBlink) {
				float currentSignalsDuration = Time.time - signalsBeginTime;

				if(currentSignalsDuration % (blinkerDuration * 2f) < blinkerDuration) {
					blinkerLeft.enabled = true;
					blinkerRight.enabled = true;
				} else {
					blinkerLeft.enabled = false;
					blinkerRight.enabled = false;
				}
			}
		}

		// Make blink
		if(ApplicationController.currentGameType == GameType.Multiplayer || speed < 5 || (aiTransform.position.x > 6f || aiTransform.position.x < -6f)) {
			// Blinking starts in multiplayer, below speed 5, or once the car is pushed beyond x =
			// ±6. The renderers toggle every 0.1 s.
			if(currentBlinkDuration > singleblinkDuration) {
				for(int i = 0, arrayLength = renderers.Length; i < arrayLength; i++) {
					renderers[i].enabled = !renderers[i].enabled;
				}

				currentBlinkDuration = 0;
			}

			currentBlinkDuration += Time.deltaTime;
			totalBlinkDuration += Time.deltaTime;

			// After 1 s of blinking the car is recycled outside multiplayer, and any ongoing
			// contact is ended through AIColliderExit.
			if(totalBlinkDuration >= invulnerableDuration) {
				if(ApplicationController.currentGameType != GameType.Multiplayer) {
					trafficController.makeReusable(this);
				}

				if(lastCollision != CollisionType.NONE) {
					carController.AIColliderExit();
				}
			}
		}
	}

	/// <summary>
	/// Once switched on, the stop lights hold their state for at least 1 s, and calls in that time
	/// are ignored. Lamp 0 stays active when lightState is set, so only its _StopLight value
	/// changes, between 1 and −0.4.
	/// </summary>
	public void switchStops(bool isOn) {
		if(stopLightState && (Time.time <= stopLightTime + 1)) return;

		if(stopLightState != isOn) {
			stopLightState = isOn;

			for(var i = 0; i < stopLights.Length; i++) {
				if(i == 0) {
					if(!lightState)
						stopLights[i].SetActive(isOn);

					stopLights[i].renderer.material.SetFloat("_StopLight", isOn ? 1f : -0.4f);
				} else {
					stopLights[i].SetActive(isOn);
				}
			}

			if(isOn) {
				stopLightTime = Time.time;
			}
		}
	}

	public void switchSignals(bool isOn) {
		if(_canBlink) {
			blinkerLeft.enabled = isOn;
			blinkerRight.enabled = isOn;
		}
	}

	/// <summary>
	/// One random colour is applied to the first three renderers, so renderers needs at least three
	/// entries.
	/// </summary>
	public void changeColor() {
		if(availableColors.Length > 0) {
			var randomColorIndex = UnityEngine.Random.Range(0, availableColors.Length);

			// Writing to sharedMaterial changes the colour of every renderer that uses that
			// material asset.
			renderers[0].sharedMaterial.SetColor("_Color", availableColors[randomColorIndex]);
			renderers[1].sharedMaterial.SetColor("_Color", availableColors[randomColorIndex]);
			renderers[2].sharedMaterial.SetColor("_Color", availableColors[randomColorIndex]);
		}
	}

	/// <summary>
	/// Shifts the car back along z by moveSize and leaves x and y unchanged.
	/// </summary>
	public void moveToPosition(float moveSize) {
		aiTransform.position = new Vector3(aiTransform.position.x, aiTransform.position.y, aiTransform.position.z - moveSize);
	}

	/// <summary>
	/// Parks the car at z = −2000 and clears its activity, action mode and any lane change in
	/// progress.
	/// </summary>
	public void resetAI() {
		totalDistance = 0;

		aiTransform.position = new Vector3(0f, 0f, -2000f);

		speed = 0f;

		changeColor();

		switchStops(false);
		switchSignals(false);

		isActive = false;
		actionMode = false;
		isSwitchingLane = false;

		if(trails.Length > 0) {
			for(var i = 0; i < trails.Length; i++) {
				trails[i].time = 0;
			}
		}
	}

	/// <summary>
	/// Adds the car's z to the stored totalDistance and divides the sum by 1000.
	/// </summary>
	public float getDistance() {
		return (totalDistance + aiTransform.position.z) / 1000f;
	}

	/// <summary>
	/// True once this car's front edge reaches the other car's rear edge along z.
	/// </summary>
	bool isCollidingFrontCar(AIController otherCar) {
		if(aiTransform.position.z + halfLength >= otherCar.transform.position.z - otherCar.halfLength) {
			return true;
		}

		return false;
	}

	// Auxilary
	int[] findLaneToSwitch() {
		// Lanes run from 0 to 3. An edge lane has one neighbour, and in two-way layouts lane 2
		// offers only lane 3; lane 1, for example, gives {0, 2}.
		if(currentLaneIndex == 0) {
			return new int[] { 1 };
		} else if(currentLaneIndex == 3) {
			return new int[] { 2 };
		} else if(currentLaneIndex == 2 && ApplicationController.currentLaneType == LaneType.Twoway) {
			return new int[] { 3 };
		} else {
			return new int[] { currentLaneIndex - 1, currentLaneIndex + 1 };
		}
	}

	/// <summary>
	/// Footprint in the x/z plane, with z stored in Rect.y.
	/// </summary>
	public Rect rect {
		get {
			return new Rect(aiTransform.position.x - halfWidth, aiTransform.position.z - halfLength, halfWidth * 2, halfLength * 2);
		}
	}

	/// <summary>
	/// Quadratic ease-in-out. With start 0, change 4 and duration 2, time 0.5 gives 0.5, time 1
	/// gives 2 and time 2 gives 4; the result isn't clamped beyond the duration.
	/// </summary>
	float easeInOutQuad(float time, float startValue, float changeInValue, float duration) {
		time /= duration / 2;
		if(time < 1) {
			return changeInValue / 2 * time * time + startValue;
		}
		time--;
		return -changeInValue / 2 * (time * (time - 2) - 1) + startValue;
	}

	/// <summary>
	/// Draws the footprint as a wire box 1.5 high that sits on the ground.
	/// </summary>
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;

		Gizmos.DrawWireCube(transform.position + new Vector3(0, 0.75f, 0), new Vector3(halfWidth * 2, 1.5f, halfLength * 2));
	}
}
