/*
 * Wraps one boost's settings and keeps its timing as end and availability timestamps in the shared
 * game storage under the settings id; StartBoost writes them and the other methods compare them
 * with the current timestamp.
 */
using UnityEngine;

public class Booster
{
    public int value;
    public BoostSettings settings;

    public Booster(BoostSettings settings)
    {
        this.settings = settings;
        this.value = settings.value;
    }

    public void StartBoost()
    {
        int now = GameStorage.getTimestamp(true);
        // With now 1000, duration 60 and hold 300, the boost ends at 1060 and can start again at
        // 1360.
        GameState.instance.storage.SetBoostEndAt(settings.id, now + settings.duration);
        GameState.instance.storage.SetBoostAvailableAt(settings.id, now + settings.duration + settings.hold);
        GameState.instance.storage.Save();

        GameEvent.DefaultCommit("boost_" + settings.code);

        GameCenterManager.SaveAchievement(BoostManager.GetAchievementName(settings.code));
    }

    public bool Boosted()
    {
        return GameState.instance.storage.BoostEndAt(settings.id) > GameStorage.getTimestamp(true);
    }

    public float AvaliableIn()
    {
        return Mathf.Max(0, GameState.instance.storage.BoostAvailableAt(settings.id) - GameStorage.getTimestamp(true));
    }

    public float EndsIn()
    {
        return Mathf.Max(0, GameState.instance.storage.BoostEndAt(settings.id) - GameStorage.getTimestamp(true));
    }

    public void Update()
    {
    }
}
