/*
 * Connects Tenjin only when settings exist with a non-empty API key; Tenjin.getInstance caches per
 * key, so reconnects reuse one instance.
 */
using UnityEngine;

namespace ZalleNex
{
    public class ElratraKitTenjin
    {
        public static void Connect()
        {
            if (ElratraKit.settings != null && ElratraKit.settings.TenjinApiKey != string.Empty) {
                Debug.Log("ElratraKit: Connecting Tenjin");
                Tenjin.getInstance(ElratraKit.settings.TenjinApiKey).Connect();
            }
        }
    }
}
