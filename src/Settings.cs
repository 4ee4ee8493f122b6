/*
 * Holds constants and the JSON-mapped configuration model for the game. GameSettings.LoadConfig
 * fetches text through WebLoader and deserialises it with JsonUtility into GameSettings.instance,
 * which the other classes read through lookup helpers. BallSettings and LevelSettings receive big
 * amounts as strings and parse them into BigInteger on first use. BallSettings also caches its
 * last cost, goal and wave-multiplier results, keyed on the inputs that affect them. Several of
 * these results depend on GameState.instance, so they need both a loaded config and a running game
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameConstants {

  public const string timeFormat = "yyyy-MM-dd HH:mm:ss";
  public const string notificationURL = "https://ball.elratra.example/notifications";

  public const Int32 colorGroup = 3;
  public const Int32 spotCount = 9;

  public const string GAMECENTER_LEADERBOARD_FIRST = "YOUR_LEADERBOARD_FIRST_ID";
  public const string GAMECENTER_LEADERBOARD_PLANETS = "YOUR_LEADERBOARD_PLANETS_ID";
  public const string GAMECENTER_ACHIEVEMENT_FLOOD = "YOUR_ACHIEVEMENT_FLOOD_ID";
  public const string GAMECENTER_ACHIEVEMENT_MAGNETO = "YOUR_ACHIEVEMENT_MAGNETO_ID";
  public const string GAMECENTER_ACHIEVEMENT_NOCOLOR = "YOUR_ACHIEVEMENT_NOCOLOR_ID";
  public const string GAMECENTER_ACHIEVEMENT_INCOME = "YOUR_ACHIEVEMENT_INCOME_ID";
  public const string GAMECENTER_ACHIEVEMENT_SPEED = "YOUR_ACHIEVEMENT_SPEED_ID";
  public const string GAMECENTER_ACHIEVEMENT_10_BALLS = "YOUR_ACHIEVEMENT_10_BALLS_ID";
  public const string GAMECENTER_ACHIEVEMENT_20_BALLS = "YOUR_ACHIEVEMENT_20_BALLS_ID";
  public const string GAMECENTER_ACHIEVEMENT_DAY_7_BONUS = "YOUR_ACHIEVEMENT_DAY_7_BONUS_ID";

  public const string GAMECENTER_ACHIEVEMENT_PLANETS_WORLD = "YOUR_ACHIEVEMENT_PLANETS_WORLD_ID";
  public const string GAMECENTER_ACHIEVEMENT_10_PLANETS = "YOUR_ACHIEVEMENT_10_PLANETS_ID";
  public const string GAMECENTER_ACHIEVEMENT_20_PLANETS = "YOUR_ACHIEVEMENT_20_PLANETS_ID";

  /// <summary>
  /// The three background colours share one RGB value and differ only in alpha: opaque, 0.7 for
  /// fades and 0 for fully transparent.
  /// </summary>
  public static Color backgroundColor = new Color(0.16078432f, 0.16470589f, 0.16862746f);
  public static Color backgroundColorFade = new Color(0.16078432f, 0.16470589f, 0.16862746f, 0.7f);
  public static Color backgroundColorAlpha = new Color(0.16078432f, 0.16470589f, 0.16862746f, 0f);

  public static Color uiPlateBackground = new Color(0.13333334f, 0.18039216f, 0.23529412f);
  public static Color uiPlateBackgroundDisabled = new Color(0.13333334f, 0.18039216f, 0.23529412f, 0.5f);

  public static Color uiBoostBgActive = new Color(0.36862746f, 0.5294118f, 0.39607844f);

  public static Color boostColor = new Color(0.5803922f, 0.5803922f, 0.58431375f);

  public static Color whiteSemiAlpha = new Color(1f, 1f, 1f, 0.5f);

  public static Color whiteAlpha = new Color(1f, 1f, 1f, 0f);

}

/// <summary>
/// One ball definition from the config. cost, reward, goal and wave fields arrive as strings and
/// are turned into BigInteger by the lazy properties below.
/// </summary>
[System.Serializable]
public class BallSettings {
  public Int32 world;
  public Int32 id;
  public Int32 parent_id;
  public Int32 parent_level;
  public Int32 auto_level;
  public String cost;
  public String cost_auto;
  public String reward;
  public String goal;
  public String goal_max;
  public float speed;
  public float speed_increment;
  public float speed_max;
  public String color;
  public Int32 sprite;
  public float size;
  public float cost_coefficient;
  public float reward_coefficient;
  public Int32 spots_count_max;
  public String wave_multiplier_start;
  public String wave_multiplier_increment;
  public Int32 level_step;
  public float level_step_coefficient;

  public Int32 level = 1;

  private BigInteger _bCost;
  private BigInteger _bCostAuto;
  private BigInteger _bReward;
  private BigInteger _bGoal;
  private BigInteger _bGoalMax;
  private BigInteger _bWaveMultiplierStart;
  private BigInteger _bWaveMultiplierIncrement;

  public String GetTitle(){
    return GameSettings.instance.GetMessage("ball_" + world + "_" + id);
  }

  /// <summary>
  /// The config stores hex without '#', so it is prefixed before parsing. The parse result is
  /// returned without checking the success flag.
  /// </summary>
  public Color Color() {
    Color res = new Color();
    ColorUtility.TryParseHtmlString("#" + color, out res);
    return res;
  }

  /// <summary>
  /// Parses cost on first read and caches it. Assigning the property replaces the cached value
  /// without touching the string.
  /// </summary>
  private BigInteger bCost {
    get { if(_bCost == null) _bCost = new BigInteger(cost); return _bCost; }
    set { _bCost = value; }
  }
  public BigInteger bCostAuto {
    get { if(_bCostAuto == null) _bCostAuto = new BigInteger(cost_auto); return _bCostAuto; }
    set { _bCostAuto = value; }
  }

  private BigInteger bReward {
    get { if(_bReward == null) _bReward = new BigInteger(reward); return _bReward; }
    set { _bReward = value; }
  }

  public BigInteger bGoal {
    get { if(_bGoal == null) _bGoal = new BigInteger(goal); return _bGoal; }
    set { _bGoal = value; }
  }
  public BigInteger bGoalMax {
    get { if(_bGoalMax == null) _bGoalMax = new BigInteger(goal_max); return _bGoalMax; }
    set { _bGoalMax = value; }
  }
  private BigInteger bWaveMultiplierStart {
    get { if(_bWaveMultiplierStart == null) _bWaveMultiplierStart = new BigInteger(wave_multiplier_start); return _bWaveMultiplierStart; }
    set { _bWaveMultiplierStart = value; }
  }

  private BigInteger bWaveMultiplierIncrement {
    get { if(_bWaveMultiplierIncrement == null) _bWaveMultiplierIncrement = new BigInteger(wave_multiplier_increment); return _bWaveMultiplierIncrement; }
    set { _bWaveMultiplierIncrement = value; }
  }

  private Int32 _CostLastLevel = -1;
  private BigInteger _CostLast;
  /// <summary>
  /// cost_coefficient is used as a fixed-point tenth. With a coefficient of 1.5 the shift is 15,
  /// and level 3 gives bCost·15²/10² = bCost·225/100, i.e. 2.25×, truncated by integer division
  /// after the multiply. Only the most recent level is cached, so alternating levels recompute each
  /// time.
  /// </summary>
  public BigInteger Cost(Int32 level) {
    if(_CostLastLevel == level){return _CostLast;}
    var shift = Mathf.RoundToInt(cost_coefficient*10);
    var mul = BigInteger.Pow(shift, level-1);
    _CostLast = bCost * mul / BigInteger.Pow(10, (level-1));
    _CostLastLevel = level;
    return _CostLast;
  }

  /// <summary>
  /// Reward is the same value as Goal.
  /// </summary>
  public BigInteger Reward(){
    return Goal();
  }

  private Int32 _GoalLastLevel = -1;
  private Int32 _GoalLastBallLevel = -1;
  private BigInteger _GoalLast;
  private System.Numerics.BigInteger _GoalLastDailyBonus = 0;
  /// <summary>
  /// Goal is WaveMultiplier(ball level) × bGoal. It is recomputed only when the world level, this
  /// ball's level or the daily bonus coefficient changes from the last call.
  /// </summary>
  public BigInteger Goal(){
    var ball_level = GameState.instance.world.BallLevel(id);
    var daily = GameState.instance.storage.GetDailyBonusCoefficient();
    if(_GoalLastLevel == GameState.instance.world.Level() && _GoalLastBallLevel == ball_level && _GoalLastDailyBonus == daily){return _GoalLast;}

    _GoalLast = WaveMultiplier(ball_level) * bGoal;

    _GoalLastLevel = GameState.instance.world.Level();
    _GoalLastBallLevel = ball_level;
    _GoalLastDailyBonus = daily;
    return _GoalLast;
  }

  /// <summary>
  /// Linear growth with a ceiling. With speed 2, increment 0.5 and max 4, level 3 gives 3 and level
  /// 6 would give 4.5 but returns 4.
  /// </summary>
  public float Speed(Int32 level){
    return Mathf.Min(speed_max, speed + speed_increment * (level-1));
  }


  public BigInteger WaveMultiplier(Int32 level){
    return WaveMultiplier(level, GameState.instance.world.Level());
  }

  private Int32 _WaveMultiplierLastHash;
  private BigInteger _WaveMultiplierLast;
  private BigInteger _WaveMultiplierLastDailyBonus = 0;

  /// <summary>
  /// The daily bonus multiplies only world-1 balls; other worlds use 1. The cache key packs level
  /// and game_level as level·1000 + game_level·1,000,000, so level 3 at game level 2 gives
  /// 2,003,000.
  /// </summary>
  public BigInteger WaveMultiplier(Int32 level, Int32 game_level){
    BigInteger daily = 1;
    if(world == 1){
      daily = GameState.instance.storage.GetDailyBonusCoefficient();
    }

    Int32 hash = level*1000 + game_level*1000*1000;
    if(hash != _WaveMultiplierLastHash || daily != _WaveMultiplierLastDailyBonus){
      _WaveMultiplierLastHash = hash;
      _WaveMultiplierLastDailyBonus = daily;
      // Integer division counts completed steps, so level_step must be non-zero. With level 25,
      // level_step 10 and level_step_coefficient 1.5, the multiplier is 15²/10² = 2.25 applied to
      // daily·(start + increment·24).
      var wave_count_multiplier = level/level_step;
      var multiplier = BigInteger.Pow(Mathf.RoundToInt(level_step_coefficient*10), wave_count_multiplier);
      _WaveMultiplierLast = daily * (bWaveMultiplierStart + bWaveMultiplierIncrement * new BigInteger(level-1)) * multiplier / BigInteger.Pow(10, wave_count_multiplier);
    }
    return _WaveMultiplierLast;
  }

}

[System.Serializable]
public class SpotSettings {
  public Int32 id;
  public Int32 level_id;
  public Int32 ball;
  public float x;
  public float y;
  public float angle;
  public float size;
  public float size_autopull;
  public Int32 balls_count;
  public Int32 is_auto_spot;
}

/// <summary>
/// One level row from the config. goal and bonus strings are parsed into BigInteger on first call
/// and cached.
/// </summary>
[System.Serializable]
public class LevelSettings {
  public Int32 id;
  public Int32 time;
  public String goal;
  public String bonus;
  public Int32 goal_coefficient;

  private BigInteger _bGoal;
  private BigInteger _bBonus;

  public BigInteger Goal(){
    if(_bGoal == null) {_bGoal = new BigInteger(goal); return _bGoal;}
    return _bGoal;
  }

  public BigInteger Bonus(){
    if(_bBonus == null) {_bBonus = new BigInteger(bonus); return _bBonus;}
    return _bBonus;
  }
}

[System.Serializable]
public class BoostSettings {
  public Int32 id;
  public String code;
  public Int32 duration;
  public Int32 hold;
  public Int32 value;
  public Int32 balls;

  public String GetTitle(){
    return GameSettings.instance.GetMessage("boost_" + code);
  }
}

/// <summary>
/// One row per bonus day, looked up by GetDailyBonus.
/// </summary>
[System.Serializable]
public class DailyBonusSettings {
  public Int32 day;
  public Int32 coefficient;
}

[System.Serializable]
public class AdsSettings {
  public String booster_ads;
  public Int32 booster_ads_skip_first;
  public String offline_collect_ads;
  public String offline_collectx2_ads;
  public String ball;
  public String level_bonus_ads;
  public String level_bonusx2_ads;
  public String level_fail;
  public float level_skip_button_delay;
  public Int32 video_skip_period;
  public Int32 video_skip_ignore_reward;
}

[System.Serializable]
public class CommonSettings {
  public Int32 id;
  public float generation_y_min;
  public float generation_y_max;
  public float pull;
  public float pull_increment;
  public float pull_cost;
  public float pull_cost_coefficient;
  public float hold_delay;
  public float hold_pull_increment;
  public float hold_pull_max;
  public float hold_cooldown;
  public Int32 hold_one;
  public Int32 hold_complete;
  public Int32 hold_line;
  public Int32 keep_direction;
  public Int32 tap_only;
  public Int32 offline_cap_min;
  public Int32 offline_cap_max;
  public Int32 offline_balls_per_spot;
  public Int32 init_spots;
  public Int32 level_goal;
  public float level_goal_coefficient;
  public float level_spot_goal_coefficient;
  public float wave_period_ball1;
  public float wave_period_ball2;
  public float wave_period_ball3;
  public float wave_ball_delay;
  public float wave_period_force;
  public Int32 wave_balls_count_ball1;
  public Int32 wave_balls_count_ball2;
  public Int32 wave_balls_count_ball3;
  public Int32 wave_balls_low;
  public Int32 colors_limit;
  public Int32 top_colors_limit;
  public float spot_collider_size;
  public Int32 tutorial_boost_level;
  public Int32 time_level_ball_coefficient;
  public Int32 time_level_time_increment;
  public float time_level_goal_loss_coefficient;
  public float ball_speed_decrease_after_attraction;
  public Int32 notification_daily_bonus_enabled;
  public Int32 notification_daily_bonus_hour;
  public Int32 notification_offline_collect_enabled;
  public Int32 balls_count_nonauto;
  public Int32 balls_count_auto;
  public Int32 review_request_level;
  public Int32 world2_unlock_ball;

  /// <summary>
  /// Computed in float and rounded to Int32 before becoming a BigInteger. For example, level_goal
  /// 100 with coefficient 1.5 at level 3 gives 225.
  /// </summary>
  public BigInteger LevelGoal(Int32 level){
    return Mathf.RoundToInt(level_goal * Mathf.Pow(level_goal_coefficient, level-1));
  }

  /// <summary>
  /// Linear in level with no upper bound, unlike BallSettings.Speed.
  /// </summary>
  public float Pull(Int32 level){
    return pull + pull_increment * (level-1);
  }

  /// <summary>
  /// Geometric growth rounded to Int32. pull_cost 10 with coefficient 2 at level 4 gives 80.
  /// </summary>
  public Int32 PullCost(Int32 level){
    return Mathf.RoundToInt(pull_cost * Mathf.Pow(pull_cost_coefficient, level-1));
  }
}

[System.Serializable]
public class GameMessages {
  public Int32 id;
  public String code;
  public String text_en;
  public String text_ru;
  public String text_de;
  public String text_fr;
  public String text_es;
  public String text_it;
  public String text_pt;
  public String text_ja;
  public String text_zh;
  public String text_ko;
}

/// <summary>
/// Root object of the downloaded JSON. Arrays suffixed 1 and 2 hold the per-world data, and
/// instance is set only when LoadConfig finishes.
/// </summary>
[System.Serializable]
public class GameSettings {
  public static GameSettings instance;
  public static Int32 lastConfigID = 0;

  public BallSettings[] balls1;
  public BallSettings[] balls2;
  public SpotSettings[] spots1;
  public SpotSettings[] spots2;
  public LevelSettings[] levels1;
  public LevelSettings[] levels2;
  public BoostSettings[] boosts;
  public CommonSettings[] settings;
  public AdsSettings ads_settings;
  public GameMessages[] messages;
  public DailyBonusSettings[] dailybonuses;

  /// <summary>
  /// Maps message code to its localised variants. It is built lazily by GetMessage.
  /// </summary>
  private Dictionary<string, List<string>> _messages = new Dictionary<string, List<string>> ();

  /// <summary>
  /// Returns 0 when no row exists for that day.
  /// </summary>
  public int GetDailyBonus(Int32 day){
    var settings = Array.Find(dailybonuses, (DailyBonusSettings item) => { return item.day == day; });
    return settings == null ? 0 : settings.coefficient;
  }

  public String GetMessage(String code){
    // Built once, on the first call with an empty cache. Each row contributes its text for the
    // system language when that text is not empty, and English otherwise. All three Chinese
    // settings use text_zh, and rows sharing a code accumulate as variants.
    if(_messages.Count == 0) {
      for(int i = 0; i < messages.Length; i++) {
        if(!_messages.ContainsKey(messages[i].code)){ _messages[messages[i].code] = new List<string>(); }
        if(Application.systemLanguage == SystemLanguage.Russian && messages[i].text_ru != string.Empty){ _messages[messages[i].code].Add(messages[i].text_ru); }
        else if(Application.systemLanguage == SystemLanguage.German && messages[i].text_de != string.Empty){ _messages[messages[i].code].Add(messages[i].text_de); }
        else if(Application.systemLanguage == SystemLanguage.French && messages[i].text_fr != string.Empty){ _messages[messages[i].code].Add(messages[i].text_fr); }
        else if(Application.systemLanguage == SystemLanguage.Spanish && messages[i].text_es != string.Empty){  _messages[messages[i].code].Add(messages[i].text_es); }
        else if(Application.systemLanguage == SystemLanguage.Italian && messages[i].text_it != string.Empty){  _messages[messages[i].code].Add(messages[i].text_it); }
        else if(Application.systemLanguage == SystemLanguage.Portuguese && messages[i].text_pt != string.Empty){  _messages[messages[i].code].Add(messages[i].text_pt); }
        else if(Application.systemLanguage == SystemLanguage.Japanese && messages[i].text_ja != string.Empty){  _messages[messages[i].code].Add(messages[i].text_ja); }
        else if(Application.systemLanguage == SystemLanguage.Chinese && messages[i].text_zh != string.Empty){  _messages[messages[i].code].Add(messages[i].text_zh); }
        else if(Application.systemLanguage == SystemLanguage.ChineseSimplified && messages[i].text_zh != string.Empty){ _messages[messages[i].code].Add(messages[i].text_zh); }
        else if(Application.systemLanguage == SystemLanguage.ChineseTraditional && messages[i].text_zh != string.Empty){ _messages[messages[i].code].Add(messages[i].text_zh); }
        else if(Application.systemLanguage == SystemLanguage.Korean && messages[i].text_ko != string.Empty){ _messages[messages[i].code].Add(messages[i].text_ko); }
        else { _messages[messages[i].code].Add(messages[i].text_en); }
      }
    };

    if(_messages.ContainsKey(code)){
      List<string> arr = _messages[code];
      // Duplicate codes give random variation between texts. An unknown code is returned unchanged
      // as its own text.
      return arr[UnityEngine.Random.Range(0, arr.Count)];
    } else
      return code;
  }

  /// <summary>
  /// Falls back to the nearest lower defined id. With ids 1–10, a request for 14 recurses through
  /// 13, 12 and 11 to level 10. If nothing at or below 1 matches, it returns a new LevelSettings
  /// with default fields.
  /// </summary>
  public LevelSettings GetLevel(LevelSettings[] levels, Int32 level){
    foreach(var item in levels){
      if(item.id == level) { return item; }
    }
    return level > 1 ? GetLevel(levels, level-1) : new LevelSettings();
  }

  /// <summary>
  /// Counts timed levels (time &gt; 0) with ids below the given level, regardless of array order.
  /// </summary>
  public Int32 GetTimeLevels(LevelSettings[] levels, Int32 level){
    Int32 res = 0;
    foreach(var item in levels){
      if(item.id < level && item.time > 0) { res ++; }
    }
    return res;
  }

  public SpotSettings[] GetSpotPlaces(SpotSettings[] spots){
    return Array.FindAll(spots, sp => sp.level_id == 5);
  }

  /// <summary>
  /// Linear search by id. Returns null when no ball has that id.
  /// </summary>
  public BallSettings GetBall(BallSettings[] balls, Int32 ball, Int32 level){
    for(int i = 0, length = balls.Length; i < length; i++) {
      if(balls[i].id == ball) {
        return balls[i];
      }
    }
    return null;
  }

  /// <summary>
  /// Primary balls are those with parent_level 0.
  /// </summary>
  public BallSettings[] GetPrimaryBalls(BallSettings[] balls){
    return Array.FindAll(balls, ball => ball.parent_level == 0);
  }

  public SpotSettings GetSpot(SpotSettings[] spots, Int32 id){
    return Array.Find(spots, (SpotSettings item) => { return item.id == id; });
  }

  public BoostSettings GetBoost(Int32 id){
    return Array.Find(boosts, (BoostSettings item) => { return item.id == id; });
  }

  /// <summary>
  /// Sums the balls of boosts 1 through id. Every id in that range must exist, or GetBoost returns
  /// null and reading balls throws.
  /// </summary>
  public int GetBoostBallsSum(Int32 id){
    int res = 0;
    for(int i = 1; i <= id; i++){
      res += GetBoost(i).balls;
    }
    return res;
  }

  /// <summary>
  /// Returns null when no settings row has that id.
  /// </summary>
  public CommonSettings GetSettings(Int32 id){
    return Array.Find(settings, item => item.id == id);
  }

  /// <summary>
  /// A coroutine, so callers must wait for it before reading instance. The random "_" parameter
  /// makes each request URL differ. instance is replaced only after LoadText has yielded and its
  /// text is deserialised.
  /// </summary>
  public static IEnumerator LoadConfig() {
    string url = "https://ball.elratra.example/endpoint?version=" + Application.version + "&device_id=" + SystemInfo.deviceUniqueIdentifier + "&_=" + UnityEngine.Random.Range(100000000, 900000000).ToString();
    var l = new WebLoader("config_" + Application.version, url);
    yield return l.LoadText(true, true);
    instance = JsonUtility.FromJson<GameSettings>(l.text);
  }
}
