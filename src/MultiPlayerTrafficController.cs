using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Traffic of a multiplayer game. Every car drives a fixed loop as a function of gameTime, so both players meet
/// the same cars at the same place and a recorded crash names its car by index (aiControllers[AIIndex]).
/// Car i keeps to lane i % lanePositions.Length (plus multiplayerXOffset) at its minSpeed, starts at
/// multiplayerPositionMin and repeats every (multiplayerPositionMax - multiplayerPositionMin) units; the repeat
/// shown is the one from a quarter loop behind the player to three quarters ahead, and multiplayerOffset counts it.
/// </summary>
public class MultiPlayerTrafficController : TrafficController
{
	// AIController's factor from speed to world units per second.
	private const float speedFactor = 0.4f;

	[NonSerialized]
	public AIController[] aiControllers;

	private CarController carController;

	void Awake()
	{
		aiControllers = new AIController[transform.childCount];
		for(int i = 0; i < transform.childCount; i++)
		{
			aiControllers[i] = transform.GetChild(i).GetComponent<AIController>();
			aiControllers[i].multiplayerIndex = i;
		}
	}

	// Runs once TrafficController.Start has set the cars up: none is left in the spawn pools, and every car
	// drives its loop.
	void takeOverCars()
	{
		carController = GameController.carController;
		usableNormalAI.Clear();
		usableSportAI.Clear();
		usablePoliceAI.Clear();
		usableRacerAI.Clear();
		activeAI.Clear();

		for(int i = 0; i < aiControllers.Length; i++)
		{
			AIController ai = aiControllers[i];
			int laneIndex = i % lanePositions.Length;
			ai.currentLaneIndex = laneIndex;
			ai.targetLaneIndex = laneIndex;
			ai.nextLanePosition = lanePositions[laneIndex] + ai.multiplayerXOffset;
			ai.trafficSpeed = 1f;
			ai.trafficMobility = 0f;
			ai.actionMode = false;
			ai.setProperties(true);
			ai.multiplayerOffset = int.MinValue;
			ai.isActive = true;
			activeAI.Add(ai);
		}
	}

	// Cars are never taken off the road here: each one keeps its loop.
	public override void makeReusable(AIController ai)
	{
	}

	void LateUpdate()
	{
		if(carController == null)
		{
			takeOverCars();
		}

		// The loops start when the countdown ends.
		float loopTime = GameController.gameStatus == GameStatus.STARTING ? 0f : Mathf.Max(GameController.gameTime, 0f);
		float playerDistance = carController.totalDistance + carController.carTransform.position.z;

		for(int i = 0; i < aiControllers.Length; i++)
		{
			AIController ai = aiControllers[i];
			float loopLength = ai.multiplayerPositionMax - ai.multiplayerPositionMin;
			float firstPosition = ai.multiplayerPositionMin + ai.minSpeed * speedFactor * loopTime;
			int repeat = Mathf.CeilToInt((playerDistance - loopLength * 0.25f - firstPosition) / loopLength);

			if(repeat != ai.multiplayerOffset)
			{
				// A new repeat of the car comes into view: whole and scoring again.
				ai.multiplayerOffset = repeat;
				ai.isCrashed = false;
				ai.isColliderEnabled = true;
				ai.canGiveScore = true;
				ai.yRotation = 0f;
				ai.currentBlinkDuration = 0f;
				ai.totalBlinkDuration = 0f;
				ai.switchSignals(false);
				ai.aiTransform.rotation = Quaternion.identity;
				for(int j = 0; j < ai.renderers.Length; j++)
				{
					ai.renderers[j].enabled = true;
				}
			}

			// A crashed car leaves its loop: AIController stops it where it was hit.
			if(ai.isCrashed)
			{
				continue;
			}

			ai.speed = ai.minSpeed;
			ai.aiTransform.position = new Vector3(ai.nextLanePosition, 0f, firstPosition + repeat * loopLength - carController.totalDistance);
		}
	}
}
