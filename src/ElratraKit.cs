/*
 * Persistent singleton that starts the Facebook, GameAnalytics, Tenjin and ad helpers once
 * settings arrive. Init may run before or after Awake, and the static flag defers start-up until
 * the component exists; the remaining static methods forward to ElratraKitAds.
 */
using UnityEngine;
using GameAnalyticsSDK;
using ZalleNex;

public class ElratraKit : MonoBehaviour
{
  public static ElratraKit instance = null;

  public GameAnalytics GameAnalyticsPrefab;

  /// <summary>
  /// Set when Init arrives before Awake, so that Awake runs the start-up; cleared inside
  /// InternalInit.
  /// </summary>
  private static bool shouldInit = false;

  public static ElratraKitSettings settings;

  void Awake()
  {
    instance = this;

    DontDestroyOnLoad(instance);
    
    if (shouldInit)
    {
      InternalInit();
    }
  }

  void InternalInit()
  {
    shouldInit = false;
  
    // Runs only once instance is set, which GameAnalytics (its prefab) and rewarded ads (their
    // coroutine host) both rely on.
    ElratraKitFacebook.Init();
    ElratraKitGameAnalytics.Init();
    ElratraKitTenjin.Connect();
    ElratraKitAds.Init();
  }

  /// <summary>
  /// Reconnects Tenjin on each resume, when pauseStatus is false.
  /// </summary>
  void OnApplicationPause(bool pauseStatus)
  {
    if (!pauseStatus)
    {
      ElratraKitTenjin.Connect();
    }
  }

  public static void Init(ElratraKitSettings _settings)
  {
    settings = _settings;
    
    if (instance != null)
    {
      instance.InternalInit();
    }
    else
    {
      shouldInit = true;
    }
  }

  public static void ShowBanner(System.Action<float> onBannerDisplayed)
  {
    ElratraKitAds.ShowBanner(onBannerDisplayed);
  }
  
  public static void HideBanner()
  {
    ElratraKitAds.HideBanner();
  }
  
  public static void ShowRewardedVideo(System.Action<bool> onComplete)
  {
    ElratraKitAds.ShowRewardedVideo(onComplete);
  }
  
  public static bool IsRewardedVideoAvailable()
  {
    return ElratraKitAds.IsRewardedVideoAvailable();
  }
  
  public static void ShowInterstitial(System.Action onComplete)
  {
    ElratraKitAds.ShowInterstitial(onComplete);
  }
}
