// Stand-in for the Steam client and the game's SteamManager wrapper of it, which are not here. Steam is off
// (IsDisabled is true): stats, achievements and leaderboard scores are kept in memory and logged; nothing
// reaches a server, and nothing reports a purchase or ownership.
using System.Collections.Generic;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>True: there is no Steam client here.</summary>
    public static bool IsDisabled
    {
        get { return true; }
    }

    public static class StatsAndAchievements
    {
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        static readonly HashSet<string> unlocked = new HashSet<string>();

        public static void SetStatValue(string name, int value)
        {
            stats[name] = value;
            Debug.Log("SteamManager (offline): stat " + name + " = " + value);
        }

        public static void UnlockAchievement(string name)
        {
            if (unlocked.Add(name))
                Debug.Log("SteamManager (offline): achievement " + name + " unlocked");
        }

        public static int GetStatValue(string name)
        {
            int value;
            return stats.TryGetValue(name, out value) ? value : 0;
        }

        public static bool IsAchievementUnlocked(string name)
        {
            return unlocked.Contains(name);
        }
    }

    public static class Leaderboards
    {
        static readonly Dictionary<string, int> scores = new Dictionary<string, int>();

        /// <summary>Keeps the score: always when forceUpdate, else only if it beats the kept one.</summary>
        public static void UpdateLeaderboardScore(string leaderboard, int score, bool forceUpdate)
        {
            int kept;
            if (forceUpdate || !scores.TryGetValue(leaderboard, out kept) || score > kept)
                scores[leaderboard] = score;
            Debug.Log("SteamManager (offline): leaderboard " + leaderboard + " score " + score);
        }

        /// <summary>The kept score, or null if none was sent.</summary>
        public static int? GetLeaderboardScore(string leaderboard)
        {
            int kept;
            return scores.TryGetValue(leaderboard, out kept) ? kept : (int?)null;
        }
    }
}
