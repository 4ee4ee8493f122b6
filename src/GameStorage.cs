/*
 * Holds the player's persistent progress as one serializable object and moves it to and from a
 * JSON file in Unity's persistent data folder. Load reads and deserializes the file and runs
 * Migrate on the result. It falls back to a default-constructed object when reading or parsing
 * throws or yields null. Save stamps the current Unix time, records it for the active world, and
 * overwrites the file. Array-backed values such as ball levels, boost times and per-world save
 * times go through helpers that treat out-of-range indexes as defaults and grow the array on
 * write.
 */
using UnityEngine;
using System;
using System.IO;



[Serializable]
public class GameStorage
{
    /// <summary>
    /// Frame number and seconds value of the last computed timestamp, shared by all callers so
    /// repeated calls within one frame return the same value even if a second boundary passes.
    /// </summary>
    static float _last_timestamp_frame = 0;
    static int _last_timestamp = 0;
    
    // don`t use inside of save data
    public static int getTimestamp(bool cachedDuringFrame = true)
    {
        // cache for one frame
        if(_last_timestamp_frame != Time.frameCount || !cachedDuringFrame) {
            _last_timestamp_frame = Time.frameCount;
            // Seconds since 1970-01-01 UTC, rounded to an int by Convert.ToInt32; passing
            // cachedDuringFrame as false recomputes this on every call, even within the same
            // frame.
            _last_timestamp = Convert.ToInt32((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
        }
        
        return _last_timestamp;
    }
    // * Storage
    public int lastSavedTime;
    public System.Numerics.BigInteger scoreBI = 0;
    public System.Numerics.BigInteger scoreBI2 = 0;
    public int pullLevel = 1;
    
    public int boosts_run = 0;
    
    public int[] ball_levels = new int[0];
    public int[] ball2_levels = new int[0];
    
    public int[] worlds_last_saved_time = new int[0];
    
    public System.Numerics.BigInteger offlineCollectValue = 0;
    public int[] boosts_start_v3 = new int[0];
    public int[] boosts_hold_v3 = new int[0];
    
    
    public string dailyBonusStart = string.Empty;
    public string dailyBonusUpdate = string.Empty;
    /// <summary>
    /// Older int form of the daily bonus; Migrate copies values above 1 into dailyBonusSavedBI and
    /// then resets this field to 1.
    /// </summary>
    public int dailyBonusSaved = 1;
    public System.Numerics.BigInteger dailyBonusSavedBI = 1;
    
    
    public int tutorial = 3;
    public bool tutorial_upgrades = true;
    public bool tutorial_unlocks = true;
    public bool tutorial_booster = true;
    
    
    public int level = 1;
    public int level2 = 1;
    public int level_saved_id = 1;
    public int level_saved_id2 = 1;
    public GameStorageSpot[] level_spots_v3 = new GameStorageSpot[0];
    public GameStorageSpot[] level_spots2_v3 = new GameStorageSpot[0];
    public int level_time_attempt = 0;
    public int level_time_last = 0;
    public bool[] worlds_opened = new bool[0];
    public int level_last_spots_count = GameConstants.spotCount;
    
    public bool soundEnabled = true;
    public bool vibroEnabled = true;
    public bool notificationWaitStart = true;
    public bool noAdsEnabled = false;
    
    public bool reviewRequestShowed = false;
    
    public GameStorage() {
    }
    
    /// <summary>
    /// Returns the stored level when the index exists and holds a positive value; otherwise ball 1
    /// counts as level 1 and every other ball as 0. Example: with an empty array, ball 1 gives 1
    /// and ball 4 gives 0.
    /// </summary>
    public int BallLevel(int[] balls,int ball) {
        if(balls.Length > ball && balls[ball] > 0) {
            return balls[ball];    
        }
        if(ball == 1) {
          return 1;
        }
        return 0;
    }
    
    /// <summary>
    /// The array is passed by ref because Array.Resize replaces it. Example: an empty array and
    /// ball 3 give level 0+1=1, the array grows to length 4 and index 3 becomes 1; ball 1 on an
    /// empty array becomes 2, since its default level is 1.
    /// </summary>
    public void IncreaseBallLevel(ref int[] balls,int ball)
    {
        int level = BallLevel(balls,ball) + 1;
        if(balls.Length <= ball) {
          Array.Resize(ref balls, ball+1);
        }
        balls[ball] = level;
    }
    
    public int BoostAvailableAt(int boost) {
        if(boosts_hold_v3.Length > boost && boosts_hold_v3[boost] > 0) {
            return boosts_hold_v3[boost];
        }
        return 0;
    }
    
    /// <summary>
    /// Grows boosts_hold_v3 to boost+1 slots so the index is writable; new slots hold 0, which
    /// BoostAvailableAt reads as unset.
    /// </summary>
    public void SetBoostAvailableAt(int boost,int timestamp) {
        if(boosts_hold_v3.Length <= boost) {
            Array.Resize(ref boosts_hold_v3, boost+1);
        }
        boosts_hold_v3[boost] = timestamp;
    }
    
    public int BoostEndAt(int boost) {
        if(boosts_start_v3.Length > boost && boosts_start_v3[boost] > 0) {
            return boosts_start_v3[boost];
        }
        return 0;
    }
    
    public void SetBoostEndAt(int boost,int timestamp) {
        if(boosts_start_v3.Length <= boost) {
            Array.Resize(ref boosts_start_v3, boost+1);
        }
        boosts_start_v3[boost] = timestamp;
    }
    
    /// <summary>
    /// Shifts both stored timestamps of each boost by the same number of seconds, starting at index
    /// 1 so slot 0 is left as it is.
    /// </summary>
    public void AddTimeToBoosts(int seconds) {
        for(int i=1;i<boosts_start_v3.Length;i++) {
            boosts_start_v3[i] += seconds;
            boosts_hold_v3[i] += seconds;
        }
    }
    
    public System.Numerics.BigInteger GetDailyBonusCoefficient() {
        return dailyBonusSavedBI;
    }
    
    /// <summary>
    /// An index beyond the array means no save time was ever recorded for that world, and 0 is
    /// returned.
    /// </summary>
    public int WorldSavedTime(int world) {
        if(worlds_last_saved_time.Length <= world) {
            return 0;
        }
        return worlds_last_saved_time[world];
    }
    
    void UpdateWorldSavedTime(int world,int time) {
        if(worlds_last_saved_time.Length <= world) {
            Array.Resize(ref worlds_last_saved_time, world+1);
        }
        worlds_last_saved_time[world] = time;
    }
    
    /// <summary>
    /// Runs on every load; resetting dailyBonusSaved to 1 makes it act only once per stored value.
    /// A stored value below 1 is only logged and reset, leaving dailyBonusSavedBI as it was.
    /// </summary>
    void Migrate() {
        if(this.dailyBonusSaved != 1) {
            if(this.dailyBonusSaved > 1) {
                this.dailyBonusSavedBI = this.dailyBonusSaved;
            }
            Debug.Log("Migration daily bonus = "+this.dailyBonusSavedBI.ToString());
            this.dailyBonusSaved = 1;
        }
    }
    
    
    private static string GetFilePath() {
        // storage file
        return Application.persistentDataPath + "/game.json";
    }
    
    /// <summary>
    /// Any exception, such as a missing file on first launch, is logged and a fresh object with
    /// field defaults is returned; a null deserialization result falls through to the same default.
    /// </summary>
    public static GameStorage Load() {
        try{
            var sReader = new StreamReader(GetFilePath());
            var json=sReader.ReadToEnd();
            sReader.Close();
            GameStorage gs =JsonUtility.FromJson<GameStorage>(json);
            if(gs != null) {
                gs.Migrate();
                return gs;
            }
        } catch (System.Exception e) {
            Debug.Log(e);
        }
        // all data init
        return new GameStorage();
    }
    
    /// <summary>
    /// lastSavedTime uses the frame-cached timestamp, so the per-world time written next is the
    /// same value; the world entry is skipped when no world is active. Write failures are logged
    /// and not rethrown.
    /// </summary>
    public void Save() {
        this.lastSavedTime = GameStorage.getTimestamp();
        
        if(GameState.instance.world != null) {
            UpdateWorldSavedTime(GameState.instance.world.id,this.lastSavedTime);    
        }
        
        // save file
        Debug.Log("Saving settings to "+GetFilePath());
        try{
            var sWriter = new StreamWriter(GetFilePath());
            sWriter.Write(JsonUtility.ToJson(this));
            sWriter.Close();
        } catch (System.Exception e) {
            Debug.Log(e);
        }
    }
}
