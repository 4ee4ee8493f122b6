/*
 * Keeps one MoPub rewarded-video unit ready and turns its events into one true-or-false result per
 * show. Fetch only raises a flag, and a coroutine checking every second sends at most one request
 * per tick, so bursts of failures or expiries collapse into one request. A reward completes with
 * true; a close without a reward completes with false after a one-second grace. After each result
 * another ad is requested.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZalleNex
{
    /// <summary>
    /// Wraps one MoPub rewarded-video unit; requests go through a coroutine on
    /// ElratraKit.instance, so that instance must exist before construction.
    /// </summary>
    public class ElratraKitAdsRewarded
    {
        public System.Action<bool> OnComplete = null;
        
        private string _adUnit;

        /// <summary>
        /// Fallback readiness: set by the load event, cleared when a request goes out or a video is
        /// shown, and read only when the plugin query throws.
        /// </summary>
        private bool _loaded = false;
        
        /// <summary>
        /// Pending-request flag consumed by FetchRoutine; several Fetch calls before its next tick
        /// yield one request.
        /// </summary>
        private bool runFetch = false;
        
        /// <summary>
        /// Show counter; the close handler compares it to tell whether a newer show started during
        /// the grace delay.
        /// </summary>
        private int _shows = 0;
        
        /// <summary>
        /// Static, so the global rewarded-video setup runs once per process however many units are
        /// created.
        /// </summary>
        static bool _rewardedVideoInitialized = false;
        
        public ElratraKitAdsRewarded(string adUnit)
        {
            Debug.Log("Creating an rewarded video for ad unit " + adUnit);
            
            if (!_rewardedVideoInitialized)
            {
                Debug.Log("Initializing global rewarded videos settings ...");
            
                MoPub.initializeRewardedVideo();
            
                _rewardedVideoInitialized = true;
            }
            
            _adUnit = adUnit;
            
            MoPub.loadRewardedVideoPluginsForAdUnits(new[] { _adUnit });
            
            RegisterEvents();

            // Only sets the flag; Unity runs a started coroutine up to its first yield straight
            // away, so the first request goes out during construction.
            Fetch();

            ElratraKit.instance.StartCoroutine(FetchRoutine());
        }

        IEnumerator FetchRoutine()
        {
          while (true)
          {
            if (runFetch)
            {
              runFetch = false;

              Debug.Log("Fetching rewarded video for ad unit " + _adUnit);

              _loaded = false;

              MoPub.requestRewardedVideo(_adUnit, null, null, 99999.0, 99999.0);
            }
            // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the loop waits and
            // pending requests are held.
            yield return new WaitForSeconds(1.0f);
          }
        }

        private void Fetch()
        {
            runFetch = true;
        }

        public void Show()
        {
            Debug.Log("Displaying rewarded video for ad unit " + _adUnit);

            _shows++;
            MoPub.showRewardedVideo(_adUnit);

            // Marked unready after showing so the fallback path of IsLoaded does not offer the
            // same video again.
            _loaded = false;
        }

        /// <summary>
        /// Invokes then clears OnComplete so each caller hears one result; a later call in the same
        /// cycle finds it null and only requests a new ad.
        /// </summary>
        private void Complete(bool complete)
        {
            if (OnComplete != null) OnComplete(complete);
            OnComplete = null;
            
            Fetch();
        }

        public bool IsLoaded()
        {
          // На некоторых устройствах происходит падение при попытке вызвать плагин, поэтому делаем обработку
          try
          {
            return MoPub.hasRewardedVideo(_adUnit);
          }
          catch (System.Exception)
          {
            return _loaded;
          }
        }

        public void Destroy()
        {
            Debug.Log("Destroying rewarded video for ad unit " + _adUnit);
            
            UnregisterEvents();
            
            OnComplete = null;
        }

        private void RegisterEvents()
        {
            MoPubManager.onRewardedVideoLoadedEvent += OnMoPubLoadedEvent;
            MoPubManager.onRewardedVideoFailedEvent += OnMoPubFailedEvent;
            MoPubManager.onRewardedVideoFailedToPlayEvent += OnMoPubFailedToPlayEvent;
            MoPubManager.onRewardedVideoExpiredEvent += OnMoPubExpiredEvent;
            MoPubManager.onRewardedVideoShownEvent += OnMoPubShownEvent;
            MoPubManager.onRewardedVideoClickedEvent += OnMoPubClickedEvent;
            MoPubManager.onRewardedVideoClosedEvent += OnMoPubClosedEvent;
            MoPubManager.onRewardedVideoLeavingApplicationEvent += OnMoPubLeavingApplicationEvent;
            MoPubManager.onRewardedVideoReceivedRewardEvent += OnMoPubReceivedRewardEvent;
        }

        private void UnregisterEvents()
        {
            MoPubManager.onRewardedVideoLoadedEvent -= OnMoPubLoadedEvent;
            MoPubManager.onRewardedVideoFailedEvent -= OnMoPubFailedEvent;
            MoPubManager.onRewardedVideoFailedToPlayEvent -= OnMoPubFailedToPlayEvent;
            MoPubManager.onRewardedVideoExpiredEvent -= OnMoPubExpiredEvent;
            MoPubManager.onRewardedVideoShownEvent -= OnMoPubShownEvent;
            MoPubManager.onRewardedVideoClickedEvent -= OnMoPubClickedEvent;
            MoPubManager.onRewardedVideoClosedEvent -= OnMoPubClosedEvent;
            MoPubManager.onRewardedVideoLeavingApplicationEvent -= OnMoPubLeavingApplicationEvent;
            MoPubManager.onRewardedVideoReceivedRewardEvent -= OnMoPubReceivedRewardEvent;
        }

        private void OnMoPubLoadedEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Rewarded video ad loaded for ad unit " + _adUnit);

            _loaded = true;
        }

        private void OnMoPubFailedEvent(string errorMsg)
        {
            // Failures carry a message rather than an ad unit, so the unit is found by searching
            // the message for this ID.
            if (!errorMsg.Contains(_adUnit)) return;
            
            Debug.Log("Rewarded video ad for ad unit " + _adUnit + " failed to load.");

            Fetch();
        }

        private void OnMoPubFailedToPlayEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Rewarded video failed to play for ad unit " + _adUnit);
            
            // A video that fails to play ends the show at once with false, with no grace delay.
            Complete(false);
        }

        private void OnMoPubExpiredEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Rewarded video expired for ad unit " + _adUnit);
            
            Fetch();
        }

        private void OnMoPubShownEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Displayed rewarded video for ad unit " + _adUnit);
        }

        private void OnMoPubClickedEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Clicked on rewarded video ad for ad unit " + _adUnit);
        }

        private void OnMoPubClosedEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;
            
            Debug.Log("Rewarded video closed for ad unit " + _adUnit);

            // The reward may arrive after the close, so the caller hears false only if no reward
            // has come a second later and no other video has been shown since.
            var shows = _shows;
            // Example: Show makes _shows 3 and the close captures 3. If the reward arrives within
            // that second, Complete(true) delivers true and clears OnComplete, so the delayed
            // Complete(false) finds no listener. If Show runs again first, _shows becomes 4 and
            // the delayed call does nothing.
            LeanTween.delayedCall(1f, () => { if (shows == _shows) Complete(false); });
        }

        private void OnMoPubLeavingApplicationEvent(string adUnit)
        {
            if (adUnit != _adUnit) return;

            Debug.Log("Leaving application for rewarded video (ad unit : " + _adUnit + ")");
        }

        private void OnMoPubReceivedRewardEvent(MoPubManager.RewardedVideoData data)
        {
            if (data.adUnitId != _adUnit) return;
            
            Debug.Log("Rewarded video ad complete for ad unit " + _adUnit);
            
            // A reward is the only path to true; it is matched by the ad unit ID carried in the
            // reward data.
            Complete(true);
        }
    }
}
