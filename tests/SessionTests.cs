/*
 * Tests session rules: offline earnings on start and on resume, the daily bonus streak, unlocking
 * and first visiting the second world, resuming a saved level after a restart, and loading and
 * saving the game file. Each test builds a save from Played, writes it to a folder with
 * Harness.Folder, starts the game on it and checks the screen text, the live storage and the
 * stored file. Day-based rules are driven by writing dates relative to now in DateFormat, then
 * calling CalcDailyBonus or restarting.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SessionTests
{
    /// <summary>
    /// The save's date format; Day writes in it, and the check on a broken start date parses with
    /// it.
    /// </summary>
    const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>A save past the tutorials, at level 2 of the first world.</summary>
    static GameStorage Played()
    {
        return new GameStorage { tutorial = 0, tutorial_upgrades = false, tutorial_unlocks = false, tutorial_booster = false, level = 2 };
    }

    static string Day(int days)
    {
        // For example, Day(-1) is this time yesterday and Day(0) is now.
        return DateTime.Now.AddDays(days).ToString(DateFormat);
    }

    /// <summary>The day plate of the daily bonus popup drawn in the enabled colour (the others are half transparent).</summary>
    static int HighlightedDay(GameState gs)
    {
        var images = gs.uiDailyBonusPopup.GetComponentsInChildren<Image>();
        // The first two images come before the seven day plates, so day i is at index i + 1;
        // Single fails unless exactly one plate is opaque.
        return Enumerable.Range(1, 7).Single(i => images[i + 1].color.a == 1f);
    }

    [Fact]
    public void OfflineEarningsShowOnStartAndCollectX2AddsTwiceThem()
    {
        var storage = Played();
        storage.scoreBI = 10;
        // Saved half an hour ago, in seconds.
        storage.lastSavedTime = GameStorage.getTimestamp(false) - 1800;
        // Indexed by world number, so slot 1 is the first world.
        storage.worlds_last_saved_time = new[] { 0, storage.lastSavedTime };
        var data = Harness.Folder(storage);
        var gs = Harness.Start(data);

        // 30 minutes x 5 balls a spot x ball 1's multiplier 1 / 60.
        Assert.Contains("popup uiPopup: Welcome back! | Your balls earned this while you were away | 150 | Collect | Collect x2",
            Harness.Play("screen"));
        // Play returns only the click line, with nothing else written.
        Assert.Equal("clicked collectX2\n", Harness.Play("click collectX2"));

        Assert.False(gs.uiPopup.activeSelf);
        // 10 held plus twice the 150 earned gives 310.
        Assert.Equal("310", gs.world.Score().ToString());
        Assert.Equal(310, (int)Harness.Stored(data).scoreBI);
        // The offline value is cleared once collected.
        Assert.Equal(0, (int)Harness.Stored(data).offlineCollectValue);
    }

    [Fact]
    public void DailyBonusOnANewDayShowsTheStreakAndCollectMultipliesTheBallPanels()
    {
        var storage = Played();
        // Ball 1 at level 3.
        storage.ball_levels = new[] { 0, 3 };
        storage.dailyBonusStart = Day(-2);
        // The streak began two days ago and was last updated yesterday, so today continues it as
        // day 2.
        storage.dailyBonusUpdate = Day(-1);
        var gs = Harness.Start(Harness.Folder(storage));

        Assert.Contains("popup uiDailyBonusPopup: DAILY BONUS / Come back every day to multiply your income | Collect | Day 1 | x2",
            Harness.Play("screen"));
        Assert.Equal(2, HighlightedDay(gs));
        // Right after collecting, the panel still shows 3; after 1.5 seconds it shows 6, with the
        // multiplier of 2 applied.
        Assert.Contains("ball panel 1: Red / 3 / 10 | 3 |", Harness.Play("click collect", "wait 0.2", "screen"));

        Assert.False(gs.uiDailyBonusPopup.activeSelf);
        Assert.Equal(2, (int)gs.storage.dailyBonusSavedBI);
        // The update date moves to today, so the popup will not come back the same day.
        Assert.Equal(DateTime.Now.Date, DateTime.Parse(gs.storage.dailyBonusUpdate).Date);
        Assert.Contains("ball panel 1: Red / 3 / 10 | 6 |", Harness.Play("wait 1.5", "screen"));
    }

    [Fact]
    public void BuyingTheUnlockBallOpensTheSecondWorldWithABadgeUntilItIsSelected()
    {
        var storage = Played();
        storage.scoreBI = 2000;
        // Balls 1 to 4 owned, with 2000 score to buy the fifth.
        storage.ball_levels = new[] { 0, 1, 1, 1, 1 };
        var data = Harness.Folder(storage);
        var gs = Harness.Start(data);
        Assert.False(gs.uiWorldNotification.activeSelf);

        // Buying ball 5 unlocks the second world and shows the badge.
        Harness.Play("click UIBallPanel(Clone) 5");
        Assert.True(GameWorldManager.IsUnlocked(2));
        Assert.True(gs.uiWorldNotification.activeSelf);
        // Twenty half-second screens (10 seconds) are joined so that the passing message is
        // caught.
        var screens = string.Concat(Enumerable.Range(0, 20).Select(i => Harness.Play("wait 0.5", "screen")));
        Assert.Contains("message: A new world is open!", screens);

        Assert.Contains("Planets | Catch the planets | Select | Galaxies", Harness.Play("click uiWorldButton", "wait 1", "screen"));
        var screen = Harness.Play("click world2", "wait 1", "screen");

        Assert.Contains("world 2 (planets)", screen);
        Assert.Contains("score: 0   Level 1", screen);
        Assert.Contains("ball panel 1: Mercury", screen);
        // The second world's level has 3 spots, all with its own balls.
        Assert.Equal(3, gs.spots.Count(s => s.ball.world == 2));
        Assert.False(gs.uiWorldNotification.activeSelf);
        // The first visit saves the opened flag and clears the badge.
        Assert.True(Harness.Stored(data).worlds_opened[2]);
        Assert.Equal(2, Harness.Stored(data).level);
        Assert.Equal(400, (int)Harness.Stored(data).scoreBI);
    }

    [Fact]
    public void ARestartResumesTheSavedLevelWithItsSpotsAndGoals()
    {
        var data = Harness.Folder(Played());
        Harness.Start(data, 3);
        // Holding a touch on a spot scores in level 2 and saves the level with its spots.
        Harness.Play("wait 2", "touch 0 1.7 1.5", "wait 2");
        var saved = Harness.Stored(data);
        Assert.Equal(2, saved.level_saved_id);
        Assert.True(saved.scoreBI > 0);
        Assert.Contains(saved.level_spots_v3, s => s.score > 0);

        // A restart on the same folder loads the save just written.
        var gs = Harness.Start(data, 4);
        var screen = Harness.Play("screen");

        Assert.Contains("score: " + saved.scoreBI + "   Level 2", screen);
        // Spots come back in the same order with the same ids, balls, scores and goals.
        Assert.Equal(saved.level_spots_v3.Select(s => (s.spot, s.ball, s.score.ToString(), s.goal.ToString())),
            gs.spots.Select(s => (s.settings.id, s.ball.id, s.score.ToString(), s.goal.ToString())));
        foreach (var spot in gs.spots)
        {
            // Each spot shows what is left of its goal (goal minus score) and is active.
            Assert.Contains("at " + (Vector2)spot.transform.position + ": " + (spot.goal - spot.score) + " (active)", screen);
        }
    }

    [Fact]
    public void DailyBonusCountsTheStreakCapsItAtSevenAndRestartsAfterAGap()
    {
        var data = Harness.Folder(Played());
        var gs = Harness.Start(data);

        gs.storage.dailyBonusStart = Day(-3);
        gs.storage.dailyBonusUpdate = Day(-1);
        // Started three days ago and updated yesterday: day 3.
        gs.CalcDailyBonus();
        Assert.Equal(3, HighlightedDay(gs));
        Harness.Play("click collect");

        gs.storage.dailyBonusStart = Day(-8);
        gs.storage.dailyBonusUpdate = Day(-1);
        // A streak started eight days ago is capped at day 7.
        gs.CalcDailyBonus();
        Assert.Equal(7, HighlightedDay(gs));
        Harness.Play("click collect");
        // After the day 3 and day 7 collects the saved multiplier is 10.
        Assert.Equal(2 * 5, (int)gs.storage.dailyBonusSavedBI);

        gs.storage.dailyBonusStart = Day(-8);
        gs.storage.dailyBonusUpdate = Day(-2);
        // Last updated two days ago, so the gap restarts the streak at day 1, with its start set
        // to the day before today.
        gs.CalcDailyBonus();
        Assert.Equal(1, HighlightedDay(gs));
        Assert.Equal(DateTime.Now.Date.AddDays(-1), DateTime.Parse(gs.storage.dailyBonusStart).Date);
        Harness.Play("click collect");

        // A second check on the same day shows no popup.
        gs.CalcDailyBonus();
        Assert.False(gs.uiDailyBonusPopup.activeSelf);

        // An unreadable start date shows no popup and resets both dates to now.
        gs.storage.dailyBonusStart = "yesterday";
        gs.CalcDailyBonus();
        Assert.False(gs.uiDailyBonusPopup.activeSelf);
        Assert.Equal(DateTime.Now.Date, DateTime.ParseExact(Harness.Stored(data).dailyBonusStart, DateFormat, null).Date);
        Assert.Equal(gs.storage.dailyBonusStart, gs.storage.dailyBonusUpdate);
        // 20 is the 10 from before doubled by the collect after the streak restarted.
        Assert.Equal(2 * 5 * 2, (int)gs.storage.dailyBonusSavedBI);
    }

    /// <summary>Goes to the background, sets the time of the last save back, and comes back; returns what was earned.</summary>
    static int Resume(GameState gs, int secondsAway, int boostEndAfterSave = 0)
    {
        // Pausing first lets the resume below run as a return from the background.
        Harness.Play("pause");
        var t = GameStorage.getTimestamp(false) - secondsAway;
        gs.storage.lastSavedTime = t;
        gs.storage.worlds_last_saved_time = new[] { 0, t };
        // A boost end is stored relative to the save time; 0 means no boost was running.
        gs.storage.boosts_start_v3 = new[] { 0, boostEndAfterSave == 0 ? 0 : t + boostEndAfterSave };
        gs.storage.boosts_hold_v3 = new[] { 0, 0 };
        Harness.Play("resume");
        // The popup shows only when something was earned; otherwise the result is 0.
        var earned = gs.uiPopup.activeSelf ? (int)gs.storage.offlineCollectValue : 0;
        // Collecting closes the popup, ready for the next round.
        Harness.Play("click collect");
        return earned;
    }

    [Fact]
    public void OfflineProfitNeedsTheMinimumTimeIsCappedAndCountsAScoreBoosterRunningAfterTheSave()
    {
        var storage = Played();
        // Ball 1 at level 1 with a daily multiplier of 12 earns 5 x 12 / 60 = 1 a second.
        storage.dailyBonusSavedBI = 12;
        var gs = Harness.Start(Harness.Folder(storage));
        // Offline time is capped at 120 minutes, which at 1 a second is 7200.
        var capped = 120 * 60;

        // 50 seconds is under the minimum, so nothing is earned.
        Assert.Equal(0, Resume(gs, 50));
        // 60 seconds earns 60, plus the few seconds that pass while the test runs.
        Assert.InRange(Resume(gs, 60), 60, 65);
        Assert.Equal(capped, Resume(gs, 3 * 60 * 60));
        // A booster that ended 10 s before the save adds nothing.
        Assert.Equal(capped, Resume(gs, 3 * 60 * 60, -10));
        // A score booster (x2) running on after the save adds its seconds left, up to its 60 s.
        Assert.Equal(capped + 59, Resume(gs, 3 * 60 * 60, 59));
        // 90 seconds left on the booster still counts as only its 60.
        Assert.Equal(capped + 60, Resume(gs, 3 * 60 * 60, 90));
        Assert.False(gs.uiPopup.activeSelf);
    }

    [Fact]
    public void SecondWorldIsLockedUntilItsBallIsOwnedAndBadgedUntilVisited()
    {
        var storage = Played();
        // Four balls owned: the second world stays locked and has no badge.
        storage.ball_levels = new[] { 0, 1, 1, 1, 1 };
        var gs = Harness.Start(Harness.Folder(storage));
        Assert.False(GameWorldManager.IsUnlocked(2));
        Assert.False(gs.uiWorldNotification.activeSelf);
        Assert.Contains("Planets | Unlock the Orange ball to open | Locked | Galaxies | Coming in a future update | Coming soon",
            Harness.Play("click uiWorldButton", "wait 1", "screen"));

        storage.ball_levels = new[] { 0, 1, 1, 1, 1, 1 };
        // Starting with the fifth ball already owned unlocks the world and shows the badge, but
        // not the new world message.
        gs = Harness.Start(Harness.Folder(storage));
        Assert.True(GameWorldManager.IsUnlocked(2));
        Assert.True(gs.uiWorldNotification.activeSelf);
        var screens = string.Concat(Enumerable.Range(0, 20).Select(i => Harness.Play("wait 0.5", "screen")));
        Assert.DoesNotContain("A new world is open!", screens);

        storage.worlds_opened = new[] { false, false, true };
        // The saved opened flag means the world was visited, so there is no badge.
        gs = Harness.Start(Harness.Folder(storage));
        Assert.True(GameWorldManager.IsUnlocked(2));
        Assert.False(gs.uiWorldNotification.activeSelf);

        // Flags saved with the second world's slot unset: visiting it sets and saves it.
        storage.worlds_opened = new[] { false, false, false };
        var data = Harness.Folder(storage);
        gs = Harness.Start(data);
        Assert.True(gs.uiWorldNotification.activeSelf);
        Harness.Play("click uiWorldButton", "wait 1", "click world2", "wait 1");
        Assert.False(gs.uiWorldNotification.activeSelf);
        Assert.True(Harness.Stored(data).worlds_opened[2]);
    }

    [Fact]
    public void LoadingAMissingOrBrokenSaveGivesAFreshDefault()
    {
        var data = Harness.NewFolder();
        // A cut-off JSON file loads as the default save.
        File.WriteAllText(Path.Combine(data, "game.json"), "{\"level\":5,\"scoreBI\":");
        var gs = Harness.Start(data);
        Assert.Equal(1, gs.storage.level);
        Assert.Equal(0, (int)gs.storage.scoreBI);
        Assert.Contains("score: 0   Level 1", Harness.Play("screen"));

        // A file holding just null loads as the default save too, and so does a missing file.
        File.WriteAllText(Path.Combine(data, "game.json"), "null");
        Assert.Equal(1, GameStorage.Load().level);
        File.Delete(Path.Combine(data, "game.json"));
        var fresh = GameStorage.Load();
        Assert.Equal(1, fresh.level);
        Assert.Equal(1, (int)fresh.dailyBonusSavedBI);
        // A default save owns no balls.
        Assert.Empty(fresh.ball_levels);

        // The old integer field is read into dailyBonusSavedBI, and the old field itself is left
        // at 1.
        File.WriteAllText(Path.Combine(data, "game.json"), "{\"level\":5,\"dailyBonusSaved\":3}");
        var old = GameStorage.Load();
        Assert.Equal(5, old.level);
        Assert.Equal(3, (int)old.dailyBonusSavedBI);
        Assert.Equal(1, old.dailyBonusSaved);
    }

    [Fact]
    public void SaveKeepsBigScoresAndLevelSpots()
    {
        var gs = Harness.Start();
        // 30 digits, well past the range of a long.
        var big = System.Numerics.BigInteger.Parse("123456789012345678901234567890");
        gs.storage.scoreBI = big;
        gs.storage.scoreBI2 = big + 1;
        gs.storage.offlineCollectValue = big * 2;
        gs.storage.dailyBonusSavedBI = big * 3;
        // Two spots in the second world's list: one with big numbers, one with small ones.
        gs.storage.level_spots2_v3 = new[]
        {
            new GameStorageSpot { ball = 2, spot = 14, score = new BigInteger("98765432109876543210"), goal = new BigInteger(big) },
            new GameStorageSpot { ball = 7, spot = 19, score = 0, goal = 45 },
        };
        gs.storage.Save();

        var loaded = GameStorage.Load();
        Assert.Equal(big, loaded.scoreBI);
        Assert.Equal(big + 1, loaded.scoreBI2);
        Assert.Equal(big * 2, loaded.offlineCollectValue);
        Assert.Equal(big * 3, loaded.dailyBonusSavedBI);
        // Both spots come back in order with their exact digits.
        Assert.Equal(new[] { (2, 14, "98765432109876543210", big.ToString()), (7, 19, "0", "45") },
            loaded.level_spots2_v3.Select(s => (s.ball, s.spot, s.score.ToString(), s.goal.ToString())));
    }
}
