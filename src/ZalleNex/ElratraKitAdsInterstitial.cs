/*
 * Keeps one MoPub interstitial unit loaded. The constructor subscribes to MoPubManager's
 * interstitial events and requests an ad at once, and every dismissal, expiry or load failure
 * requests the next one. IsLoaded tracks readiness between a request and its load event, and
 * ElratraKitAds reads it before calling Show. Completion is reported through a one-shot OnComplete
 * fired on dismissal.
 */
using UnityEngine;

namespace ZalleNex
{
    public class ElratraKitAdsInterstitial
    {
        public System.Action OnComplete = null;
        
        public System.Action OnAdClicked = null;

        public System.Action OnAdLoaded = null;

        public System.Action OnAdFailed = null;
        
        private string _adUnit;

        /// <summary>
        /// Public field: false from each request until the matching load event sets it true.
        /// </summary>
        public bool IsLoaded = false;

        public ElratraKitAdsInterstitial(string adUnit)
        {
            Debug.Log("Creating an interstitial for ad unit " + adUnit);

            _adUnit = adUnit;
            
            MoPub.loadInterstitialPluginsForAdUnits(new[] { _adUnit });
            
            RegisterEvents();
            
            Fetch();
        }
        
        /// <summary>
        /// Clears readiness first so ElratraKitAds will not call Show on an ad that is being
        /// replaced.
        /// </summary>
        protected void Fetch()
        {
            Debug.Log("Fetching interstitial for ad unit " + _adUnit);

            IsLoaded = false;
            
            MoPub.requestInterstitialAd(_adUnit, string.Empty);
        }

        public void Show()
        {
            Debug.Log("Displaying interstitial for ad unit " + _adUnit);

            MoPub.showInterstitialAd(_adUnit);
        }

        /// <summary>
        /// Requests the next ad before running the callback, so a new one is loading while the game
        /// resumes; the callback is cleared so it fires once.
        /// </summary>
        private void Complete()
        {
            Fetch();
            
            if (OnComplete != null) OnComplete();
            OnComplete = null;
        }

        public void Destroy()
        {
            Debug.Log("Destroying interstitial for ad unit " + _adUnit);

            UnregisterEvents();
            
            OnComplete = null;
            OnAdClicked = null;
            OnAdFailed = null;
            OnAdLoaded = null;
        }

        /// <summary>
        /// The handlers stay attached until Destroy, and MoPubManager's static events keep this
        /// object referenced meanwhile.
        /// </summary>
        private void RegisterEvents()
        {
            MoPubManager.onInterstitialLoadedEvent += OnMoPubLoadedEvent;
            MoPubManager.onInterstitialClickedEvent += OnMoPubClickedEvent;
            MoPubManager.onInterstitialDismissedEvent += OnMoPubClosedEvent;
            MoPubManager.onInterstitialExpiredEvent += OnMoPubExpiredEvent;
            MoPubManager.onInterstitialFailedEvent += OnMoPubFailedEvent;
        }

        private void UnregisterEvents()
        {
            MoPubManager.onInterstitialLoadedEvent -= OnMoPubLoadedEvent;
            MoPubManager.onInterstitialClickedEvent -= OnMoPubClickedEvent;
            MoPubManager.onInterstitialDismissedEvent -= OnMoPubClosedEvent;
            MoPubManager.onInterstitialExpiredEvent -= OnMoPubExpiredEvent;
            MoPubManager.onInterstitialFailedEvent -= OnMoPubFailedEvent;
        }

        private void OnMoPubLoadedEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Interstitial ad loaded for ad unit " + _adUnit);

            IsLoaded = true;

            if (OnAdLoaded != null)
            {
                OnAdLoaded();
            }
        }

        private void OnMoPubClickedEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Interstitial ad clicked for ad unit " + _adUnit);
        
            if (OnAdClicked != null)
            {
                OnAdClicked();
            }
        }

        /// <summary>
        /// Dismissal is the only path to Complete, so OnComplete stays pending until the shown ad
        /// is closed.
        /// </summary>
        private void OnMoPubClosedEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Interstitial ad for ad unit " + _adUnit + " displayed succesfully.");
            
            Complete();
        }

        private void OnMoPubExpiredEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Interstitial ad for ad unit " + _adUnit + " expired. Reloading ...");
            
            Fetch();
        }
        
        /// <summary>
        /// The failure event passes a message rather than an ad unit, so the unit is matched by
        /// searching the message for its ID; a failure both re-requests and notifies OnAdFailed.
        /// </summary>
        private void OnMoPubFailedEvent(string errorMsg)
        {
            if (!errorMsg.Contains(_adUnit)) return;
            
            Debug.Log("Interstitial ad for ad unit " + _adUnit + " failed to load.");
            
            Fetch();

            if (OnAdFailed != null) OnAdFailed();
        }
    }
}
