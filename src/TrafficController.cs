/*
 * Manages a pool of AI cars that are children of this object. placeCar moves a car from its type's
 * usable list into the shared activeAI list, and makeReusable moves it back. Start sorts the
 * children into those pools and calls resetTraffic. resetTraffic sets caps, speed and mobility
 * factors from the game type, the customised settings or the current race, and starts coroutines
 * that raise the caps over time. Update spawns normal, sport and police cars during INGAME or
 * SCENARIO status, within those caps and spawn timers. The public queries let cars read their
 * surroundings: the car ahead, free lanes and police distance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrafficController : MonoBehaviour
{
	/// <summary>
	/// Spawn offsets are drawn from [-100, -20) relative to the player's Z, which is behind the
	/// player. Adding maxSpawnDistance moves a spawn ahead instead, so an offset of -60 becomes
	/// 240.
	/// </summary>
	private const float minSpawnDistance = -20f;

	private const float maxSpawnDistance = 300f;

	/// <summary>
	/// X coordinate of each lane, indexed by lane index. Spawning draws lane indices 0 to 3, so
	/// this array needs at least four entries.
	/// </summary>
	public float[] lanePositions;

	private CarController carController;

	[HideInInspector]
	public List<AIController> activeAI;

	/// <summary>
	/// Normal spawning compares this cap against activeAI.Count. That count includes police, sport
	/// and racer cars, not only normal ones.
	/// </summary>
	private int maxAICount;

	private int maxSportAICount;

	private float nextAISpawnTime;

	private float nextSportAISpawnTime;

	private float AISpawnInterval = 1f;

	/// <summary>
	/// A value of zero means no police spawn is scheduled. Outside racing, a police spawn sets it
	/// to zero, and increaseMaxPoliceCount schedules the next one.
	/// </summary>
	private float nextPoliceSpawnTime = 1f;

	private bool policeActive;

	private int activePoliceCount;

	[HideInInspector]
	public float policeDifficulty;

	private int maxPoliceCount;

	private int activeSportAICount;

	/// <summary>
	/// Speed factor handed to each placed car. It is derived from the player's upgraded max speed
	/// divided by 450.
	/// </summary>
	private float trafficSpeed = 1f;

	private float trafficMobility = 0.5f;

	[HideInInspector]
	public List<AIController> usableNormalAI;

	[HideInInspector]
	public List<AIController> usableSportAI;

	[HideInInspector]
	public List<AIController> usablePoliceAI;

	[HideInInspector]
	public List<AIController> usableRacerAI;

	/// <summary>
	/// Number of normal cars found among the children in Start. It is the ceiling for maxAICount.
	/// </summary>
	private int totalNormalAI;

	public static TrafficController instance
	{
		get
		{
			// Unity's bool conversion is false both for an unset field and for a destroyed object,
			// so either case falls back to a scene search.
			if(!_instance)
			{
				_instance = (GameObject.FindObjectOfType(typeof(TrafficController)) as TrafficController);
			}

			return _instance;
		}
	}
	private static TrafficController _instance;

	private void Start()
	{
		_instance = this;

        if (GameController.instance != null)
        {
            carController = GameController.carController;
        } else {
            carController = ScenarioController.carController;
        }

        // Each direct child is expected to carry an AIController. Any type other than police,
        // racer or sport is pooled as normal traffic.
        for(int i = 0; i < transform.childCount; i++)
		{
			AIController ai = transform.GetChild(i).GetComponent<AIController>();
            if (ai.sirenLights != null)
                ai.sirenLights.audio.enabled = DataController.instance.sfxVolume > 0f;
            if (ai.type == AIType.POLICE)
			{
				usablePoliceAI.Add(ai);
			}
			else if(ai.type == AIType.RACER)
			{
				usableRacerAI.Add(ai);
			}
			else if(ai.type == AIType.SPORT)
			{
				usableSportAI.Add(ai);
			}
			else
			{
				usableNormalAI.Add(ai);
				totalNormalAI++;
			}

			// The back-reference is set before setup runs on the car.
			ai.trafficController = this;
			ai.setup();
		}

		resetTraffic();
	}

	public void resetTraffic()
	{
		// This reactivates the object if hideTraffic turned it off.
		if(!instance.gameObject.activeSelf)
		{
			instance.gameObject.SetActive(true);
		}

		AISpawnInterval = 1f;
		nextAISpawnTime = 0f;

		maxAICount = 6;
		maxSportAICount = 0;
		activeSportAICount = 0;
		nextSportAISpawnTime = Time.time + 30f;

		nextPoliceSpawnTime = 1f;

		maxPoliceCount = 0;		
		activePoliceCount = 0;
		policeActive = false;

		trafficSpeed = 1f;
		trafficMobility = 0.5f;

		// Stopping the old ramp-up coroutines first prevents a second reset from running two
		// copies of each.
		StopAllCoroutines();
		CancelInvoke();

		if(GameController.customizedGame)
		{
			// The customised traffic rate scales the normal pool. For example, a rate of 0.5 with
			// 20 normal cars allows 10 active cars.
			maxAICount = Mathf.RoundToInt(DataController.instance.customizableModeTrafficRate * totalNormalAI);
			// For example, a max speed of 225 and a speed setting of 0.5 give 225 / 450 * 1 = 0.5.
			// The result is clamped to the range 0.1 to 2.
			trafficSpeed = Mathf.Clamp(carController.cachedCarData.upgradedMaxSpeed / 450f * (DataController.instance.customizableModeTrafficSpeed * 2f), 0.1f, 2f);
			trafficMobility = DataController.instance.customizableModeTrafficMobility;

			if(trafficMobility > 0.5f)
			{
				// Sport cars appear only above 0.5 mobility. For example, 0.8 * 5 rounds to 4
				// sport cars.
				maxSportAICount = Mathf.RoundToInt(DataController.instance.customizableModeTrafficMobility * 5);
			}
		}
		else
		{
			// For example, a max speed of 225 gives 0.5. Any car at 450 or faster is capped at 1.
			trafficSpeed = Mathf.Clamp(carController.cachedCarData.upgradedMaxSpeed / 450f, 0.1f, 1f);
			trafficMobility = 0.6f;
		}

		// The loop runs backwards because makeReusable removes each car from activeAI.
		for(int i = activeAI.Count - 1; i >= 0; i--)
		{
			makeReusable(activeAI[i]);
		}

		// This runs after the customised block, so race settings override any customised traffic
		// count and mobility.
		if(ApplicationController.currentGameType == GameType.Racing)
		{
			if(RacingController.instance.currentRace.raceMode == RaceMode.NoTraffic)
			{
				maxAICount = 0;
			}
			else
			{
				maxAICount = Mathf.RoundToInt(RacingController.instance.currentRace.trafficRate * totalNormalAI);
				trafficMobility = RacingController.instance.currentRace.trafficMobility;
			}
		}

		if(ApplicationController.currentGameType == GameType.Missions || ApplicationController.currentGameType == GameType.Police)
		{
			if(!GameController.customizedGame)
			{
				StartCoroutine(increaseMaxAICount());
				StartCoroutine(increaseMaxSportAICount());
			}
		}

		if(ApplicationController.currentGameType == GameType.Police)
		{
			StartCoroutine(increaseMaxPoliceCount());
		}

		if(ApplicationController.currentGameType == GameType.Police || (ApplicationController.currentGameType == GameType.Racing && RacingController.instance.currentRace.policeRate > 0))
		{
			policeActive = true;
			activePoliceCount = 0;
			nextPoliceSpawnTime = 1f;

			if(ApplicationController.currentGameType == GameType.Racing)
			{
				policeDifficulty = RacingController.instance.currentRace.policeRate;
			}
			else
			{
				if(GameController.customizedGame)
				{
					policeDifficulty = DataController.instance.customizableModePoliceRate;
				}
				else
				{
					policeDifficulty = 0.1f;
				}
			}

			// For example, a difficulty of 0.1 allows 1 police car and 0.35 allows 3.
			maxPoliceCount = Mathf.FloorToInt(policeDifficulty * 10);
		}
		
		// Police objects are enabled only when police are active, racers only in racing, and sport
		// cars only outside racing.
		for(int i = usablePoliceAI.Count - 1; i >= 0; i--)
		{
			usablePoliceAI[i].gameObject.SetActive(policeActive);
		}
		for(int i = usableRacerAI.Count - 1; i >= 0; i--)
		{
			usableRacerAI[i].gameObject.SetActive(ApplicationController.currentGameType == GameType.Racing);
		}
		for(int i = usableSportAI.Count - 1; i >= 0; i--)
		{
			usableSportAI[i].gameObject.SetActive(ApplicationController.currentGameType != GameType.Racing);
		}

		if(GameController.gameStatus != GameStatus.SCENARIO)
		{
			// The integer Random.Range excludes its upper bound unless both bounds are equal. With
			// maxAICount 6 and 20 normal cars, min(6, 10) = 6 gives exactly 6. With 8 normal cars,
			// min(6, 4) = 4 gives 4 or 5. Attempts on an unsuitable spot are skipped, so fewer
			// cars may appear.
			int aiCount = Random.Range(Mathf.Min(maxAICount, totalNormalAI / 2), maxAICount);
			for(int i = 0; i < aiCount; i++)
			{
				int randomLaneIndex = Random.Range(0, 4);
				int aiIndex = Random.Range(0, usableNormalAI.Count);
				float distance = Random.Range(50f, 150f);
				if(usableNormalAI[aiIndex].type != AIType.SPORT)
				{
					if(isPositionSuitable(randomLaneIndex, carController.carTransform.position.z + distance, usableNormalAI[aiIndex]))
					{
						placeCar(usableNormalAI[aiIndex], randomLaneIndex, distance);
					}
				}
			}
		}

		if(ApplicationController.currentGameType == GameType.Racing)
		{
			// Racers are placed after the pools were reset, so their lists are complete again.
			setRacers(RacingController.instance.currentRace);
		}
	}

	/// <summary>
	/// Frees every police car on the road and leaves other traffic in place.
	/// </summary>
	public void resetAllPoliceAIs()
	{
		activePoliceCount = 0;

		for(int i = activeAI.Count - 1; i >= 0; i--)
		{
			if(activeAI[i].type == AIType.POLICE)
			{
				makeReusable(activeAI[i]);
			}
		}
	}

	public static void hideTraffic()
	{
		instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// Lays racers out in a grid of rows 10 apart. With lanes starting at 0, the first row fills
	/// lanes 0, 1 and 3, leaving lane 2 empty. The fourth racer then starts a new row at lane 0,
	/// distance -10. A lone racer starts in lane 1. A racer is matched when its GameObject name
	/// equals the racer data's vehicleName.
	/// </summary>
	public void setRacers(RaceData race)
	{
		int startLane = 0;
		float startDistance = 0f;

		if(race.racers.Length == 1)
		{
			startLane = 1;
		}

		for(int i = 0; i < race.racers.Length; i++)
		{
			for(int j = 0; j < usableRacerAI.Count; j++)
			{
				if(usableRacerAI[j].name == RacingController.instance.getRacerDataFromName(race.racers[i]).vehicleName)
				{
					usableRacerAI[j].actionMode = true;
					usableRacerAI[j].raceDistance = RacingController.instance.currentRace.distance;
					usableRacerAI[j].actionDifficulty = RacingController.instance.currentRace.difficulty;
					usableRacerAI[j].speed = carController.currentSpeed;
					placeCar(usableRacerAI[j], startLane, startDistance);

					startLane++;

					if(startLane == 2 && startDistance == 0)
					{
						startLane++;
					}

					if(startLane > 3)
					{
						startLane = 0;
						startDistance -= 10f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves every active car back by moveSize along Z, which keeps their relative spacing. It also
	/// adds the level's length, not moveSize, to each car's totalDistance.
	/// </summary>
	public void moveTraffic(float moveSize)
	{
		for(int i = activeAI.Count - 1; i >= 0; i--)
		{
			activeAI[i].totalDistance += LevelController.instance.levelLength;
			activeAI[i].transform.position = new Vector3(activeAI[i].transform.position.x, activeAI[i].transform.position.y, activeAI[i].transform.position.z - moveSize);
		}
	}

	/// <summary>
	/// Adds one car every 10 seconds. For example, a cap of 6 reaches 20 normal cars after 140
	/// seconds.
	/// </summary>
	private IEnumerator increaseMaxAICount()
	{
		while(true)
		{
			yield return new WaitForSeconds(10f);

			maxAICount++;

			if(maxAICount > totalNormalAI)
			{
				maxAICount = totalNormalAI;
			}
		}
	}

	private IEnumerator increaseMaxSportAICount()
	{
		while(true)
		{
			yield return new WaitForSeconds(30f);
			
			maxSportAICount++;
			
			if(maxSportAICount > 5)
			{
				maxSportAICount = 5;
			}
		}
	}

	/// <summary>
	/// Difficulty grows by 0.01 every 2 seconds. Starting at 0.1, it reaches 1 after 180 seconds,
	/// which adds one to maxPoliceCount about every 20 seconds.
	/// </summary>
	private IEnumerator increaseMaxPoliceCount()
	{
		while(true)
		{
			yield return new WaitForSeconds(2f);

			policeDifficulty += 0.01f;
			if(policeDifficulty > 1f)
			{
				policeDifficulty = 1f;
			}

			maxPoliceCount = Mathf.FloorToInt(policeDifficulty * 10);
			
			// A spawn is scheduled only when none is pending and there is room under the cap. The
			// delay is (1 - d) * 5 seconds, so 3.5 seconds at d = 0.3.
			if(activePoliceCount < maxPoliceCount && nextPoliceSpawnTime == 0f)
			{
				nextPoliceSpawnTime = Time.time + ((1f - policeDifficulty) * 5f);
			}
		}
	}

	/// <summary>
	/// Each of the three spawn checks places at most one car per frame. A check that fails simply
	/// tries again with new random picks on the next frame.
	/// </summary>
	private void Update()
	{
		if(GameController.gameStatus != GameStatus.INGAME && GameController.gameStatus != GameStatus.SCENARIO)
			return;

		if(activeAI.Count < maxAICount && usableNormalAI.Count > 0 && Time.time > nextAISpawnTime)
		{
			int randomLaneIndex = Random.Range(0, 4);
			int aiIndex = Random.Range(0, usableNormalAI.Count);
			float distance = Random.Range(-100f, minSpawnDistance);
			// A car slower than the player is moved 300 ahead, to between 200 and 280 in front, so
			// the player catches up with it. Faster cars come from behind.
			if(usableNormalAI[aiIndex].topSpeed < carController.currentSpeed)
			{
				distance += maxSpawnDistance;
			}
			if(isPositionSuitable(randomLaneIndex, carController.carTransform.position.z + distance, usableNormalAI[aiIndex]))
			{
				if(carController.currentSpeed > 0f && trafficSpeed > 0f)
				{
					// For example, a speed of 200 gives a 0.25 second interval, while a speed of
					// 50 gives 1, clamped to 0.5. The timer advances only on a successful
					// placement.
					AISpawnInterval = Mathf.Clamp(50f / carController.currentSpeed, 0.03f, 0.5f);
				}
				else
				{
					AISpawnInterval = 1f;
				}

				nextAISpawnTime = Time.time + AISpawnInterval;
				placeCar(usableNormalAI[aiIndex], randomLaneIndex, distance);
			}
		}

		if(activeSportAICount < maxSportAICount && usableSportAI.Count > 0 && Time.time > nextSportAISpawnTime)
		{
			int randomLaneIndex = Random.Range(0, 4);
			int aiIndex = Random.Range(0, usableSportAI.Count);
			float distance = Random.Range(-100f, minSpawnDistance);
			// The float Random.Range includes both ends, so a sport car spawns ahead in about one
			// case in five.
			distance += Random.Range(0f, 1f) > .8f ? maxSpawnDistance : 0f;
			if(isPositionSuitable(randomLaneIndex, carController.carTransform.position.z + distance, usableSportAI[aiIndex]))
			{
				nextSportAISpawnTime = Time.time + 30f;
				activeSportAICount++;
				placeCar(usableSportAI[aiIndex], randomLaneIndex, distance);
			}
		}
		if(policeActive && nextPoliceSpawnTime > 0f && Time.time > nextPoliceSpawnTime && activePoliceCount < maxPoliceCount && usablePoliceAI.Count > 0)
		{
			int randomLaneIndex = Random.Range(0, 4);
			int aiIndex = Random.Range(0, usablePoliceAI.Count);
			bool canSpawnPolice = true;

            // Scenario games spawn only level 2 police. Otherwise, difficulty below 0.5 allows
            // level 1 or lower, below 0.8 allows level 2 or lower, and above that allows any
            // level.
            if (GameController.gameStatus == GameStatus.SCENARIO) {
                if (usablePoliceAI[aiIndex].level != 2) {
					canSpawnPolice = false;
                }
            } else {
                if(policeDifficulty < .5f)
				{
					if(usablePoliceAI[aiIndex].level > 1)
					{
						canSpawnPolice = false;
					}
				}
				else if(policeDifficulty < .8f)
				{
					if(usablePoliceAI[aiIndex].level > 2)
					{
						canSpawnPolice = false;
					}
				}
            }

			if(canSpawnPolice)
			{
				float distance = Random.Range(-100f, minSpawnDistance);
		        // The first police car, or one whose speed field is below the player's, spawns
		        // ahead of the player.
		        if(activePoliceCount < 1 || usablePoliceAI[aiIndex].speed < carController.currentSpeed)
		        {
		            distance += maxSpawnDistance;
		        }
				if(isPositionSuitable(randomLaneIndex, carController.carTransform.position.z + distance, usablePoliceAI[aiIndex]))
				{
					// Only Police games run increaseMaxPoliceCount. Racing therefore schedules its
					// own next police spawn here, while other modes wait for the coroutine.
					if(ApplicationController.currentGameType == GameType.Racing)
					{
						nextPoliceSpawnTime = Time.time + ((1f - policeDifficulty) * 5f);
					}
					else
					{
						nextPoliceSpawnTime = 0f;
					}

					activePoliceCount++;

					usablePoliceAI[aiIndex].actionMode = true;
					usablePoliceAI[aiIndex].actionDifficulty = policeDifficulty;
					placeCar(usablePoliceAI[aiIndex], randomLaneIndex, distance);
				}
			}
		}
	}

	/// <summary>
	/// Takes the car out of its usable list, adds it to activeAI, puts it in a lane and sets its
	/// speed factors. resetAI runs before isActive is set.
	/// </summary>
	private void placeCar(AIController ai, int laneIndex, float distance)
	{
		if(ai.type == AIType.POLICE)
		{
			usablePoliceAI.Remove(ai);
		}
		else if(ai.type == AIType.RACER)
		{
			usableRacerAI.Remove(ai);
		}
		else if(ai.type == AIType.SPORT)
		{
			usableSportAI.Remove(ai);
		}
		else
		{
			usableNormalAI.Remove(ai);
		}

		activeAI.Add(ai);

		ai.currentLaneIndex = laneIndex;
		ai.targetLaneIndex = laneIndex;
		// Cars above level 2 get a random sideways offset of up to 0.4 from the lane centre.
		ai.nextLanePosition = lanePositions[laneIndex] + (ai.level > 2 ? Random.Range(-0.4f, 0.4f) : 0f);
		ai.transform.position = new Vector3(ai.nextLanePosition, 0f, carController.carTransform.position.z + distance);

		bool needSmallerSpeed = false;
		// Lanes 0 and 1 are marked when trafficDirRight is set, and lanes 2 and 3 when it is not.
		// On two-way roads, marked cars get 40% of trafficSpeed and setProperties(false).
		if(DataController.instance.trafficDirRight && laneIndex < 2)
		{
			needSmallerSpeed = true;
		}
		if(!DataController.instance.trafficDirRight && laneIndex > 1)
		{
			needSmallerSpeed = true;
		}
		if(ApplicationController.currentLaneType == LaneType.Twoway && needSmallerSpeed)
		{
			ai.trafficSpeed = trafficSpeed * 0.4f;
			ai.trafficMobility = trafficMobility;
			ai.setProperties(false);
		}
		else
		{
			if(ai.type == AIType.SPORT)
			{
				// Sport cars are kept between 0.7 and 1 in speed, and their mobility is doubled
				// with a cap of 1, so 0.3 becomes 0.6 and 0.6 becomes 1.
				ai.trafficSpeed = Mathf.Clamp(trafficSpeed, 0.7f, 1f);
				ai.trafficMobility = Mathf.Clamp01(trafficMobility * 2f);
			}
			else
			{
				ai.trafficSpeed = trafficSpeed;
				ai.trafficMobility = trafficMobility;
			}
			ai.setProperties(true);
		}

		resetAI(ai);

		ai.isActive = true;
	}

	/// <summary>
	/// Clears crash and blink state, turns stop lights and signals off, and re-enables every
	/// renderer.
	/// </summary>
	private void resetAI(AIController ai)
	{
		ai.isCrashed = false;
		ai.yRotation = 0f;
		ai.currentBlinkDuration = 0f;
		ai.totalBlinkDuration = 0f;
		ai.canGiveScore = true;

		ai.switchStops(false);
		ai.switchSignals(false);

		for(int i = 0, length = ai.renderers.Length; i < length; i++)
		{
			ai.renderers[i].enabled = true;
		}
	}

	/// <summary>
	/// Finds the nearest car in the same lane in this car's driving direction: larger Z for
	/// same-direction cars, smaller Z otherwise. The strict comparisons exclude the car itself, and
	/// cars 10000 or more away are ignored. The reported position is the other car's rear, Z minus
	/// halfLength.
	/// </summary>
	public bool getNextCar(AIController thisCar, out float positionZ, out float speed, out bool isPolice)
	{
		int laneIndex = thisCar.currentLaneIndex;
		float aiPositionZ = thisCar.aiTransform.position.z;
		float minDistance = 10000f;
		AIController closestAI = null;
		float aiPositionZ2 = 0f;

		for(int i = 0; i < activeAI.Count; i++)
		{
			if(activeAI[i].currentLaneIndex == laneIndex)
			{
				aiPositionZ2 = activeAI[i].aiTransform.position.z;
				if(thisCar.isSameDirection)
				{
					if(aiPositionZ2 > aiPositionZ && aiPositionZ2 - aiPositionZ < minDistance)
					{
						minDistance = aiPositionZ2 - aiPositionZ;
						closestAI = activeAI[i];
					}
				}
				else
				{
					if(aiPositionZ2 < aiPositionZ && aiPositionZ - aiPositionZ2 < minDistance)
					{
						minDistance = aiPositionZ - aiPositionZ2;
						closestAI = activeAI[i];
					}
				}
			}
		}

		// The player counts as the car ahead (lower Z for oncoming cars) only when nearer than
		// every AI found; the returned position is the player's rear end.
		if(carController.currentLaneIndex == laneIndex)
		{
			if(thisCar.isSameDirection ? carController.getPosition().z > aiPositionZ : carController.getPosition().z < aiPositionZ)
			{
				if(Mathf.Abs(carController.getPosition().z - aiPositionZ) < minDistance)
				{
					positionZ = carController.getPosition().z - carController.halfLength;
					speed = carController.currentSpeed;
					isPolice = false;
					return true;
				}
			}
		}

		if(closestAI != null)
		{
			positionZ = closestAI.aiTransform.position.z - closestAI.halfLength;
			speed = closestAI.speed;
			isPolice = closestAI.type == AIType.POLICE;
			return true;
		}

		positionZ = 0f;
		speed = 0f;
		isPolice = false;
		return false;
	}

	/// <summary>
	/// Checks whether the lane is clear around aiCar with a 2 unit margin, widened by relative
	/// speed. The zone reaches further behind by how much faster the other car is, and further
	/// ahead by how much faster aiCar is, each clamped to 0 to 200. On success, distance is the Z
	/// of the nearest rear ahead, not a gap. With nothing ahead, it is float.MaxValue with speed
	/// 1000.
	/// </summary>
	public bool getAICarInArea(int laneIndex, AIController aiCar, out float speed, out float distance)
	{
		//using Formula: s1 = s0 + vt
		float aiCarLength = aiCar.positionZ + aiCar.halfLength;
		float aiCarRearEnd = aiCar.positionZ - aiCar.halfLength;
		float checkBehind = aiCarRearEnd - 2f;
		float checkAhead = aiCarLength + 2f;
		float minPositionZ = float.MaxValue;
		float headPositionZ = 0f;
		float tailPositionZ = 0f;
		float minSpeed = 1000f;
		bool result = true;

		for(int i = 0; i < activeAI.Count; i++)
		{
			if(activeAI[i].currentLaneIndex == laneIndex)
			{
				// For example, aiCar at Z 100 with halfLength 2 and speed 30, beside a car doing
				// 50, is checked behind down to 96 - 20 = 76.
				float predictCheckBehind = Mathf.Clamp(activeAI[i].speed - aiCar.speed, 0f, 200f);
				float predictCheckAhead = Mathf.Clamp(aiCar.speed - activeAI[i].speed, 0f, 200f);

				headPositionZ = activeAI[i].transform.position.z + activeAI[i].halfLength;
				tailPositionZ = activeAI[i].transform.position.z - activeAI[i].halfLength;

				if(headPositionZ >= checkBehind - predictCheckBehind && tailPositionZ <= checkAhead + predictCheckAhead)
				{
					result = false;
					break;
				}
				
				if(tailPositionZ > aiCarLength && tailPositionZ < minPositionZ)
				{
					minPositionZ = tailPositionZ;
					minSpeed = activeAI[i].speed;
				}
			}
		}

		// The player's car is ignored when the asking car is police.
		if(carController.currentLaneIndex == laneIndex && aiCar.type != AIType.POLICE)
		{
			float predictCheckBehind = Mathf.Clamp(carController.currentSpeed - aiCar.speed, 0f, 200f);
			float predictCheckAhead = Mathf.Clamp(aiCar.speed - carController.currentSpeed, 0f, 200f);

			headPositionZ = carController.getPosition().z + carController.halfLength;
			tailPositionZ = carController.getPosition().z - carController.halfLength;
			
			if(headPositionZ >= checkBehind - predictCheckBehind && tailPositionZ <= checkAhead + predictCheckAhead)
			{
				result = false;
			}
			else if(tailPositionZ > aiCarLength && tailPositionZ < minPositionZ)
			{
				minPositionZ = tailPositionZ;
				minSpeed = carController.currentSpeed;
			}
		}

		if(result)
		{
			distance = minPositionZ;
			speed = minSpeed;
			return true;
		}
		else
		{
			speed = 0f;
			distance = 0f;
			return false;
		}
	}

	/// <summary>
	/// Same overlap test as getAICarInArea, but with a 1 unit margin and no speed prediction. The
	/// player is checked for every car type.
	/// </summary>
	public bool checkLaneAvailable(int laneIndex, AIController aiCar)
	{
		float aiCarLength = aiCar.positionZ + aiCar.halfLength;
		float aiCarRearEnd = aiCar.positionZ - aiCar.halfLength;
		float checkBehind = aiCarRearEnd - 1f;
		float checkAhead = aiCarLength + 1f;

		float headPositionZ = 0f;
		float tailPositionZ = 0f;
		bool result = true;

		for(int i = 0; i < activeAI.Count; i++)
		{
			if(activeAI[i].currentLaneIndex == laneIndex)
			{
				headPositionZ = activeAI[i].transform.position.z + activeAI[i].halfLength;
				tailPositionZ = activeAI[i].transform.position.z - activeAI[i].halfLength;

				if(headPositionZ >= checkBehind && tailPositionZ <= checkAhead)
				{
					result = false;
					break;
				}
			}
		}

		if(carController.currentLaneIndex == laneIndex)
		{
			headPositionZ = carController.getPosition().z + carController.halfLength;
			tailPositionZ = carController.getPosition().z - carController.halfLength;

			if(headPositionZ >= checkBehind && tailPositionZ <= checkAhead)
			{
				result = false;
			}
		}

		return result;
	}

	// get distance from police (only when police are nearby)
	public float getPoliceDistance(out int level1Count, out int level2Count, out int level3Count)
	{
		level1Count = level2Count = level3Count = 0;

		float minDistance = 100;
		for(int i = 0; i < activeAI.Count; i++)
		{
			if(activeAI[i].type == AIType.POLICE)
			{
				float currentDistance = carController.carTransform.position.z - activeAI[i].transform.position.z;
				if(currentDistance >= 0)
				{
					if(currentDistance < minDistance)
					{
						minDistance = currentDistance;
					}
				}

				if(activeAI[i].level == 1)
				{
					level1Count++;
				}
				else if(activeAI[i].level == 2)
				{
					level2Count++;
				}
				else if(activeAI[i].level == 3)
				{
					level3Count++;
				}
			}
		}

		return minDistance;
	}

	/// <summary>
	/// Rejects a spawn whose extent comes within 50 of any active car in the lane. The player is
	/// not checked. With both halfLengths at 2 and a car at 100, any candidate Z from 46 to 154 is
	/// refused.
	/// </summary>
	private bool isPositionSuitable(int laneIndex, float positionZ, AIController ai)
	{
		float aiLength = ai.halfLength;
		for(int i = 0; i < activeAI.Count; i++)
		{
			float activeLength = activeAI[i].halfLength;
			if(activeAI[i].currentLaneIndex == laneIndex)
			{
				float activePositionZ = activeAI[i].aiTransform.position.z;
				if(positionZ - aiLength <= activePositionZ + activeLength + 50f && positionZ + aiLength >= activePositionZ - activeLength - 50f)
				{
					return false;
				}
			}
		}
		return true;
	}

	public virtual void makeReusable(AIController ai)
	{
		// This is the car's own resetAI, not the private method of the same name in this class.
		ai.resetAI();
		activeAI.Remove(ai);
		
		if(ai.type == AIType.POLICE)
		{
			// resetTraffic and resetAllPoliceAIs zero activePoliceCount before freeing cars, so
			// cars they free are not counted as eliminated.
			if(ApplicationController.currentGameType == GameType.Police && activePoliceCount > 0)
			{
				GameController.eliminatedPolice++;
			}

			// A reset zeroes the counter before it frees the cars, so it is not taken below zero.
			activePoliceCount = Mathf.Max(activePoliceCount - 1, 0);
			usablePoliceAI.Add(ai);
		}
		else if(ai.type == AIType.RACER)
		{
			usableRacerAI.Add(ai);
		}
		else if(ai.type == AIType.SPORT)
		{
			activeSportAICount = Mathf.Max(activeSportAICount - 1, 0);
			
			usableSportAI.Add(ai);
		}
		else
		{
			usableNormalAI.Add(ai);
		}
	}

    /// <summary>
    /// Applies the same siren audio rule as Start whenever the effects volume changes.
    /// </summary>
    private void sfxVolumeChanged(float volume) {
        for (int i = 0; i < transform.childCount; i++)
		{
			AIController ai = transform.GetChild(i).GetComponent<AIController>();
            if (ai.sirenLights != null)
                ai.sirenLights.audio.enabled = volume > 0f;
        }
    }

    /// <summary>
    /// Subscribing here and leaving in OnDisable means volume changes made while hideTraffic has
    /// the object inactive are not applied.
    /// </summary>
    void OnEnable() {
        DataController.sfxVolumeChanged += sfxVolumeChanged;
    }

    void OnDisable() {
        DataController.sfxVolumeChanged -= sfxVolumeChanged;
    }
}
