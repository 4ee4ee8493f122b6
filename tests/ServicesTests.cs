/*
 * Tests the game's services (settings, purchases, ads, rating, sign-in, boosts, analytics,
 * screenshots and the debug bar) by starting the game through Harness on a prepared save, driving
 * it with scripted steps in Harness.Play and reading three outputs: the screen text, the stored
 * save from Harness.Stored and the log. xUnit makes a new instance for each test, so the
 * constructor sends standard error into a private StringWriter and Dispose puts the old writer
 * back around every test. Mark and LogSince cut the log so a check sees only what later steps
 * wrote. Some tests change static state (the test store's paid flag, build settings, private
 * static fields set by reflection, static ad events) and reset it in finally where they do.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The services' jobs, seen on the screen, in the save and in the log (standard error).</summary>
public class ServicesTests : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put back the process's error writer once the test is over.
    /// </summary>
    readonly TextWriter stderr = Console.Error;
    /// <summary>
    /// Gathers everything written to standard error during the test; it is never cleared, so steps
    /// compare against a mark.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    public ServicesTests()
    {
        Console.SetError(log);
    }

    public void Dispose()
    {
        Console.SetError(stderr);
    }

    /// <summary>
    /// Length of the log so far; pass it to LogSince to see only what the following steps write.
    /// </summary>
    int Mark() => log.GetStringBuilder().Length;

    string LogSince(int mark) => log.ToString().Substring(mark);

    /// <summary>Past the tutorials, balls 1 to 3 bought (the score booster is open), score to spend.</summary>
    static GameStorage ThreeBalls() => new GameStorage
    {
        scoreBI = 5000, ball_levels = new[] { 0, 1, 1, 1 }, tutorial_upgrades = false, tutorial_unlocks = false, tutorial_booster = false
    };

    /// <summary>Level 4 with one saved spot of goal 1 left, at (0, 1.7).</summary>
    static GameStorage LastSpotOfLevelFour(GameStorage storage)
    {
        // Both set to 4, so the save holds level 4 as its current and its saved level.
        storage.level = storage.level_saved_id = 4;
        // Spot 15 sits at (0, 1.7), where the "touch 0 1.7 6" steps aim; with score 0 and goal 1
        // one ball finishes it, and with it the level.
        storage.level_spots_v3 = new[] { new GameStorageSpot { ball = 1, spot = 15, score = new BigInteger(0), goal = new BigInteger(1) } };
        return storage;
    }

    [Fact]
    public void SettingsPopupSwitchesSoundAndVibrationAndClosesOnTheBoards()
    {
        // An empty folder, so the game starts on a default save.
        var data = Harness.NewFolder();
        var gs = Harness.Start(data);
        // The wait gives the popup a second to open before the screen is read.
        var screen = Harness.Play("click uiSettingsButton", "wait 1", "screen");
        Assert.Contains("popup uiSettingsPopup: Settings | Sounds | Vibration | Leaderboard | Achievements | Remove ads", screen);
        // With the popup open the level is not playing.
        Assert.False(gs.IsLevelPlaying());

        var mark = Mark();
        Harness.Play("click soundToggle", "click vibrationToggle");
        Assert.False(Harness.Stored(data).soundEnabled);
        Assert.False(Harness.Stored(data).vibroEnabled);
        // Switching sound and vibration off triggers no haptic call.
        Assert.DoesNotContain("TapticPlugin", LogSince(mark));
        Harness.Play("click vibrationToggle");
        Assert.True(Harness.Stored(data).vibroEnabled);
        // Switching vibration back on plays one medium haptic as feedback.
        Assert.Contains("TapticPlugin: MediumFeedback", LogSince(mark));

        // The leaderboard button reports the current level (1 on a new save), closes the popup and
        // lets play go on.
        screen = Harness.Play("click leaderboard", "wait 1", "screen");
        Assert.Contains("Social: leaderboards: LEADERBOARD_WORLD1_ID = 1", LogSince(mark));
        Assert.DoesNotContain("uiSettingsPopup", screen);
        Assert.True(gs.IsLevelPlaying());
        Harness.Play("click uiSettingsButton", "wait 1");
        // Reopened, the first toggle (sound) still shows the stored off state.
        Assert.False(gs.uiSettingsPopup.GetComponentsInChildren<Toggle>()[0].isOn);
    }

    [Fact]
    public void NoAdsPurchaseLeavesAdsOnWhenUnpaidAndTurnsThemOffWhenPaid()
    {
        var data = Harness.Folder(ThreeBalls());
        var gs = Harness.Start(data);
        var bottom = gs.uiBottomPanel.GetComponent<RectTransform>();
        // The test store declines the purchase unless testPaid is set, and afterwards buying ball
        // 2 still shows an interstitial.
        var screen = Harness.Play("click uiSettingsButton", "wait 1", "click noAds", "wait 1", "click UIBallPanel(Clone) 2", "wait 2", "screen");
        Assert.Contains("Purchaser: OnPurchaseFailed: FAIL. Product: 'noads', PurchaseFailureReason: PaymentDeclined", log.ToString());
        Assert.False(Harness.Stored(data).noAdsEnabled);
        Assert.Contains("banner: up", screen);
        // With the banner up the bottom panel sits at 0; once ads are off it drops to -110.
        Assert.Equal(0, bottom.anchoredPosition.y);
        Assert.Contains("MoPub: showing interstitial", log.ToString());

        // testPaid is static, so the finally block clears it and later tests see a store that
        // declines again.
        UnityPurchasing.testPaid = true;
        try
        {
            screen = Harness.Play("click uiSettingsButton", "wait 1", "click noAds", "wait 2", "screen");
        }
        finally
        {
            UnityPurchasing.testPaid = false;
        }
        Assert.Contains("Purchaser: ProcessPurchase: PASS. Product: 'noads'", log.ToString());
        // A passed purchase saves noAdsEnabled at once and hides the banner.
        Assert.True(Harness.Stored(data).noAdsEnabled);
        Assert.Contains("banner: hidden", screen);
        Assert.Equal(-110, bottom.anchoredPosition.y);
    }

    [Fact]
    public void RatePopupShowsOnceAtItsLevelAndRateOpensTheStorePage()
    {
        var data = Harness.Folder(LastSpotOfLevelFour(ThreeBalls()));
        Harness.Start(data);
        // Holding a touch on the last spot for 6 seconds ends level 4, where the rate popup comes
        // up.
        var screen = Harness.Play("touch 0 1.7 6", "screen");
        Assert.Contains("popup uiRatePopup: Enjoying the game? | Please rate us in the store. It helps a lot! | Rate", screen);
        // The flag is saved as soon as the popup shows, before any button is pressed.
        Assert.True(Harness.Stored(data).reviewRequestShowed);
        screen = Harness.Play("click rate", "wait 1", "screen");
        // Rate opens the game's store page with an OpenURL call, which the log records.
        Assert.Contains("OpenURL http://play.google.com/store/apps/details?id=com.brararel.ballscontrol", log.ToString());
        Assert.DoesNotContain("uiRatePopup", screen);

        // The second run reuses the stored save, now with reviewRequestShowed set, rewritten to
        // the last spot of level 4 in the same folder.
        Harness.Folder(LastSpotOfLevelFour(Harness.Stored(data)), data);
        Harness.Start(data);
        // The saved flag keeps the popup away, and the level still moves on to 5.
        Assert.DoesNotContain("uiRatePopup", Harness.Play("touch 0 1.7 6", "screen"));
        Assert.Equal(5, Harness.Stored(data).level);
    }

    [Fact]
    public void SoundButtonSwitchesSoundAndItsIcon()
    {
        var gs = Harness.Start();
        // GameState.Awake hides the button, so no player can reach it; it is pressed as the scene wires it.
        var button = gs.uiSoundButton.GetComponent<Button>();
        // Index 1 because GetComponentsInChildren lists the button's own Image first; the second
        // one is the icon.
        var icon = gs.uiSoundButton.GetComponentsInChildren<Image>()[1];
        button.onClick.Invoke();
        // Runs one frame so that anything the click left for the next update is done before the
        // checks.
        Engine.Frame();
        Assert.False(gs.storage.soundEnabled);
        Assert.Same(gs.uiSoundOff, icon.sprite);
        var mark = Mark();
        Harness.Play("click UIBallPanel(Clone)");
        // With sound off, a panel tap plays no sound.
        Assert.DoesNotContain("PlayOneShot", LogSince(mark));

        button.onClick.Invoke();
        Engine.Frame();
        Assert.True(gs.storage.soundEnabled);
        Assert.Same(gs.uiSoundOn, icon.sprite);
        Harness.Play("click UIBallPanel(Clone)");
        // With sound back on, the same tap plays the panel touch sound.
        Assert.Contains("PlayOneShot ui_panel_touch", LogSince(mark));
    }

    [Fact]
    public void SignInEndsTheStartAndLevelsAndAchievementsReachTheBoards()
    {
        var save = LastSpotOfLevelFour(ThreeBalls());
        save.reviewRequestShowed = true;
        Harness.Start(Harness.Folder(save));
        // Three seconds of play give the social sign-in time to finish setting up.
        Harness.Play("wait 3");
        // initDone is private and static, so it is read by reflection.
        Assert.True((bool)typeof(GameCenterManager).GetField("initDone", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        // Finishes level 4 (to level 5), takes the score booster, opens the leaderboard, then
        // reopens settings for the achievements.
        Harness.Play("touch 0 1.7 6", "wait 3", "click UIBoosterPanel(Clone)", "click uiSettingsButton", "wait 1", "click leaderboard",
            "wait 1", "click uiSettingsButton", "wait 1", "click achievements");
        // The leaderboard now gets level 5, and the score achievement is reported as 100.
        Assert.Contains("Social: leaderboards: LEADERBOARD_WORLD1_ID = 5", log.ToString());
        Assert.Contains("Social: achievements: ACHIEVEMENT_ID_SCORE = 100", log.ToString());
    }

    [Fact]
    public void AdsShowABannerVideosAfterUpgradesAndRewardedAdsForBoostsUntilNoAdsIsBought()
    {
        var gs = Harness.Start(Harness.Folder(ThreeBalls()));
        // With ads on, the banner is up from the start.
        Assert.Contains("banner: up", Harness.Play("screen"));
        var mark = Mark();
        // Buying a level of ball 2 shows an interstitial and the upgrade still goes through.
        var screen = Harness.Play("click UIBallPanel(Clone) 2", "wait 2", "screen");
        Assert.Contains("MoPub: showing interstitial", LogSince(mark));
        Assert.Contains("ball panel 2: Blue / 2 / 10", screen);
        Assert.True(gs.IsLevelPlaying());

        mark = Mark();
        // The booster panel plays a rewarded video, then starts the x2 score booster with an mm:ss
        // timer.
        screen = Harness.Play("click UIBoosterPanel(Clone)", "wait 1", "screen");
        Assert.Contains("MoPub: showing rewarded video", LogSince(mark));
        Assert.Matches(@"booster score: \d\d:\d\d \| Score x2", screen);
        Assert.True(BoostManager.IsScore);

        // The completed rewarded ad starts the skip period (video_skip_ignore_reward 0).
        mark = Mark();
        Harness.Play("click UIBallPanel(Clone) 2", "wait 2");
        Assert.Contains("AdsManager.ShowVideo SKIPPED", LogSince(mark));
        Assert.DoesNotContain("MoPub: showing interstitial", LogSince(mark));

        // A separate start with noAdsEnabled already saved: no banner, and the upgrade goes
        // through.
        var noAds = ThreeBalls();
        noAds.noAdsEnabled = true;
        Harness.Start(Harness.Folder(noAds));
        mark = Mark();
        screen = Harness.Play("click UIBallPanel(Clone) 2", "wait 2", "screen");
        Assert.Contains("banner: hidden", screen);
        Assert.Contains("ball panel 2: Blue / 2 / 10", screen);
        Assert.DoesNotContain("AdsManager.Show video", LogSince(mark));
    }

    [Fact]
    public void VideoAdsWaitForBallThreeAndGiveWayToAShowingAdOrTheSkipPeriod()
    {
        var save = ThreeBalls();
        // Only balls 1 and 2 are owned, so ball 3 is not yet bought.
        save.ball_levels = new[] { 0, 1, 1 };
        var gs = Harness.Start(Harness.Folder(save));
        var done = 0;
        // Before ball 3 the video is not shown, but its callback still runs at once.
        AdsManager.Show("video", "t", () => done++);
        Assert.Equal(1, done);
        Assert.DoesNotContain("MoPub: showing interstitial", log.ToString());

        // Once ball 3 is bought videos show; one that ends at once (under 3 s) starts no skip period.
        Harness.Play("click UIBallPanel(Clone) 3");
        var mark = Mark();
        AdsManager.Show("video", "t", () => done++);
        AdsManager.Show("video", "t", () => done++);
        // 3 is the earlier call plus the two shown videos, each answering once.
        Assert.Equal(3, done);
        Assert.Equal(2, Regex.Matches(LogSince(mark), "MoPub: showing interstitial").Count);

        // While a rewarded ad shows, play stops and a video asked for is dropped without an answer.
        var playing = true;
        // Runs inside the rewarded ad's shown event: it records whether play is running and asks
        // for a video in the middle of the ad.
        Action<string> during = unit =>
        {
            playing = gs.IsLevelPlaying();
            AdsManager.Show("video", "t", () => done++);
        };
        // The event is static, so the handler is removed in finally and cannot fire during later
        // tests.
        MoPubManager.onRewardedVideoShownEvent += during;
        try
        {
            AdsManager.Show("incentivized", "t", () => done++, null);
        }
        finally
        {
            MoPubManager.onRewardedVideoShownEvent -= during;
        }
        Assert.False(playing);
        // 4 is the earlier 3 plus the rewarded ad's callback; the video dropped during it adds
        // nothing.
        Assert.Equal(4, done);
        Assert.Contains("AdsManager.ShowVideo skipping cause of isVideoShowing", log.ToString());

        // Right after it no rewarded ad is loaded (the reward comes at once) and videos are skipped.
        mark = Mark();
        AdsManager.Show("incentivized", "t", () => done++, null);
        AdsManager.Show("video", "t", () => done++);
        // 6 adds the reward given at once for the unloaded ad and the callback of the skipped
        // video.
        Assert.Equal(6, done);
        Assert.Contains("AdsManager.ShowRewardedVideo FAILED", LogSince(mark));
        Assert.DoesNotContain("MoPub: showing", LogSince(mark));
        // After 1.5 seconds a rewarded ad is loaded again.
        Harness.Play("wait 1.5");
        Assert.True(AdsManager.IsAvailable("incentivized"));
    }

    [Fact]
    public void WithAdsOffEveryAdCompletesAtOnceAndNoBannerShows()
    {
        var gs = Harness.Start(Harness.Folder(ThreeBalls()));
        // No build of the game has ads off; this makes the running one such a build.
        BuildSettings.instance.adsEnabled = false;
        // The private static isEnabled in AdsManager is set by reflection along with the build
        // setting.
        typeof(AdsManager).GetField("isEnabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Brings the banner state in line with the new settings.
        gs.UpdateNoAdsState();
        var mark = Mark();
        var done = 0;
        AdsManager.Show("video", "t", () => done++);
        AdsManager.Show("incentivized", "t", () => done++, null);
        var screen = Harness.Play("click UIBoosterPanel(Clone)", "click UIBallPanel(Clone) 2", "wait 2", "screen");
        // Both direct calls complete at once, and the booster click starts the x2 booster without
        // any ad.
        Assert.Equal(2, done);
        Assert.True(BoostManager.IsScore);
        Assert.DoesNotContain("MoPub: show", LogSince(mark));
        Assert.Contains("banner: hidden", screen);
    }

    [Fact]
    public void TimeSpentInAnAdMovesRunningBoostsOnWhenUnderTwoMinutes()
    {
        var data = Harness.Folder(ThreeBalls());
        var gs = Harness.Start(data);
        Harness.Play("click UIBoosterPanel(Clone)");
        // Slot 1's end time and hold time, read right after the booster starts.
        var end = gs.storage.BoostEndAt(1);
        var hold = gs.storage.BoostAvailableAt(1);
        // Only the 119 s gap moves the boost; 120 s and 0 s leave it, so both stored times end up
        // 119 later.
        BoostManager.AddTimeToRunning(119);
        BoostManager.AddTimeToRunning(120);
        BoostManager.AddTimeToRunning(0);
        Assert.Equal(end + 119, Harness.Stored(data).boosts_start_v3[1]);
        Assert.Equal(hold + 119, Harness.Stored(data).boosts_hold_v3[1]);
    }

    [Fact]
    public void GameEventsQueueAndGoOutInBatchesEachSecondWithAPingEveryThirtySeconds()
    {
        Harness.Start();
        // Behind the open popup the game stands still and commits no events of its own.
        Harness.Play("click uiSettingsButton", "wait 1");
        // The analytics and attribution kits log their setup on start.
        Assert.Contains("ElratraKit: Adding Android Platform to GameAnalytics", log.ToString());
        Assert.Contains("Tenjin: Connect", log.ToString());
        // Waits until the first batch has gone out and had its answer.
        WaitUntil(Idle);
        Assert.Contains("Sending events to https://analytics.studio.example/ballscontrol?version=1.0", log.ToString());

        // The toggle is flipped between frames, so the 1 s batch cannot go out before the check.
        GameState.instance.uiSettingsPopup.GetComponentInChildren<Toggle>().isOn = false;
        // Switching sound off queues exactly one event, stamped with world 1, level 1 and the
        // version.
        var ev = Assert.Single(GameEventsPool.pool);
        Assert.Equal(("settings_sound_off", 1, 1, "1.0"), (ev.eventName, ev.world, ev.level, ev.version));
        var sent = Count("Sending events");
        // After 1.1 seconds the queue is empty and one more batch has been sent.
        Harness.Play("wait 1.1");
        Assert.Empty(GameEventsPool.pool);
        Assert.Equal(sent + 1, Count("Sending events"));
        WaitUntil(Idle);

        var mark = Mark();
        // Time.time is the game clock since start; running up to 29 s stops short of the 30-second
        // ping.
        Engine.Run(29 - Time.time);
        Assert.DoesNotContain("Sending events", LogSince(mark));
        // Two more seconds cross 30 s, so the ping goes out even though no event is queued.
        Engine.Run(2);
        Assert.Contains("Sending events", LogSince(mark));
    }

    /// <summary>
    /// Counts literal occurrences; Regex.Escape keeps the text from being read as a pattern.
    /// </summary>
    int Count(string line) => Regex.Matches(log.ToString(), Regex.Escape(line)).Count;

    /// <summary>No event queued and every batch sent has had its (failed) answer.</summary>
    bool Idle() => GameEventsPool.pool.Count == 0 && Count("Sending events") == Count("Bad response from analytics backend");

    /// <summary>Runs frames at about the real clock's pace until done (real requests answer in real time).</summary>
    static void WaitUntil(Func<bool> done)
    {
        // At most 1000 rounds of 10 ms, about ten seconds; the assert after the loop fails the
        // test if the condition is still false.
        for (var i = 0; i < 1000 && !done(); i++)
        {
            Thread.Sleep(10);
            Engine.Frame();
        }
        Assert.True(done());
    }

    [Fact]
    public void SpaceKeySavesNumberedScreenshots()
    {
        Harness.Start();
        // Each space press saves a screenshot under the next four-digit number, starting at 0000.
        Harness.Play("key space", "wait 1", "key space");
        Assert.Contains("CaptureScreenshot Screenshot0000.png", log.ToString());
        Assert.Contains("CaptureScreenshot Screenshot0001.png", log.ToString());
    }

    [Fact]
    public void DebugBarOpensOnlyInADebugBuildAndItsButtonsMoveTheGameOn()
    {
        var gs = Harness.Start();
        // Outside a debug build the click only logs itself, so Play returns just that line and the
        // bar stays closed.
        Assert.Equal("clicked uiDebugButton\n", Harness.Play("click uiDebugButton"));
        Assert.False(gs.uiDebugBar.activeSelf);

        BuildSettings.instance.debugEnabled = true;
        Assert.Contains("debugNext", Harness.Play("click uiDebugButton", "screen"));
        // debugScore adds score and debugNext moves to the next level; the wait lets the level
        // change finish.
        Harness.Play("click debugScore", "click debugNext", "wait 3");
        Assert.Equal(2, gs.world.Level());
        Assert.True(gs.world.Score() > 11000);
        // debugWorld switches to the second world.
        Assert.Contains("world 2 (planets)", Harness.Play("click debugWorld", "screen"));
        // debugReset takes the game back to level 1 with a score of 0.
        Harness.Play("click debugReset", "wait 1");
        Assert.Equal(1, gs.world.Level());
        Assert.Equal("0", gs.world.Score().ToString());
    }
}
