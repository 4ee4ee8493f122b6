// Stand-in for the Google Play Games SDK's PlayGamesPlatform: no service; sign-in goes through UnityEngine.Social.
using UnityEngine;

namespace GooglePlayGames
{
    public static class PlayGamesPlatform
    {
        public static bool DebugLogEnabled = false;

        public static void Activate()
        {
            Debug.Log("PlayGamesPlatform: activated (local player, no service)");
        }
    }
}
