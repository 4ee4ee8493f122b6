/*
 * Starts the game on fresh data folders and checks which config it loads: the bundled one by
 * default, a data-folder cache ahead of it, and the bundled one again once that cache is empty.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartOpensTheFirstWorldFromTheBundledConfig()
    {
        var data = Harness.NewFolder();
        var gs = Harness.Start(data);
        // Waiting first lets loading finish before the screen is captured.
        var screen = Harness.Play("wait 2", "screen");

        Assert.NotNull(GameSettings.instance);
        var bundled = JsonUtility.FromJson<GameSettings>(File.ReadAllText(Path.Combine(Resources.folder, "config_1.0.json")));
        // A matching ball count shows the bundled config was loaded.
        Assert.Equal(bundled.balls1.Length, GameSettings.instance.balls1.Length);
        Assert.DoesNotContain("loading", screen);
        Assert.Contains("world 1 (first)", screen);
        Assert.Contains("Level 1", screen);
        Assert.Equal(3, gs.spots.Count);
        Assert.Contains("ball panel 1:", screen);
    }

    [Fact]
    public void TheConfigCacheComesBeforeTheBundledConfigWhenTheServerCannotBeReached()
    {
        var data = Harness.NewFolder();
        var bundled = File.ReadAllText(Path.Combine(Resources.folder, "config_1.0.json"));
        // The cache differs from the bundled config only in the level label, so "Stage 1" on
        // screen proves the cache was read.
        File.WriteAllText(Path.Combine(data, "webloader_config_1.0.cache"),
            bundled.Replace("\"code\": \"level\", \"text_en\": \"Level\"", "\"code\": \"level\", \"text_en\": \"Stage\""));
        Harness.Start(data);
        Assert.Contains("Stage 1", Harness.Play("screen"));

        // An empty cache is not used, so startup falls back to the bundled "Level" label.
        File.WriteAllText(Path.Combine(data, "webloader_config_1.0.cache"), "");
        Harness.Start(data);
        Assert.Contains("Level 1", Harness.Play("screen"));
    }
}
