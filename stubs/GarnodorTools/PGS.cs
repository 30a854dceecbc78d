// Stand-in for Google Play Games (GarnodorTools.PGS): a local player, scores, events and achievements kept in memory.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

// GameController names this namespace in a using line; it uses none of its types.
namespace GarnodorTools.PGSData { }

namespace GarnodorTools
{
    public static class PGS
    {
        private static string playerId;
        private static Dictionary<string, long> scores = new Dictionary<string, long>();
        private static Dictionary<string, long> events = new Dictionary<string, long>();
        private static List<string> achievements = new List<string>();

        // Best score per leaderboard and unlocked achievement ids, for tests to read.
        public static IReadOnlyDictionary<string, long> Scores { get { return scores; } }
        public static ReadOnlyCollection<string> Achievements { get { return achievements.AsReadOnly(); } }

        public static bool IsSignedIn { get { return playerId != null; } }

        /// <summary>
        /// Sign-in here succeeds at once, with no sign-in screen and no failure path; a Play Games
        /// sign-in can fail or be cancelled.
        /// </summary>
        public static void SignIn()
        {
            playerId = "local";
            Debug.Log("PGS: signed in as " + playerId);
            GarnodorManager.raiseAuthenticationSucceeded(playerId);
        }

        public static void ShowLeaderboards()
        {
            Debug.Log("PGS: leaderboards");
            foreach (var score in scores)
            {
                Debug.Log("PGS:   " + score.Key + " = " + score.Value);
            }
        }

        public static void SubmitScore(string leaderboardId, long score, string tag)
        {
            long best;
            if (!scores.TryGetValue(leaderboardId, out best) || score > best)
            {
                scores[leaderboardId] = score;
            }
            Debug.Log("PGS: score " + score + " submitted to " + leaderboardId + ", best " + scores[leaderboardId]);
        }

        public static void IncrementEvent(string eventId, int amount)
        {
            long total;
            events.TryGetValue(eventId, out total);
            events[eventId] = total + amount;
            Debug.Log("PGS: event " + eventId + " +" + amount + " = " + events[eventId]);
        }

        public static void UnlockAchievement(string achievementId, bool showPopup)
        {
            if (!achievements.Contains(achievementId))
            {
                achievements.Add(achievementId);
                Debug.Log("PGS: achievement unlocked " + achievementId);
            }
        }
    }
}
