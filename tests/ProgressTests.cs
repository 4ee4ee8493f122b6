/*
 * Checks ball purchases, auto spots, boosters with their timers, the three tutorials and the
 * storage accessors for ball levels and boost times. Most tests build a GameStorage with Save,
 * write it through Harness.Folder and start the game on it with Harness.Start. They then drive
 * play with Harness.Play commands and check three things: the returned screen text, the live
 * GameState and the game.json read back by SavedFile. Harness sets the game's writable statics
 * back to their start values on each start, so static state such as UIBallPanelScript.showBallAds
 * begins from its start value in every test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressTests
{
    /// <summary>
    /// Turns off all three tutorial flags so none pauses play unless a test sets one again.
    /// ballLevels is indexed by ball id, and tests always pass 0 at index 0, so Save(2, 1000, 0, 1)
    /// means level 2, score 1000, ball 1 at level 1.
    /// </summary>
    static GameStorage Save(int level, int score, params int[] ballLevels)
    {
        return new GameStorage { level = level, scoreBI = score, ball_levels = ballLevels, tutorial_upgrades = false, tutorial_unlocks = false, tutorial_booster = false };
    }

    /// <summary>The level's saved spots: ball and goal for each place (ids 11 to 19).</summary>
    static GameStorageSpot[] Spots(params (int ball, int place, int goal)[] spots)
    {
        // Every spot is saved with score 0 and its goal as a BigInteger.
        return spots.Select(s => new GameStorageSpot { ball = s.ball, spot = s.place, score = new BigInteger(0), goal = new BigInteger(s.goal) }).ToArray();
    }

    static string SavedFile()
    {
        // Returns the raw JSON so tests can match fields such as "ball_levels":[0,2,1] as text.
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, "game.json"));
    }

    static string Booster(string screen, string code)
    {
        // Gives null when the screen has no line for that booster, which the checks for a hidden
        // booster rely on.
        return screen.Split('\n').FirstOrDefault(l => l.StartsWith("booster " + code + ":"));
    }

    [Fact]
    public void BuyingABallTakesItsCostAndANewColourAddsItsSpotAndTheRewardPopup()
    {
        // Starts at level 2 with score 1000, ball 1 at level 1 and ball 2 not owned; the three
        // saved red spots each have goal 1000.
        var save = Save(2, 1000, 0, 1);
        save.level_saved_id = 2;
        save.level_spots_v3 = Spots((1, 14, 1000), (1, 15, 1000), (1, 16, 1000));
        var gs = Harness.Start(Harness.Folder(save));

        // Buying ball 1's second level is expected to cost 9, taking the score from 1000 to 991.
        Harness.Play("click UIBallPanel(Clone) 1", "wait 1");
        Assert.Equal(2, gs.world.BallLevel(1));
        Assert.Equal("991", gs.world.Score().ToString());
        // The panel is expected to show level 2 and the next price, 13, the same figure PlayTests
        // expects from red.Cost(3).
        Assert.Contains("ball panel 1: Red / 2 / 10 | 2 | 13", Harness.Play("screen"));
        Harness.Play("wait 5");
        // After the wait, at least one active red ball is expected to carry reward multiplier 2.
        Assert.Contains(gs.balls, b => b.ballEnabled && b.settings.id == 1 && b.rewardMultiplier == 2);

        // Unlocking ball 2 is expected to cost 25 (991 to 966) and to add a fourth spot, its own,
        // to the three saved ones. It also opens the new-colour popup and saves ball_levels as
        // [0,2,1].
        Harness.Play("click UIBallPanel(Clone) 2", "wait 2");
        var screen = Harness.Play("screen");
        Assert.Equal(1, gs.world.BallLevel(2));
        Assert.Equal("966", gs.world.Score().ToString());
        Assert.Equal(4, gs.spots.Count);
        Assert.Contains("spot ball 2 ", screen);
        Assert.Contains("popup uiAchievementPopup: New colour unlocked!", screen);
        Assert.Contains("\"ball_levels\":[0,2,1]", SavedFile());
    }

    [Fact]
    public void ABallAtItsAutoLevelGetsAutoSpotsThatItsBallsFillByThemselves()
    {
        // Ball 1 is saved at level 10 and ball 2 at level 9; only ball 1 is expected to be
        // automatic.
        var gs = Harness.Start(Harness.Folder(Save(2, 0, 0, 10, 9)));
        var screen = Harness.Play("screen");

        Assert.Contains("ball panel 1: Red 10 | 20 | 345 | AUTO", screen);
        Assert.True(gs.world.BallAuto(1));
        Assert.False(gs.world.BallAuto(2));
        // Each of ball 1's two auto spots must stand exactly on a place flagged is_auto_spot in
        // the first world's spot list.
        var autoPlaces = GameSettings.instance.spots1.Where(s => s.is_auto_spot == 1).Select(s => new Vector2(s.x, s.y)).ToList();
        var autoSpots = gs.spots.Where(s => s.isAutoSpot && s.ball.id == 1).ToList();
        Assert.Equal(2, autoSpots.Count);
        Assert.All(autoSpots, s => Assert.Contains((Vector2)s.transform.position, autoPlaces));
        Assert.DoesNotContain("spot ball 2 auto", screen);

        // The rewards are summed before the wait, while the auto spots still exist. Starting from
        // score 0, the score must reach at least that sum once they have filled and gone.
        BigInteger rewards = autoSpots.Aggregate(new BigInteger(0), (sum, s) => sum + s.reward);
        Harness.Play("wait 10");
        Assert.DoesNotContain(gs.spots, s => s.isAutoSpot);
        Assert.True(BigInteger.ToInt32(gs.world.Score()) >= BigInteger.ToInt32(rewards));
    }

    [Fact]
    public void ABoosterTapRunsTheBoostWithItsCountdownIconAndScoreTimesValueThenItWaitsOutItsCooldown()
    {
        // Balls 1 to 3 are owned. Ball 1's only spot, at place 15, has goal 6; the other two spots
        // have goal 1000.
        var save = Save(2, 0, 0, 1, 1, 1);
        save.level_saved_id = 2;
        save.level_spots_v3 = Spots((1, 15, 6), (2, 11, 1000), (3, 19, 1000));
        var gs = Harness.Start(Harness.Folder(save));
        var screen = Harness.Play("screen");
        // The score booster is listed as ready, while the colour booster has no line on screen at
        // all.
        Assert.Equal("booster score: Boost | Score x2", Booster(screen, "score"));
        Assert.Null(Booster(screen, "color"));

        Harness.Play("click UIBoosterPanel(Clone)", "wait 1");
        var now = GameStorage.getTimestamp();
        // A 60-second boost checked after about a second of waiting should have 58 to 60 seconds
        // left; the range allows for whole-second timestamps.
        Assert.InRange(gs.storage.BoostEndAt(1) - now, 58, 60);
        // While the boost runs, a countdown such as 00:59 replaces the Boost label.
        Assert.Matches("booster score: 0[01]:[0-9]{2} \\| Score x2", Booster(Harness.Play("screen"), "score"));
        var icon = GameObject.Find("icon0").GetComponent<Image>();
        Assert.Equal("boost_2", icon.sprite.name);
        Assert.Equal(1f, icon.color.a);

        // Holding (0, 1.7) for 4 seconds is expected to clear the goal-6 spot, and with Score x2
        // running the score becomes 6 x 2 = 12.
        Harness.Play("touch 0 1.7 4");
        Assert.Equal("12", gs.world.Score().ToString());

        // The end time is moved a second into the past, so the boost ends while its hold still
        // runs. The tap that follows must not start it again: boosts_run stays 1 and the icon
        // turns transparent.
        gs.storage.SetBoostEndAt(1, now - 1);
        Harness.Play("wait 2", "click UIBoosterPanel(Clone)", "wait 1");
        Assert.Equal("booster score: Score x2", Booster(Harness.Play("screen"), "score"));
        Assert.Equal(0f, icon.color.a);
        Assert.Equal(1, gs.storage.boosts_run);

        // Once the availability time is past, the Boost label is expected back.
        gs.storage.SetBoostAvailableAt(1, now - 1);
        Harness.Play("wait 2");
        Assert.Equal("booster score: Boost | Score x2", Booster(Harness.Play("screen"), "score"));
    }

    [Fact]
    public void TheFirstLevelShowsItsTutorialTextThenTheUpgradeTutorialPointsAtTheFirstBallUntilItIsBought()
    {
        // No save is written, so the game starts from its defaults, where the first level shows
        // its tutorial message.
        var gs = Harness.Start();
        Assert.Contains("message: " + GameSettings.instance.GetMessage("tutorial"), Harness.Play("screen"));

        // ToList takes a copy because spots leave gs.spots once they burst, as PlayTests asserts.
        // Holding each spot for 4 seconds clears level 1.
        foreach (var spot in gs.spots.ToList())
        {
            var at = spot.transform.position;
            // Invariant formatting keeps a dot as the decimal separator in the command text under
            // any culture.
            Harness.Play(FormattableString.Invariant($"touch {at.x} {at.y} 4"));
        }
        var screen = Harness.Play("wait 2", "click collect", "wait 3", "screen");
        Assert.Contains("Level 2", screen);
        Assert.Contains("state LevelPaused", screen);
        Assert.Contains("tutorial: Tap the ball to upgrade it", screen);
        Assert.Contains("finger at", screen);
        Assert.True(gs.uiFade.GetComponent<Image>().color.a > 0.7f);
        var panel = GameObject.Find("UIBallPanel(Clone)").GetComponent<RectTransform>();
        // The finger is expected 110 to 140 units to the right of the ball panel it points at.
        Assert.InRange(gs.uiFinger.GetComponent<RectTransform>().anchoredPosition.x - panel.anchoredPosition.x, 110, 140);

        screen = Harness.Play("click UIBallPanel(Clone) 1", "wait 1", "screen");
        Assert.Equal(2, gs.world.BallLevel(1));
        Assert.Contains("state LevelPlaying", screen);
        Assert.DoesNotContain("tutorial:", screen);
        Assert.DoesNotContain("finger at", screen);
        // Buying the first ball is expected to clear the upgrade tutorial flag.
        Assert.False(gs.storage.tutorial_upgrades);
    }

    [Fact]
    public void TheUnlockTutorialLetsOnlyTheNewColourBeBoughtAndAColouredMessageAnnouncesIt()
    {
        // Ball 1 is already at level 2 and the score is 30, with the unlock tutorial turned on.
        var save = Save(2, 30, 0, 2);
        save.tutorial_unlocks = true;
        var gs = Harness.Start(Harness.Folder(save));
        var screen = Harness.Play("wait 2", "screen");
        Assert.Contains("state LevelPaused", screen);
        Assert.Contains("tutorial: Tap to unlock a new colour", screen);
        Assert.Contains("finger at", screen);
        Assert.Equal("<color=#4da6ff>A new colour is ready to unlock!</color>", gs.messageText.text);

        // Ball 1 was saved at level 2, so its level staying at 2 shows the tap on it bought
        // nothing, and the tutorial stays up.
        Harness.Play("click UIBallPanel(Clone) 1", "click uiTapCatcher", "wait 1");
        Assert.Equal(2, gs.world.BallLevel(1));
        Assert.Contains("tutorial: Tap to unlock a new colour", Harness.Play("screen"));

        // Unlocking ball 2 is expected to end the tutorial, resume play and save tutorial_unlocks
        // as false.
        screen = Harness.Play("click UIBallPanel(Clone) 2", "wait 1", "screen");
        Assert.Equal(1, gs.world.BallLevel(2));
        Assert.Contains("state LevelPlaying", screen);
        Assert.DoesNotContain("tutorial:", screen);
        Assert.Contains("\"tutorial_unlocks\":false", SavedFile());
    }

    [Fact]
    public void TheBoosterTutorialRunsOnceAtItsLevelAndKeepsTheOtherBoostersLockedUntilTheScoreBoosterIsUsed()
    {
        // Level 3 opens with the time popup, so the booster tutorial is expected only after that
        // popup is tapped.
        var save = Save(3, 0, 0, 1, 1, 1, 1);
        save.tutorial_booster = true;
        var gs = Harness.Start(Harness.Folder(save));
        Assert.DoesNotContain("tutorial:", Harness.Play("screen"));

        var screen = Harness.Play("click uiLevelTimePopup", "wait 2", "screen");
        Assert.Contains("tutorial: Tap the booster to double your score", screen);
        Assert.InRange(gs.uiFinger.GetComponent<RectTransform>().anchoredPosition.x, -150, -120);
        Assert.True(Messages.instance.blockTap);
        // The flag is expected to be saved false as soon as the tutorial shows, before the booster
        // is tapped.
        Assert.Contains("\"tutorial_booster\":false", SavedFile());

        // While the tutorial waits for the score booster, booster 2 does not start: its end time
        // stays 0.
        Harness.Play("click UIBoosterPanel(Clone) 2", "wait 1");
        Assert.Equal(0, gs.storage.BoostEndAt(2));

        screen = Harness.Play("click UIBoosterPanel(Clone) 1", "wait 1", "screen");
        Assert.True(gs.storage.BoostEndAt(1) > 0);
        Assert.DoesNotContain("tutorial:", screen);
        Assert.DoesNotContain("finger at", screen);
        Assert.False(Messages.instance.blockTap);
        Harness.Play("click UIBoosterPanel(Clone) 2", "wait 1");
        Assert.True(gs.storage.BoostEndAt(2) > 0);

        // A start an hour after the last save, with the tutorial pending, still shows the time away.
        save = Save(4, 0, 0, 1, 1, 1, 1);
        // The last save time is set an hour back, and worlds_last_saved_time holds it at index 1,
        // the first world, so the welcome-back popup is expected alongside the tutorial.
        save.tutorial_booster = true;
        save.tutorial = 0;
        save.lastSavedTime = GameStorage.getTimestamp(false) - 3600;
        save.worlds_last_saved_time = new[] { 0, save.lastSavedTime };
        Harness.Start(Harness.Folder(save));
        screen = Harness.Play("wait 2", "screen");
        Assert.Contains("tutorial: Tap the booster to double your score", screen);
        Assert.Contains("popup uiPopup: Welcome back!", screen);
        Assert.Contains("\"tutorial_booster\":false", SavedFile());
    }

    [Fact]
    public void BallLevelsReadBallOneAsOneAndMissingBallsAsZeroAndGrowOnDemand()
    {
        // A fresh storage reads ball 1 as level 1 and any other ball as 0, and ball 1 still reads
        // 1 where its stored entry is 0.
        var s = new GameStorage();
        Assert.Equal(1, s.BallLevel(s.ball_levels, 1));
        Assert.Equal(0, s.BallLevel(s.ball_levels, 2));
        Assert.Equal(1, s.BallLevel(new[] { 0, 0 }, 1));

        // Raising ball 1 from its read level 1 stores 2. Raising ball 5 then pads ids 2 to 4 with
        // 0 and stores 1, giving [0,2,0,0,0,1]. Ids past the array's end read 0.
        s.IncreaseBallLevel(ref s.ball_levels, 1);
        Assert.Equal(new[] { 0, 2 }, s.ball_levels);
        s.IncreaseBallLevel(ref s.ball_levels, 5);
        Assert.Equal(new[] { 0, 2, 0, 0, 0, 1 }, s.ball_levels);
        s.IncreaseBallLevel(ref s.ball_levels, 5);
        Assert.Equal(2, s.BallLevel(s.ball_levels, 5));
        Assert.Equal(0, s.BallLevel(s.ball_levels, 3));
        Assert.Equal(0, s.BallLevel(s.ball_levels, 9));
    }

    [Fact]
    public void BoostTimesReadZeroUntilSetAndGrowOnDemandWithEndAndAvailabilityApart()
    {
        // End and availability times are kept apart: setting id 3's end leaves its availability at
        // 0, and other ids read 0 for both.
        var s = new GameStorage();
        Assert.Equal(0, s.BoostEndAt(3));
        Assert.Equal(0, s.BoostAvailableAt(3));

        s.SetBoostEndAt(3, 100);
        s.SetBoostAvailableAt(2, 50);
        Assert.Equal(100, s.BoostEndAt(3));
        Assert.Equal(0, s.BoostEndAt(4));
        Assert.Equal(0, s.BoostEndAt(2));
        Assert.Equal(50, s.BoostAvailableAt(2));
        Assert.Equal(0, s.BoostAvailableAt(3));
    }

    [Fact]
    public void ABoostRunsForItsDurationThenWaitsItsHoldAndAdTimeMovesBothOnlyWithinTwoMinutes()
    {
        var gs = Harness.Start(Harness.Folder(Save(2, 0, 0, 1)));
        var now = GameStorage.getTimestamp();
        var score = BoostManager.score;

        // Starting the boost is expected to store its end at now+60 and its availability at
        // now+180, that is 60 s of boost then 120 s of hold. The end is saved in boosts_start_v3
        // at index 1.
        score.StartBoost();
        BoostManager.UpdateAll();
        Assert.Equal(now + 60, gs.storage.BoostEndAt(1));
        Assert.Equal(now + 180, gs.storage.BoostAvailableAt(1));
        Assert.True(BoostManager.IsScore);
        Assert.Equal(60f, score.EndsIn());
        Assert.Contains("\"boosts_start_v3\":[0," + (now + 60) + "]", SavedFile());

        // With the end reached, EndsIn reads 0 while AvaliableIn still counts the full 180 s to
        // availability; an availability time in the past reads 0.
        gs.storage.SetBoostEndAt(1, now);
        BoostManager.UpdateAll();
        Assert.False(BoostManager.IsScore);
        Assert.Equal(0f, score.EndsIn());
        Assert.Equal(180f, score.AvaliableIn());
        gs.storage.SetBoostAvailableAt(1, now - 5);
        Assert.Equal(0f, score.AvaliableIn());

        gs.storage.SetBoostEndAt(1, now + 10);
        gs.storage.SetBoostAvailableAt(1, now + 20);
        // Adding 30 seconds moves both times: the end from now+10 to now+40 and availability from
        // now+20 to now+50, the latter saved in boosts_hold_v3.
        BoostManager.AddTimeToRunning(30);
        Assert.Equal(now + 40, gs.storage.BoostEndAt(1));
        Assert.Equal(now + 50, gs.storage.BoostAvailableAt(1));
        Assert.Contains("\"boosts_hold_v3\":[0," + (now + 50) + "]", SavedFile());
        // Adding 0 or 120 leaves the end at now+40, while 119 moves it to now+159.
        BoostManager.AddTimeToRunning(0);
        BoostManager.AddTimeToRunning(120);
        Assert.Equal(now + 40, gs.storage.BoostEndAt(1));
        BoostManager.AddTimeToRunning(119);
        Assert.Equal(now + 159, gs.storage.BoostEndAt(1));
    }

    [Fact]
    public void BuyingNeedsTheCostAndThePreviousColourAndSchedulesAnAdForLaterUpgradesOnly()
    {
        // A score of 5 is below the 9 that the second level costs, so the purchase is expected to
        // leave both level and score unchanged.
        var save = Save(2, 5, 0, 1);
        save.level_saved_id = 2;
        save.level_spots_v3 = Spots((1, 14, 1000), (1, 15, 1000), (1, 16, 1000));
        var gs = Harness.Start(Harness.Folder(save));

        Harness.Play("click UIBallPanel(Clone) 1");
        Assert.Equal(1, gs.world.BallLevel(1));
        Assert.Equal("5", gs.world.Score().ToString());

        gs.storage.scoreBI = 1000;
        // Even with 1000 to spend, ball 3 cannot be bought while ball 2 is not owned.
        Harness.Play("click UIBallPanel(Clone) 3");
        Assert.Equal(0, gs.world.BallLevel(3));
        Harness.Play("click UIBallPanel(Clone) 1");
        Assert.Equal(2, gs.world.BallLevel(1));
        // The upgrade to level 2 schedules no ad. The upgrade to level 3 sets showBallAds just
        // under a second past Time.time, and it reads 0 again after that time passes; with
        // noAdsEnabled, nothing is scheduled.
        Assert.Equal(0f, UIBallPanelScript.showBallAds);
        Harness.Play("click UIBallPanel(Clone) 1");
        Assert.Equal(3, gs.world.BallLevel(1));
        Assert.InRange(UIBallPanelScript.showBallAds - Time.time, 0.9f, 1f);
        Harness.Play("wait 2");
        Assert.Equal(0f, UIBallPanelScript.showBallAds);
        gs.storage.noAdsEnabled = true;
        Harness.Play("click UIBallPanel(Clone) 1");
        Assert.Equal(4, gs.world.BallLevel(1));
        Assert.Equal(0f, UIBallPanelScript.showBallAds);

        // The second world spends its own score, scoreBI2. Unlocking ball 2 there adds one spot
        // but opens no new-colour popup.
        gs.storage.scoreBI2 = 1000;
        gs.InitWorld(2);
        var spots = gs.spots.Count;
        Harness.Play("click UIBallPanel(Clone) 2", "wait 1");
        Assert.Equal(1, gs.world.BallLevel(2));
        Assert.Equal(spots + 1, gs.spots.Count);
        Assert.False(gs.uiAchievementPopup.activeSelf);
    }
}
