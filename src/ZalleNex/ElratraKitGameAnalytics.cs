/*
 * Configures GameAnalytics for whichever of iOS and Android have a game key, turns on info
 * logging, then instantiates the GameAnalytics prefab held by ElratraKit.instance.
 */
using UnityEngine;
using GameAnalyticsSDK;

namespace ZalleNex
{
    public class ElratraKitGameAnalytics
    {
        public static void Init()
        {
            if (ElratraKit.settings.GameAnalyticsIOSGameKey != string.Empty)
            {
                GameAnalyticsAddPlatform(RuntimePlatform.IPhonePlayer, ElratraKit.settings.GameAnalyticsIOSGameKey, ElratraKit.settings.GameAnalyticsIOSSecretKey);
            }
            
            if (ElratraKit.settings.GameAnalyticsAndroidGameKey != string.Empty)
            {
                GameAnalyticsAddPlatform(RuntimePlatform.Android, ElratraKit.settings.GameAnalyticsAndroidGameKey, ElratraKit.settings.GameAnalyticsAndroidSecretKey);
            }

            GameAnalytics.SettingsGA.InfoLogBuild = true;
            GameAnalytics.SettingsGA.InfoLogEditor = true;
            GameObject.Instantiate(ElratraKit.instance.GameAnalyticsPrefab);
        }
        
        /// <summary>
        /// Adds the platform only if absent, so repeated Init calls reuse its slot; the keys and
        /// the build, set to Application.version, are then written at that platform's index.
        /// Example: with Android already first in the list, index is 0 and slot 0 gets the Android
        /// keys.
        /// </summary>
        private static void GameAnalyticsAddPlatform(RuntimePlatform platform, string gameKey, string secretKey)
        {
            if (!GameAnalytics.SettingsGA.Platforms.Contains(platform))
                GameAnalytics.SettingsGA.AddPlatform(platform);

            int index = GameAnalytics.SettingsGA.Platforms.IndexOf(platform);
            GameAnalytics.SettingsGA.UpdateGameKey(index, gameKey);
            GameAnalytics.SettingsGA.UpdateSecretKey(index, secretKey);
            GameAnalytics.SettingsGA.Build[index] = Application.version;
            
            Debug.Log("ElratraKit: Adding " + platform + " Platform to GameAnalytics with version " + Application.version);
        }
    }
}
