using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartOpensTheFirstWorldFromTheBundledConfig()
    {
        var data = Harness.NewFolder();
        var gs = Harness.Start(data);
        var screen = Harness.Play("wait 2", "screen");

        Assert.NotNull(GameSettings.instance);
        var bundled = JsonUtility.FromJson<GameSettings>(File.ReadAllText(Path.Combine(Resources.folder, "config_1.0.json")));
        Assert.Equal(bundled.balls1.Length, GameSettings.instance.balls1.Length);
        Assert.DoesNotContain("loading", screen);
        Assert.Contains("world 1 (first)", screen);
        Assert.Contains("Level 1", screen);
        Assert.Equal(3, gs.spots.Count);
        Assert.Contains("ball panel 1:", screen);
    }
}
