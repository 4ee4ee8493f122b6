/*
 * Wraps one MoPub banner ad unit. The constructor loads its plugins and subscribes to
 * MoPubManager's banner events. Show creates the banner at the bottom centre and displays it,
 * while Hide hides and destroys it, so each Show builds a fresh banner. Destroy detaches the
 * events and drops the callbacks.
 */
using UnityEngine;

namespace ZalleNex
{
    public class ElratraKitAdsBanner
    {
        /// <summary>
        /// One-shot: invoked with the banner height on the next load event, then cleared.
        /// </summary>
        public System.Action<float> OnAdShown = null;
        public System.Action OnAdClicked = null;

        private string _adUnit;
        
        public ElratraKitAdsBanner(string adUnit)
        {
            Debug.Log("Creating banner for ad unit " + adUnit);

            _adUnit = adUnit;
            
            MoPub.loadBannerPluginsForAdUnits(new[] { _adUnit });

            RegisterEvents();
        }

        public void Show()
        {
            Debug.Log("Showing banner for ad unit " + _adUnit);
            
            MoPub.createBanner(_adUnit, MoPubAdPosition.BottomCenter);
            MoPub.showBanner(_adUnit, true);
        }

        public void Hide()
        {
            Debug.Log("Hiding banner for ad unit " + _adUnit);

            MoPub.showBanner(_adUnit, false);
            MoPub.destroyBanner(_adUnit);
        }
        
        public void Destroy()
        {
            // Hides first, which also destroys the native banner, before detaching events.
            Hide();
            
            Debug.Log("Destroying banner for ad unit " + _adUnit);

            UnregisterEvents();
            
            OnAdShown = null;
            OnAdClicked = null;
        }

        private void RegisterEvents()
        {
            MoPubManager.onAdLoadedEvent += OnMoPubAdLoaded;
            MoPubManager.onAdFailedEvent += OnMoPubAdFailed;
            MoPubManager.onAdClickedEvent += OnMoPubAdClicked;
        }

        private void UnregisterEvents()
        {
            MoPubManager.onAdLoadedEvent -= OnMoPubAdLoaded;
            MoPubManager.onAdFailedEvent -= OnMoPubAdFailed;
            MoPubManager.onAdClickedEvent -= OnMoPubAdClicked;
        }

        private void OnMoPubAdFailed(string adUnit)
        {
            // MoPubManager raises its events for every ad unit, so handlers ignore units other
            // than this one.
            if (adUnit != _adUnit) return;

            Debug.Log("Banner ad failed: " + adUnit);
        }

        /// <summary>
        /// The event carries a height but no ad unit; clearing the callback afterwards means only
        /// the first load after each ShowBanner reaches the caller.
        /// </summary>
        private void OnMoPubAdLoaded(float height)
        {
            Debug.Log("Banner ad loaded (height : " + height + ").");
        
            if (OnAdShown != null)
            {
                OnAdShown.Invoke(height);
            }
            
            OnAdShown = null;
        }

        private void OnMoPubAdClicked(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Banner ad clicked.");
        
            if (OnAdClicked != null) OnAdClicked.Invoke();
        }
    }
}
