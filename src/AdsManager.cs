/*
 * Wraps ElratraKit's banner, interstitial and rewarded-video calls behind static methods, switched
 * on only when build settings enable ads in Init. Show picks ShowVideo or ShowRewardedVideo by a
 * type string. Each stores the caller's actions in static fields, sets isVideoShowing and passes a
 * private callback to ElratraKit. That callback clears the flag, adds the elapsed seconds to
 * BoostManager, commits events and runs the stored action. UpdateAdRoutine must be running as a
 * coroutine for a rewarded-ready callback deferred by LoadReady to fire. A ShowVideo or
 * ShowRewardedVideo request made while isVideoShowing is set returns without invoking either
 * action.
 */
using System;
using System.Collections;
using UnityEngine;

public class AdsManager
{
    private enum LoadingState
    {
        None,
        Idle,
        Banner,
        Video,
        Incentivized
    }

    static LoadingState loadingState;
    static float loadingIdleStart;

    const string TYPE_VIDEO = "video";
    const string TYPE_INCENTIVIZED = "incentivized";

    static bool isEnabled = false;
    static bool isVideoShowing = false;
    static bool isFetching = false;
    public static bool isBannerLoading = false;

    static int lastFetchingVideo = 0;
    static int lastFetchingReward = 0;

    static int lastShowedTs = 0;
    static int videoStartedAt = 0;
    static int videoLastViewed = 0;
    static int incentivizedStartedAt = 0;

    public static bool isBannerHidden = true;

    static bool incentivizedCompleted;
    /// <summary>
    /// Shared by the interstitial and rewarded paths, so each new request overwrites the previous
    /// one's action.
    /// </summary>
    static Action videoComplete;
    static Action videoIncomplete;
    static Action videoOnReady;
    static Action incentivizedOnReady;

    static string lastVideoTag = "";
    static string lastIncentivizedTag = "";

    const int fetchDelay = 15;

    /// <summary>
    /// isEnabled stays false unless adsEnabled is set. In that case every show request calls
    /// onComplete at once.
    /// </summary>
    public static void Init()
    {
        if (BuildSettings.instance.adsEnabled)
        {
            isEnabled = true;
            isBannerLoading = false;
        }
    }

    public static void ResetVideoShowing()
    {
        if (isVideoShowing)
            Debug.Log("AdsManager ResetVideoShowing");
        isVideoShowing = false;
    }

    /// <summary>
    /// Latches: it starts true and clears once worldFirst.BallLevel(3) is above zero. After that
    /// IsVideoLocked no longer checks the level.
    /// </summary>
    static bool isVideoLocked = true;

    /// <summary>
    /// Polls every half second. A pending incentivizedOnReady is nulled after it runs, so it fires
    /// once per LoadReady call.
    /// </summary>
    public static IEnumerator UpdateAdRoutine()
    {
        if (!isEnabled)
        {
            yield break;
        }

        while (true)
        {
            if (incentivizedOnReady != null && rewardBasedVideoIsLoaded())
            {
                incentivizedOnReady();
                incentivizedOnReady = null;
            }

            yield return new WaitForSeconds(0.5f);
        }

    }

    public static void ShowBanner()
    {
        if (isEnabled && isBannerHidden && !isBannerLoading)
        {
            // The flags are set before the call, so repeated ShowBanner calls are ignored until
            // BannerCallback clears isBannerLoading.
            isBannerLoading = true;
            isBannerHidden = false;

            ElratraKit.ShowBanner(BannerCallback);
        }
    }

    static void BannerCallback(float height)
    {
        Debug.Log("AdsManager banner callback. height = " + height);
        isBannerLoading = false;
    }

    public static void HideBanner()
    {
        isBannerHidden = true;

        isBannerLoading = false;
        ElratraKit.HideBanner();
    }

    static void TrackTag(string tag)
    {
        if (tag != string.Empty)
        {
            GameEvent.DefaultCommit("ads_tag_" + tag);
        }
    }

    public static bool IsEnabled()
    {
        return isEnabled;
    }

    public static bool IsFullscreenAdsShowing()
    {
        return isVideoShowing;
    }

    public static void ShowMediationTestSuite()
    {
    }

    public static void ShowRewardedVideo(string tag, Action onComplete, Action onIncomplete)
    {
        // With ads disabled or no rewarded video available, the caller's success action runs
        // instead of an ad.
        if (!isEnabled || !rewardBasedVideoIsLoaded())
        {
            onComplete();
            Debug.Log("AdsManager.ShowRewardedVideo FAILED");
            return;
        }

        if (isVideoShowing)
        {
            Debug.Log("AdsManager.ShowVideo skipping cause of isVideoShowing");
            return;
        }

        // Read by RewardedVideoCallback to work out how many seconds the ad took.
        incentivizedStartedAt = GameStorage.getTimestamp(true);

        isVideoShowing = true;

        videoComplete = onComplete;
        videoIncomplete = onIncomplete;

        lastIncentivizedTag = tag;

        ElratraKit.ShowRewardedVideo(RewardedVideoCallback);
    }

    static bool rewardBasedVideoIsLoaded()
    {
        // With ads disabled, rewarded video is reported as loaded, so LoadReady fires at once and
        // IsAvailable returns true.
        if (!isEnabled)
            return true;

        return ElratraKit.IsRewardedVideoAvailable();
    }

    static bool IsVideoLocked()
    {
        if (isVideoLocked)
        {
            if (GameState.instance.worldFirst.BallLevel(3) > 0)
            {
                isVideoLocked = false;
            }
            else
            {
                isVideoLocked = true;
                return true;
            }
        }

        return false;
    }

    public static void ShowVideo(string tag, Action onComplete)
    {
        // Frequency cap example: with video_skip_period 60, last viewed at 1000 and now 1030, 30 <
        // 60, so the ad is skipped and onComplete runs.
        if (!isEnabled || IsVideoLocked() || GameStorage.getTimestamp(true) - videoLastViewed < GameSettings.instance.ads_settings.video_skip_period)
        {
            onComplete();
            Debug.Log("AdsManager.ShowVideo SKIPPED");
            return;
        }

        if (isVideoShowing)
        {
            Debug.Log("AdsManager.ShowVideo skipping cause of isVideoShowing");
            return;
        }

        videoStartedAt = GameStorage.getTimestamp(true);

        isVideoShowing = true;

        videoComplete = onComplete;

        lastVideoTag = tag;

        ElratraKit.ShowInterstitial(VideoCallback);
    }

    static void VideoCallback()
    {
        lastShowedTs = GameStorage.getTimestamp(true);

        // Gives running boosts the time spent in the ad. For example, a start at 100 and an end at
        // 130 adds 30.
        BoostManager.AddTimeToRunning(GameStorage.getTimestamp(true) - videoStartedAt);

        isVideoShowing = false;
        // Only interstitials lasting at least 3 seconds are counted, tagged and restart the skip
        // period.
        if (GameStorage.getTimestamp(true) - videoStartedAt >= 3)
        {
            GameEvent.DefaultCommit("ads_showed_video");
            TrackTag(lastVideoTag);
            videoLastViewed = GameStorage.getTimestamp(true);
        }
        if (videoComplete != null)
            videoComplete();
    }

    static void RewardedVideoCallback(bool completed)
    {
        lastShowedTs = GameStorage.getTimestamp(true);

        // The tag is tracked whether or not the reward was earned.
        TrackTag(lastIncentivizedTag);

        BoostManager.AddTimeToRunning(GameStorage.getTimestamp(true) - incentivizedStartedAt);

        isVideoShowing = false;

        if (completed)
        {
            // When video_skip_ignore_reward is 0, a completed rewarded ad also starts the
            // interstitial skip period.
            if (GameSettings.instance.ads_settings.video_skip_ignore_reward == 0)
            {
                videoLastViewed = GameStorage.getTimestamp(true);
            }
            GameEvent.DefaultCommit("ads_complete_reward");
            if (videoComplete != null)
                videoComplete();


        }
        else
        {
            GameEvent.DefaultCommit("ads_incomplete_reward");
            if (videoIncomplete != null)
                videoIncomplete();
        }
    }

    public static void Show(string type, string tag, Action onComplete)
    {
        Show(type, tag, onComplete, null);
    }

    public static void Show(string type, string tag, Action onComplete, Action onIncomplete)
    {
        Debug.Log("AdsManager.Show " + type + " tag " + tag);

        bool lockedSomething = false;

        // While tutorial_upgrades is set, no ad is shown and onComplete runs directly.
        // Unrecognised type strings take the same path.
        if (GameState.instance.storage.tutorial_upgrades)
            lockedSomething = true;

        if (type == TYPE_VIDEO && !lockedSomething)
        {
            ShowVideo(tag, onComplete);
        }
        else if (type == TYPE_INCENTIVIZED && !lockedSomething)
        {
            ShowRewardedVideo(tag, onComplete, onIncomplete);
        }
        else
        {
            onComplete();
        }
    }

    /// <summary>
    /// Interstitials count as ready at once. A rewarded callback either runs now or waits for
    /// UpdateAdRoutine, replacing any earlier pending one. For other types, onReady is never
    /// called.
    /// </summary>
    public static void LoadReady(string type, Action onReady)
    {
        if (type == TYPE_VIDEO)
        {
            onReady();
        }
        else if (type == TYPE_INCENTIVIZED)
        {
            if (rewardBasedVideoIsLoaded())
                onReady();
            else
                incentivizedOnReady = onReady;
        }
    }

    /// <summary>
    /// Only the incentivized type can report false. Video and unrecognised types always report
    /// true.
    /// </summary>
    public static bool IsAvailable(string type)
    {
        if (type == TYPE_VIDEO)
            return true;

        if (type == TYPE_INCENTIVIZED)
            return rewardBasedVideoIsLoaded();

        return true;
    }
}
