/*
 * Starts the Facebook SDK from the configured app ID, or only activates the app when the SDK is
 * already running; with no ID set it does nothing.
 */
using UnityEngine;
using Facebook.Unity;

namespace ZalleNex
{
    public class ElratraKitFacebook
    {
        /// <summary>
        /// Passed as FB.Init's completion callback; it activates the app only if initialization
        /// succeeded.
        /// </summary>
        static Facebook.Unity.InitDelegate onFacebookInitialized = delegate ()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                Debug.Log("ElratraKit: Success to Initialize the Facebook SDK");
            }
            else
            {
                Debug.Log("ElratraKit: Failed to Initialize the Facebook SDK");
            }
        };

        public static void Init()
        {
            if (ElratraKit.settings.FacebookID == string.Empty) return;
    
            if (!FB.IsInitialized)
				FB.Init(
					ElratraKit.settings.FacebookID,
					null,
					true,
					true,
					true,
					false,
					true,
					null,
					"en_US",
					null,
					onFacebookInitialized
				);
			else
				FB.ActivateApp();
        }
    }
}
