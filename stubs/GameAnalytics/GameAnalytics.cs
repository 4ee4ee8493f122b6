// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): the component and its settings, kept in memory; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public class GameAnalytics : MonoBehaviour
    {
        public static GameAnalyticsSettings SettingsGA = new GameAnalyticsSettings();
    }

    /// <summary>
    /// Platforms, the keys and Build are parallel lists: one index addresses a platform's slot in each.
    /// </summary>
    public class GameAnalyticsSettings
    {
        public bool InfoLogBuild = false;

        public bool InfoLogEditor = false;

        public List<RuntimePlatform> Platforms { get; } = new List<RuntimePlatform>();

        public List<string> Build { get; } = new List<string>();

        private readonly List<string> _gameKeys = new List<string>();

        private readonly List<string> _secretKeys = new List<string>();

        public void AddPlatform(RuntimePlatform platform)
        {
            Platforms.Add(platform);
            _gameKeys.Add(string.Empty);
            _secretKeys.Add(string.Empty);
            Build.Add(string.Empty);
        }

        public void UpdateGameKey(int index, string gameKey)
        {
            _gameKeys[index] = gameKey;
        }

        public void UpdateSecretKey(int index, string secretKey)
        {
            _secretKeys[index] = secretKey;
        }
    }
}
