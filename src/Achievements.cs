/*
 * Queues achievement names without duplicates, then sends each queued name to the unlock call when
 * asked to.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Achievements : MonoBehaviour {
	public static List<string> pendingAchievements;

	public static void prepareAchievementForUnlock(string achievement) {
		if(pendingAchievements == null) {
			pendingAchievements = new List<string>();
		}

		if(!pendingAchievements.Contains(achievement)) {
			pendingAchievements.Add(achievement);
		}
	}

	public static void unlockPendingAchievements() {
		if(pendingAchievements == null || pendingAchievements.Count == 0) {
			return;
		}

		// Each unlock call sends every name still in the list.
		foreach(var achievement in pendingAchievements) {
			GarnodorTools.PGS.UnlockAchievement(achievement, true);
		}
	}
}
