using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
    /// <summary>A data folder with the save in it; its tutorials are done, so none pauses the play.</summary>
    static string Saved(GameStorage storage)
    {
        storage.tutorial_upgrades = storage.tutorial_unlocks = storage.tutorial_booster = false;
        return Harness.Folder(storage);
    }

    static GameStorageSpot SavedSpot(int ball, int spot, int goal)
    {
        return new GameStorageSpot { ball = ball, spot = spot, goal = goal, score = 0 };
    }

    /// <summary>Starts the game and runs until the config is in and the world is built.</summary>
    static GameState Start(string data)
    {
        var gs = Harness.Start(data);
        RunUntil(() => gs.world != null, 6);
        return gs;
    }

    static bool RunUntil(Func<bool> done, float seconds)
    {
        var end = Time.time + seconds;
        while (!done() && Time.time < end) Engine.Frame();
        return done();
    }

    static void Touch(float x, float y)
    {
        Input.SetTouches(Camera.main.WorldToScreenPoint(new Vector3(x, y)));
    }

    static string Text(Spot spot)
    {
        return spot.GetComponentInChildren<TextMeshPro>().text;
    }

    static bool Within(Vector2 p, float margin)
    {
        return p.x > Ball.clipLeftBottom.x + margin && p.x < Ball.clipRightTop.x - margin &&
               p.y > Ball.clipLeftBottom.y + margin && p.y < Ball.clipRightTop.y - margin;
    }

    static int Count(GameState gs, int ball)
    {
        return gs.balls.Count(b => b.ballEnabled && b.settings.id == ball);
    }

    /// <summary>The balls that Physics2D still keeps from touching another collider.</summary>
    static IEnumerable<Ball> SetAside()
    {
        var pairs = (IEnumerable<(Collider2D, Collider2D)>)typeof(Physics2D).GetField("ignored", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return pairs.Select(p => p.Item1.GetComponent<Ball>()).Where(b => b != null);
    }

    /// <summary>Runs the action and returns what the game logged meanwhile.</summary>
    static string Logged(Action action)
    {
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(stderr);
        }
        return log.ToString();
    }

    [Fact]
    public void BallsEnterFromTheSidesBounceAndBurstWhenTheirColourHasNoSpot()
    {
        var gs = Start(Saved(new GameStorage
        {
            level = 2, level_saved_id = 2, ball_levels = new[] { 0, 1, 1 },
            level_spots_v3 = new[] { SavedSpot(1, 15, 3), SavedSpot(2, 18, 90) }
        }));
        var seen = new HashSet<int>();
        var inside = new HashSet<int>();
        int fromSides = 0, bounces = 0;
        for (var frame = 0; frame < 8 * 60; frame++)
        {
            var before = gs.balls.Where(b => b.ballEnabled && b.targetSpot == null).ToDictionary(b => b.uid, b => b.force);
            Engine.Frame();
            foreach (var b in gs.balls.Where(b => b.ballEnabled))
            {
                var p = (Vector2)b.transform.position;
                var size = b.settings.size;
                // A ball starts at most one size beyond the edge and may have moved one step in before it is seen.
                if (seen.Add(b.uid) && Mathf.Abs(p.x) >= Ball.clipRightTop.x - size / 2) fromSides++;
                // Once in, a ball stays in: it bounces off the edges.
                if (Within(p, 0)) inside.Add(b.uid);
                else Assert.DoesNotContain(b.uid, inside);
                // A ball away from the edges and from any pull that turns beside another ball bounced off it.
                if (Within(p, size) && b.targetSpot == null && before.TryGetValue(b.uid, out var force) && force != b.force &&
                    gs.balls.Any(o => o != b && o.ballEnabled && ((Vector2)o.transform.position - p).magnitude <= size + 0.05f))
                    bounces++;
            }
        }
        Assert.True(seen.Count >= 10, "balls seen: " + seen.Count);
        Assert.Equal(seen.Count, fromSides);
        Assert.True(inside.Count >= 10, "balls that came in: " + inside.Count);
        Assert.True(bounces > 0);

        // The last spot of ball 1 bursts: the balls of ball 1 burst with it, those of ball 2 fly on.
        var red = gs.spots.Single(s => s.ball.id == 1);
        Touch(0, 1.7f);
        Assert.True(RunUntil(() => !red.isActive(), 10));
        Input.SetTouches();
        var flying = 0;
        while (red != null)
        {
            flying = Count(gs, 1);
            Engine.Frame();
        }
        Engine.Frame();
        Assert.True(flying > 0);
        Assert.Equal(0, Count(gs, 1));
        // A burst ball goes back to the pool with every contact it set aside (its spot's, other balls') restored.
        Assert.DoesNotContain(SetAside(), b => !b.ballEnabled);
        Engine.Run(3);
        Assert.Equal(0, Count(gs, 1));
        Assert.True(Count(gs, 2) > 0);
        Assert.Contains("spot ball 2", Harness.Play("screen"));
    }

    [Fact]
    public void HoldingASpotPullsItsBallsInCountsDownAndBurstsItForItsReward()
    {
        var gs = Start(Harness.NewFolder());
        // Without a finger, a ball that comes near a spot is pulled in and counts it down.
        Assert.True(RunUntil(() => gs.spots.Any(s => Text(s) == "2"), 15));
        Assert.Equal(3, gs.spots.Count);

        var held = gs.spots.First(s => Text(s) == "3");
        var pos = held.transform.position;
        var texts = new List<string>();
        var score = gs.world.Score();
        Touch(pos.x, pos.y);
        Engine.Frame();
        while (held.isActive() && Time.time < 30)
        {
            Assert.All(gs.balls.Where(b => b.ballEnabled), b => Assert.Same(held, b.targetSpot));
            texts.Add(Text(held));
            score = gs.world.Score();
            Engine.Frame();
        }
        Input.SetTouches();
        Assert.False(held.isActive());
        Assert.Contains("1", texts);
        Assert.Equal(score + 3, gs.world.Score());
        Assert.Equal("+3", Text(held));
        Assert.True(Engine.All().Count(g => g.activeInHierarchy && g.GetComponent<ScoreBall>() != null) >= 10);

        Engine.Run(2);
        Assert.True(held == null);
        Assert.DoesNotContain(held, gs.spots);
    }

    [Fact]
    public void FinishingALevelSavesItPlaysTheWinOffersTheBonusAndBuildsTheNextLevel()
    {
        var data = Saved(new GameStorage
        {
            level = 6, level_saved_id = 6, ball_levels = new[] { 0, 5, 5, 3 }, reviewRequestShowed = true,
            level_spots_v3 = new[] { SavedSpot(1, 15, 5) }
        });
        // The config's offline earnings x2 is a video; the level bonus x2 keeps its own rewarded ad.
        File.WriteAllText(Path.Combine(data, "webloader_config_1.0.cache"), File.ReadAllText(Path.Combine(Resources.folder, "config_1.0.json"))
            .Replace("\"offline_collectx2_ads\": \"incentivized\"", "\"offline_collectx2_ads\": \"video\""));
        var gs = Start(data);
        var log = Logged(() =>
        {
            Touch(0, 1.7f);
            Assert.True(RunUntil(() => gs.world.Level() == 7, 10));
            Input.SetTouches();
            Engine.Run(2.5f);
        });

        Assert.Equal(7, Harness.Stored(data).level);
        Assert.Contains("PlayOneShot first_win", log);
        Assert.StartsWith("<color=#ff4d4d>L</color><color=#4da6ff>E</color>", gs.uiBigText.GetComponent<Text>().text);
        var screen = Harness.Play("screen");
        Assert.Contains("big text: LEVEL UP!", screen);
        Assert.Contains("popup uiLevelBonusPopup: 300 | Level bonus | Collect | Collect x2", screen);

        var score = gs.world.Score();
        Assert.Contains("MoPub: showing rewarded video", Logged(() => Assert.Equal("clicked collectX2\n", Harness.Play("click collectX2"))));
        Assert.True(RunUntil(() => gs.spots.Count == 9, 5));
        Assert.Equal(score + 300, gs.world.Score());
        Assert.Contains("Level 7", Harness.Play("screen"));
        // Level 7's goal, 1500, is shared out over the spots in proportion to their balls' multipliers.
        Assert.All(gs.spots, s => Assert.Equal(new[] { 0, 50, 150, 300 }[s.ball.id].ToString(), s.goal.ToString()));
    }

    [Fact]
    public void ATimeLevelStartsOnATapAndWhenTimeRunsOutReplaysLongerWithALowerGoal()
    {
        var gs = Start(Saved(new GameStorage { level = 3 }));
        Assert.Contains("popup uiLevelTimePopup: Clear all spots in | 60 sec | Tap to start", Harness.Play("screen"));
        Assert.Empty(gs.spots);

        Harness.Play("click uiLevelTimePopup", "wait 1");
        Assert.Equal(9, gs.spots.Count);
        Assert.All(gs.spots, s => Assert.Equal("13", s.goal.ToString()));
        Harness.Play("wait 31");
        Assert.InRange(gs.uiTimerPanel.GetComponentInChildren<Image>().fillAmount, 0.45f, 0.55f);

        var log = Logged(() =>
        {
            Assert.True(RunUntil(() => UILevelTimePopup.showed, 30));
            Engine.Run(2.5f);
        });
        Assert.Contains("AdsManager.Show video tag level_fail", log);
        var screen = Harness.Play("screen");
        Assert.Contains("big text: NEXT: 75 SEC", screen);
        Assert.Contains("popup uiLevelTimePopup: Time is up!", screen);
        Assert.Contains(gs.spots, s => s.isActive());

        Harness.Play("click uiLevelTimePopup", "wait 1");
        Assert.Equal(9, gs.spots.Count);
        Assert.All(gs.spots, s => Assert.Equal("10", s.goal.ToString()));
        Assert.Equal(75, gs.GetLevelTimeLimit());
        Assert.True(gs.uiTimerPanel.activeSelf);
    }

    [Fact]
    public void BallCostAndWaveMultiplierStepUpAtTheLevelStepAndTakeTheDailyCoefficientInTheFirstWorld()
    {
        var gs = Start(Harness.NewFolder());
        var red = GameSettings.instance.balls1[0];
        Assert.Equal("6", red.Cost(1).ToString());
        Assert.Equal("9", red.Cost(2).ToString());
        Assert.Equal("13", red.Cost(3).ToString());
        Assert.Equal("9", red.Cost(2).ToString());

        // Blue: 3 + 3 a level, doubled every 10 levels.
        var blue = GameSettings.instance.balls1[1];
        Assert.Equal("27", blue.WaveMultiplier(9, 1).ToString());
        Assert.Equal("60", blue.WaveMultiplier(10, 1).ToString());
        Assert.Equal("114", blue.WaveMultiplier(19, 1).ToString());
        Assert.Equal("240", blue.WaveMultiplier(20, 1).ToString());
        Assert.Equal("3", red.Goal().ToString());
        gs.storage.dailyBonusSavedBI = 5;
        Assert.Equal("1200", blue.WaveMultiplier(20, 1).ToString());
        Assert.Equal("15", red.Goal().ToString());
        Assert.Equal("240", GameSettings.instance.balls2[1].WaveMultiplier(20, 1).ToString());
    }

    [Fact]
    public void TheTimeLimitGrowsWithEachAttemptAndStartsAgainOnANewTimeLevel()
    {
        // Back on level 3 after one failed attempt: the start popup shows the limit the level then runs with.
        var gs = Start(Saved(new GameStorage { level = 3, level_time_last = 3, level_time_attempt = 1 }));
        Assert.Contains("| 75 sec |", Harness.Play("screen"));
        Harness.Play("click uiLevelTimePopup");
        Assert.Equal(2, gs.storage.level_time_attempt);
        Assert.Equal(75, gs.GetLevelTimeLimit());
        Assert.Equal(90, gs.GetLevelTimeLimit(1));

        // Level 8 starts from its own 90 seconds, whatever attempts level 3 took.
        gs = Start(Saved(new GameStorage { level = 8, level_time_last = 3, level_time_attempt = 4 }));
        Assert.Contains("| 90 sec |", Harness.Play("screen"));
        Harness.Play("click uiLevelTimePopup");
        Assert.Equal(1, gs.storage.level_time_attempt);
        Assert.Equal(90, gs.GetLevelTimeLimit());
    }

    [Fact]
    public void PastTheLastLevelTheLastLevelsSettingsGoOn()
    {
        var gs = Start(Saved(new GameStorage { level = 14 }));
        var config = GameSettings.instance;
        Assert.Equal(12, config.GetLevel(config.levels1, 12).id);
        Assert.Equal(12, config.GetLevel(config.levels1, 13).id);
        Assert.Equal(8, config.GetLevel(config.levels2, 9).id);
        // Level 14 plays with level 12's goal coefficient, 24.
        Assert.Contains("Level 14", Harness.Play("screen"));
        Assert.StartsWith("Goal=24 ", gs.debugText1.GetComponent<Text>().text);
        Assert.Equal(9, gs.spots.Count);
    }

    [Fact]
    public void ALevelWithAGoalCoefficientSharesItsComputedGoalOverTheSpots()
    {
        // Level 2: goal 20 x (multipliers 1 + 3) = 80, shared over 4 red and 4 blue spots by their goals 3 and 9.
        var gs = Start(Saved(new GameStorage { level = 2, ball_levels = new[] { 0, 1, 1 } }));
        Assert.StartsWith("Goal=80 ", gs.debugText1.GetComponent<Text>().text);
        Assert.Equal(8, gs.spots.Count);
        Assert.All(gs.spots, s => Assert.Equal(s.ball.id == 1 ? "5" : "15", s.goal.ToString()));

        // Red at level 4 alone: 80 over 9 spots of 12 is 8 a spot, raised to a spot's least goal, 3 x 4.
        gs = Start(Saved(new GameStorage { level = 2, ball_levels = new[] { 0, 4 } }));
        Assert.StartsWith("Goal=80 ", gs.debugText1.GetComponent<Text>().text);
        Assert.Equal(9, gs.spots.Count);
        Assert.All(gs.spots, s => Assert.Equal("12", s.goal.ToString()));
    }
}
