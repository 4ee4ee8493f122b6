// Stand-in for the MoPub ad SDK's static calls: no network, a requested ad is loaded at once.
using System.Collections.Generic;
using UnityEngine;

// Where a banner is placed; only the position the game asks for.
public enum MoPubAdPosition
{
    BottomCenter
}

public static class MoPub
{
    // The banner's height, in the onAdLoadedEvent that showing a banner raises.
    private const float BannerHeight = 50f;

    private static readonly HashSet<string> _loadedRewardedVideos = new HashSet<string>();

    public static void loadBannerPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("MoPub: banner ad units " + string.Join(", ", adUnitIds));
    }

    public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("MoPub: interstitial ad units " + string.Join(", ", adUnitIds));
    }

    public static void loadRewardedVideoPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("MoPub: rewarded video ad units " + string.Join(", ", adUnitIds));
    }

    public static void initializeRewardedVideo()
    {
        Debug.Log("MoPub: rewarded video initialized");
    }

    public static void showBanner(string adUnitId, bool show)
    {
        if (show)
        {
            Debug.Log("MoPub: showing banner " + adUnitId);
            MoPubManager.RaiseAdLoaded(BannerHeight);
        }
        else
        {
            Debug.Log("MoPub: hiding banner " + adUnitId);
        }
    }

    public static void createBanner(string adUnitId, MoPubAdPosition position)
    {
        Debug.Log("MoPub: creating banner " + adUnitId + " at " + position);
    }

    public static void destroyBanner(string adUnitId)
    {
        Debug.Log("MoPub: destroying banner " + adUnitId);
    }

    public static void requestInterstitialAd(string adUnitId, string extra)
    {
        // The loaded event fires before this call returns, whereas the MoPub SDK fetches the ad
        // over the network and reports the result later.
        MoPubManager.RaiseInterstitialLoaded(adUnitId);
    }

    public static void showInterstitialAd(string adUnitId)
    {
        Debug.Log("MoPub: showing interstitial " + adUnitId);
        MoPubManager.RaiseInterstitialDismissed(adUnitId);
    }

    public static void requestRewardedVideo(string adUnitId, object extra1, string extra2, double value1, double value2)
    {
        _loadedRewardedVideos.Add(adUnitId);
        MoPubManager.RaiseRewardedVideoLoaded(adUnitId);
    }

    public static bool hasRewardedVideo(string adUnitId)
    {
        return _loadedRewardedVideos.Contains(adUnitId);
    }

    public static void showRewardedVideo(string adUnitId)
    {
        Debug.Log("MoPub: showing rewarded video " + adUnitId);
        _loadedRewardedVideos.Remove(adUnitId);
        MoPubManager.RaiseRewardedVideoShown(adUnitId);
        // The reward is granted on every showing, whereas the SDK grants it only when the video
        // has played through.
        MoPubManager.RaiseRewardedVideoReceivedReward(new MoPubManager.RewardedVideoData(adUnitId));
        MoPubManager.RaiseRewardedVideoClosed(adUnitId);
    }
}
