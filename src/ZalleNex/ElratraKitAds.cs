/*
 * Routes game ad requests to one banner, one rewarded and one interstitial wrapper held in static
 * fields, each rebuilt by Init from the IDs in ElratraKit.settings. The show methods guard against
 * a missing or unloaded unit, and the rewarded and interstitial paths still answer the caller's
 * callback when nothing can be shown.
 */
using UnityEngine;

namespace ZalleNex
{
    /// <summary>
    /// Static front for the three ad units; nothing can show until Init has built them from
    /// ElratraKit.settings.
    /// </summary>
    public class ElratraKitAds
    {
        private static ElratraKitAdsBanner _banner = null;
        
        private static ElratraKitAdsRewarded _rewarded = null;
        
        private static ElratraKitAdsInterstitial _interstitial = null;

        public static void Init()
        {
            Debug.Log("Initializing Ads ...");
            
            _banner = new ElratraKitAdsBanner(ElratraKit.settings.AdUnitBanner);
            
            _rewarded = new ElratraKitAdsRewarded(ElratraKit.settings.AdUnitRewarded);

            _interstitial = new ElratraKitAdsInterstitial(ElratraKit.settings.AdUnitInterstitial);
        }

        public static void ShowBanner(System.Action<float> onBannerDisplayed)
        {
            if (_banner == null) return;
            
            Debug.Log("Showing banner ...");
            
            // Replaces any earlier listener; the banner calls it once with the loaded height and
            // then drops it.
            _banner.OnAdShown = onBannerDisplayed;
            _banner.Show();
        }

        public static void HideBanner()
        {
            if (_banner == null) return;
            
            Debug.Log("Hiding banner ...");
            
            _banner.Hide();
        }

        public static bool IsRewardedVideoAvailable()
        {
            // Returns false before Init as well as while the unit has no ad ready.
            return (_rewarded != null && _rewarded.IsLoaded());
        }

        public static void ShowRewardedVideo(System.Action<bool> onComplete)
        {
            if (_rewarded == null)
            {
                Debug.Log("No registered rewarded video ad unit.");
            }
            else
            {
                if (!_rewarded.IsLoaded())
                {
                    Debug.Log("Rewarded video ad is not loaded yet.");
                }
                else
                {
                    Debug.Log("Displaying a rewarded video ad ...");
                    
                    if (onComplete != null)
                    {
                        // Added rather than assigned; the rewarded unit clears OnComplete after
                        // delivering a result, so listeners from earlier shows are dropped once a
                        // result arrives.
                        _rewarded.OnComplete += onComplete;
                    }
                    
                    _rewarded.Show();
                    
                    return;
                }
            }
            
            // Reached only when nothing was shown: the caller hears false at once, inside this
            // call.
            if (onComplete != null)
            {
                onComplete.Invoke(false);
            }
        }

        public static void ShowInterstitial(System.Action onComplete)
        {
            if (_interstitial != null && _interstitial.IsLoaded)
            {
                Debug.Log("Displaying an interstitial ad ...");
                
                // Assigned, so a newer call replaces a callback still pending from an earlier
                // show.
                _interstitial.OnComplete = onComplete;
                
                _interstitial.Show();
                
                return;
            }
            
            // With no loaded interstitial the callback runs immediately, so the game carries on as
            // if the ad had finished.
            if (onComplete != null)
            {
                onComplete.Invoke();
            }
        }
    }
}
