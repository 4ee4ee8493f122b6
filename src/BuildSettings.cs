/*
 * Picks one build configuration by matching the running app's bundle identifier against three
 * known identifiers. The chosen factory builds a BuildSettings with ads turned on and attaches an
 * ElratraKitSettings holding the Facebook ID, GameAnalytics keys and ad unit IDs. The result is
 * created on first access to instance and cached. If no identifier matches, nothing is cached,
 * instance returns null, and the match is tried again on the next access.
 */
using UnityEngine;

public class BuildSettings {
  public bool adsEnabled;
  public bool debugEnabled;
  public ElratraKitSettings elratraKitSettings;

  static BuildSettings _instance = null;
  /// <summary>
  /// Lazy, unlocked initialisation. Callers must be ready for null when the identifier is not one
  /// of the three below.
  /// </summary>
  public static BuildSettings instance {
    get {
      if(_instance == null){
        // String == is an ordinal, case-sensitive comparison. That is why the mixed-case iOS
        // identifier and the all-lowercase Android identifier land in different branches.
        if(Application.identifier == "com.brararel.BallsControl") {
          Debug.Log("Found config for iOS com.brararel.BallsControl");
          _instance = GetBallsControl();
        } else if(Application.identifier == "com.lansaza.IdleColorBalls") {
          Debug.Log("Found config for iOS com.lansaza.IdleColorBalls");
          _instance = GetIdleColorBalls();
        } else if(Application.identifier == "com.brararel.ballscontrol") {
          Debug.Log("Found config for Android com.brararel.ballscontrol");
          _instance = GetBallsControlAndroid();
        }
      }

      return _instance;
    }
  }

  /// <summary>
  /// Builds the configuration for the first iOS app: Facebook ID, iOS GameAnalytics keys and ad
  /// unit IDs.
  /// </summary>
  private static BuildSettings GetBallsControl() {
    BuildSettings res = new BuildSettings {
      adsEnabled = true
    };

    ElratraKitSettings skSettings = new ElratraKitSettings {
      FacebookID = "YOUR_FACEBOOK_APP_ID",
      GameAnalyticsIOSGameKey = "YOUR_GAMEANALYTICS_IOS_GAME_KEY",
      GameAnalyticsIOSSecretKey = "YOUR_GAMEANALYTICS_IOS_SECRET_KEY"
    };

    // debugEnabled is read right after construction and has not been assigned here, so it holds
    // bool's default false and the else branch supplies the ad unit IDs.
    if(res.debugEnabled){
      skSettings.AdUnitBanner = "YOUR_IOS_TEST_BANNER_AD_UNIT_ID";
      skSettings.AdUnitInterstitial = "YOUR_IOS_TEST_INTERSTITIAL_AD_UNIT_ID";
      skSettings.AdUnitRewarded = "YOUR_IOS_TEST_REWARDED_AD_UNIT_ID";
    } else {
      skSettings.AdUnitBanner = "YOUR_IOS_BANNER_AD_UNIT_ID";
      skSettings.AdUnitInterstitial = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
      skSettings.AdUnitRewarded = "YOUR_IOS_REWARDED_AD_UNIT_ID";
    }

    res.elratraKitSettings = skSettings;
    return res;
  }

  /// <summary>
  /// Mirrors GetBallsControl but fills the Android GameAnalytics keys instead of the iOS ones, with
  /// Android ad unit IDs.
  /// </summary>
  private static BuildSettings GetBallsControlAndroid() {
    BuildSettings res = new BuildSettings {
      adsEnabled = true
    };

    ElratraKitSettings skSettings = new ElratraKitSettings {
      FacebookID = "YOUR_FACEBOOK_APP_ID",
      GameAnalyticsAndroidGameKey = "YOUR_GAMEANALYTICS_ANDROID_GAME_KEY",
      GameAnalyticsAndroidSecretKey = "YOUR_GAMEANALYTICS_ANDROID_SECRET_KEY"
    };

    if(res.debugEnabled){
      skSettings.AdUnitBanner = "YOUR_ANDROID_TEST_BANNER_AD_UNIT_ID";
      skSettings.AdUnitInterstitial = "YOUR_ANDROID_TEST_INTERSTITIAL_AD_UNIT_ID";
      skSettings.AdUnitRewarded = "YOUR_ANDROID_TEST_REWARDED_AD_UNIT_ID";
    } else {
      skSettings.AdUnitBanner = "YOUR_ANDROID_BANNER_AD_UNIT_ID";
      skSettings.AdUnitInterstitial = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
      skSettings.AdUnitRewarded = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
    }

    res.elratraKitSettings = skSettings;
    return res;
  }

  /// <summary>
  /// The second iOS app sets its ad unit IDs directly in the initializer, with no debug/release
  /// split.
  /// </summary>
  private static BuildSettings GetIdleColorBalls() {
    BuildSettings res = new BuildSettings {
      adsEnabled = true
    };

    ElratraKitSettings skSettings = new ElratraKitSettings {
      FacebookID = "YOUR_SECOND_FACEBOOK_APP_ID",
      GameAnalyticsIOSGameKey = "YOUR_SECOND_GAMEANALYTICS_IOS_GAME_KEY",
      GameAnalyticsIOSSecretKey = "YOUR_SECOND_GAMEANALYTICS_IOS_SECRET_KEY",
      AdUnitBanner = "YOUR_SECOND_IOS_BANNER_AD_UNIT_ID",
      AdUnitInterstitial = "YOUR_SECOND_IOS_INTERSTITIAL_AD_UNIT_ID",
      AdUnitRewarded = "YOUR_SECOND_IOS_REWARDED_AD_UNIT_ID"
    };

    res.elratraKitSettings = skSettings;
    return res;
  }
}
