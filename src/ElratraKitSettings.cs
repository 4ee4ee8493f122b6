/*
 * Serializable keys and ad unit IDs read by the ElratraKit helpers; Facebook, GameAnalytics and
 * Tenjin setup skip a service whose key is left empty.
 */
using UnityEngine;

[System.Serializable]
public class ElratraKitSettings
{
  public string FacebookID = string.Empty;
  
  public string GameAnalyticsIOSGameKey = string.Empty;
  
  public string GameAnalyticsIOSSecretKey = string.Empty;

  public string GameAnalyticsAndroidGameKey = string.Empty;
  
  public string GameAnalyticsAndroidSecretKey = string.Empty;

  public string TenjinApiKey = "YOUR_TENJIN_API_KEY";

  public string AdUnitBanner = string.Empty;
  
  public string AdUnitInterstitial = string.Empty;

  public string AdUnitRewarded = string.Empty;
}
