// Stand-in for the engine's Social API (UnityEngine.Social): a local player, scores and achievements kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly ILocalUser _localUser = new LocalUser();

        // The best score of each board, and the best progress of each achievement.
        private static SortedDictionary<string, long> _scores = new SortedDictionary<string, long>(StringComparer.Ordinal);
        private static SortedDictionary<string, double> _achievements = new SortedDictionary<string, double>(StringComparer.Ordinal);

        public static ILocalUser localUser
        {
            get { return _localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            long best;
            if (!_scores.TryGetValue(board, out best) || score > best)
            {
                _scores[board] = score;
            }
            // This is always true, whereas the engine's Social API reports the platform's answer,
            // which may be failure.
            callback(true);
        }

        public static void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            double best;
            if (!_achievements.TryGetValue(achievementId, out best) || progress > best)
            {
                _achievements[achievementId] = progress;
            }
            callback(true);
        }

        public static void ShowLeaderboardUI()
        {
            // This logs the kept scores instead of opening the platform's leaderboard view.
            Debug.Log("Social: leaderboards: " + Join(_scores));
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements: " + Join(_achievements));
        }

        private static string Join<T>(SortedDictionary<string, T> entries)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, T> entry in entries)
            {
                parts.Add(entry.Key + " = " + entry.Value);
            }
            return parts.Count == 0 ? "none" : string.Join(", ", parts);
        }
    }
}
