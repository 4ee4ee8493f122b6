/*
 * Keeps one shared Booster per known boost kind in static fields, built from the game settings by
 * InitAll and found by settings id through GetBoosterByID. UpdateAll is meant to run repeatedly:
 * for each booster that exists it calls its Update and stores in the matching Is flag whether that
 * boost is still active, so other code can read the flag without a lookup. InitAll must run first,
 * otherwise every field stays null, lookups return null and the flags keep their default false.
 */
using UnityEngine;

public class BoostManager
{
    public static Booster score = null;
    public static Booster color;
    public static Booster spots;
    public static Booster flood;
    public static Booster magneto;
    public static Booster speed;

    public static bool IsScore;
    public static bool IsColor;
    public static bool IsSpots;
    public static bool IsFlood;
    public static bool IsMagneto;
    public static bool IsSpeed;

    /// <summary>
    /// Checks the six fields in a fixed order and returns the first whose settings id matches, so
    /// if two boosters share an id the earlier one wins; an unknown id or an uninitialised manager
    /// gives null.
    /// </summary>
    public static Booster GetBoosterByID(int id)
    {
        if (BoostManager.score != null && BoostManager.score.settings.id == id)
            return score;
        if (BoostManager.color != null && BoostManager.color.settings.id == id)
            return color;
        if (BoostManager.spots != null && BoostManager.spots.settings.id == id)
            return spots;
        if (BoostManager.flood != null && BoostManager.flood.settings.id == id)
            return flood;
        if (BoostManager.magneto != null && BoostManager.magneto.settings.id == id)
            return magneto;
        if (BoostManager.speed != null && BoostManager.speed.settings.id == id)
            return speed;
        return null;
    }

    public static void InitAll()
    {
        BoostSettings[] boosts = GameSettings.instance.boosts;

        // A code seen twice replaces the earlier booster, and unknown codes are only logged and
        // create nothing.
        foreach (BoostSettings setting in boosts)
        {
            switch (setting.code)
            {
                case "score":
                    score = new Booster(setting);
                    break;
                case "color":
                    color = new Booster(setting);
                    break;
                case "spots":
                    spots = new Booster(setting);
                    break;
                case "flood":
                    flood = new Booster(setting);
                    break;
                case "magneto":
                    magneto = new Booster(setting);
                    break;
                case "speed":
                    speed = new Booster(setting);
                    break;
                default:
                    Debug.Log("Bad booster " + setting.code);
                    break;
            }
        }
    }

    public static string GetAchievementName(string code)
    {
        // There is no case for spots, so that code, like any unknown one, yields the empty string.
        switch (code)
        {
            case "score":
                return "ACHIEVEMENT_ID_SCORE"; // score
            case "color":
                return "ACHIEVEMENT_ID_COLOR"; // color
            case "flood":
                return "ACHIEVEMENT_ID_FLOOD"; // flood
            case "magneto":
                return "ACHIEVEMENT_ID_MAGNETO"; // magneto
            case "speed":
                return "ACHIEVEMENT_ID_SPEED"; // speed
        }

        return string.Empty;
    }

    public static void UpdateAll()
    {
        // A booster that was never created is skipped, and its flag keeps its default false.
        if (score != null)
        {
            score.Update();
            IsScore = score.Boosted();
        }

        if (color != null)
        {
            color.Update();
            IsColor = color.Boosted();
        }

        if (spots != null)
        {
            spots.Update();
            IsSpots = spots.Boosted();
        }

        if (flood != null)
        {
            flood.Update();
            IsFlood = flood.Boosted();
        }

        if (magneto != null)
        {
            magneto.Update();
            IsMagneto = magneto.Boosted();
        }

        if (speed != null)
        {
            speed.Update();
            IsSpeed = speed.Boosted();
        }
    }


    public static void AddTimeToRunning(int seconds)
    {
        // Only 1 to 119 seconds are accepted: 30 is added, saved and followed by a UI refresh,
        // while 0, negative values or 120 change nothing.
        if (seconds > 0 && seconds < 120)
        {
            GameState.instance.storage.AddTimeToBoosts(seconds);
            GameState.instance.storage.Save();

            GameState.instance.UpdateUI();
        }
    }
}
