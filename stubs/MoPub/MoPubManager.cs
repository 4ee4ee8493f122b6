// Stand-in for the MoPub ad SDK's MoPubManager: the static ad events that the game subscribes to.
using System;

// Failures, clicks, expiry and leaving the app never happen here, so those events are subscribed to but never raised.
#pragma warning disable CS0067

public static class MoPubManager
{
    public class RewardedVideoData
    {
        public string adUnitId;

        public RewardedVideoData(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }
    }

    public static event Action<float> onAdLoadedEvent;
    public static event Action<string> onAdFailedEvent;
    public static event Action<string> onAdClickedEvent;

    public static event Action<string> onInterstitialLoadedEvent;
    public static event Action<string> onInterstitialClickedEvent;
    public static event Action<string> onInterstitialDismissedEvent;
    public static event Action<string> onInterstitialExpiredEvent;
    public static event Action<string> onInterstitialFailedEvent;

    public static event Action<string> onRewardedVideoLoadedEvent;
    public static event Action<string> onRewardedVideoFailedEvent;
    public static event Action<string> onRewardedVideoFailedToPlayEvent;
    public static event Action<string> onRewardedVideoExpiredEvent;
    public static event Action<string> onRewardedVideoShownEvent;
    public static event Action<string> onRewardedVideoClickedEvent;
    public static event Action<string> onRewardedVideoClosedEvent;
    public static event Action<string> onRewardedVideoLeavingApplicationEvent;
    public static event Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;

    internal static void RaiseAdLoaded(float height)
    {
        if (onAdLoadedEvent != null) onAdLoadedEvent(height);
    }

    internal static void RaiseInterstitialLoaded(string adUnitId)
    {
        if (onInterstitialLoadedEvent != null) onInterstitialLoadedEvent(adUnitId);
    }

    internal static void RaiseInterstitialDismissed(string adUnitId)
    {
        if (onInterstitialDismissedEvent != null) onInterstitialDismissedEvent(adUnitId);
    }

    internal static void RaiseRewardedVideoLoaded(string adUnitId)
    {
        if (onRewardedVideoLoadedEvent != null) onRewardedVideoLoadedEvent(adUnitId);
    }

    internal static void RaiseRewardedVideoShown(string adUnitId)
    {
        if (onRewardedVideoShownEvent != null) onRewardedVideoShownEvent(adUnitId);
    }

    internal static void RaiseRewardedVideoReceivedReward(RewardedVideoData data)
    {
        if (onRewardedVideoReceivedRewardEvent != null) onRewardedVideoReceivedRewardEvent(data);
    }

    internal static void RaiseRewardedVideoClosed(string adUnitId)
    {
        if (onRewardedVideoClosedEvent != null) onRewardedVideoClosedEvent(adUnitId);
    }
}
