/*
 * Runs the game loop for one scene. Awake sets the singleton, object pools and UI. Update then
 * waits until GameSettings.instance exists and calls InitGame once, which loads storage and starts
 * world 1 through InitWorld and InitLevel. InitLevel builds the level's spots and their goals.
 * Each later Update steers balls toward spots, spawns balls in per-color waves, counts down time
 * levels, and ends the level through FinishLevelAnimation and a delayed InitLevel. AddScore,
 * SaveLevel and UpdateUI only set timestamps or flags, which Update and LateUpdate act on later,
 * so bursts of calls collapse into one save or one redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using static LeanTween;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


public class GameState : MonoBehaviour
{
    /// <summary>
    /// Assigned first thing in Awake. The static helpers such as AddScore and AddNonLevelScore, and
    /// many lambdas, reach the scene through it, so they must not run before Awake.
    /// </summary>
    public static GameState instance = null;

    public Color lastSpotColor = Color.white;

    /// <summary>
    /// Text shown above the "TAP TO PLAY" prompt when the state switches to LevelPaused.
    /// unsetStateLevelPaused clears it again.
    /// </summary>
    public String bigText = String.Empty;
    public GameObject planePrefab;
    public GameObject boomPrefab;
    public GameObject spotFirstPrefab;
    public GameObject spotSpacePrefab;
    public GameObject handPrefab;

    public GameObject background;
    public GameObject uiLoading;
    public GameObject uiTop;
    public GameObject uiPopup;
    public GameObject uiDebugBar;
    public GameObject uiDailyBonusPopup;
    public GameObject uiLevelBonusPopup;
    public GameObject uiLevelTimePopup;
    public GameObject uiWorldPopup;
    public GameObject uiSettingsPopup;
    public GameObject uiWorldNotification;
    public GameObject uiBallPanelPrefab;
    public GameObject uiBoosterPanelPrefab;
    public GameObject uiTutorialUpgrade;
    public GameObject uiBallScrollView;
    public GameObject uiBoosterScrollView;
    public GameObject uiBottomMessage;
    public GameObject uiBottomPanel;
    public GameObject uiFade;
    public GameObject uiBigText;
    public GameObject uiSpotProgressPrefab;
    public GameObject uiTimerPanel;
    public GameObject uiTimerText;
    public GameObject uiFinger;
    public GameObject uiAchievementPopup;
    public GameObject uiAchievementPopupPanel;
    public GameObject uiAchievementPopupBooster;
    public GameObject uiRatePopup;
    public GameObject uiSoundButton;
    public GameObject uiScoreButton;
    public GameObject uiSettingsButton;
    public Sprite uiSoundOn;
    public Sprite uiSoundOff;
    public CanvasGroup uiMessageCanvasGroup;


    public GameObject debugText1;


    /// <summary>
    /// Live balls on the field. PlaceBall appends to this list and InitLevel empties it. Update
    /// drops balls whose ballEnabled is false each frame, so a ball leaves the list one frame after
    /// it is disabled.
    /// </summary>
    public List<Ball> balls = new List<Ball>();

    /// <summary>
    /// setState runs the leave and enter hooks for a change of state. PausePlaying, Update and
    /// DebugReset assign this field directly, so those paths skip the hooks.
    /// </summary>
    public GState state;
    public GUIBottomState uiBottomState;
    public GameStorage storage;

    public Text scoreText;
    public Text levelText;
    public Text messageText;
    public GameObject scoreBallPrefab;
    public Vector2 scorePosition;
    public GameObject collisionParticle;
    /// <summary>
    /// Set by InitLevel from world.GetLevel(world.Level()). GetLevelGoal, IsTimeLevel,
    /// GetLevelTimeLimit and FinishLevelAnimation all read it, so they need at least one InitLevel
    /// first.
    /// </summary>
    private LevelSettings levelConfig;
    /// <summary>
    /// Seconds left on a time level, counted down in Update. Zero means the level has no timer. A
    /// negative value with active spots still on the board triggers the timeout.
    /// </summary>
    private float levelTimeLimit;
    private int levelGoal;
    /// <summary>
    /// Coordinates of the last spot placed. PlaceSpot avoids this exact place while more than one
    /// free place remains, so the same position is not reused back to back.
    /// </summary>
    private Vector2 lastPlacedSpot = Vector2.zero;
    /// <summary>
    /// Becomes true the first frame GameSettings.instance exists, when Update calls InitGame.
    /// OnApplicationPause only recomputes offline profit after this.
    /// </summary>
    private bool wasLoaded;
    public ObjectPool<ScoreBall> scoreBallsPool;
    public ObjectPool<GameObject> ballParticlesPool;
    public ObjectPool<Ball> ballsPool;
    private float lastCatchedBall;
    private BigInteger scoreCapacityLeft = 0;
    private float waveNextTime;
    private int waveBallsLeft;
    private bool isWaving = false;
    private bool isWaveScheduled;
    /// <summary>
    /// Pending spawn batches, at most one per ball color. Update creates them when a color on an
    /// active spot has no live ball, drains one ball per batch per frame, and removes empty
    /// batches.
    /// </summary>
    private List<WaveConfig> waves = new List<WaveConfig>();

    /// <summary>
    /// One spawn batch. ball is the color id, nextTime is the Time.time at which the next ball may
    /// appear, and ballsLeft is how many balls remain to spawn.
    /// </summary>
    private class WaveConfig
    {
        public bool isScheduled;
        public float nextTime;
        public int ballsLeft;
        public int ball;
        public WaveConfig()
        {
        }
    }

    /// <summary>
    /// The world being played. worldFirst is always world 1, built once in InitGame, and the bottom
    /// bar reads it to decide which boosters are unlocked.
    /// </summary>
    public GameWorld world;
    public GameWorld worldFirst;
    /// <summary>
    /// Colors of the current level, at most colors_limit of them. InitLevel refills it with the
    /// owned non-auto balls in reverse primary order.
    /// </summary>
    public List<int> ballColorQueue = new List<int>();
    public List<Spot> spots = new List<Spot>();
    /// <summary>
    /// Time.time after which Update writes the level. Zero means no save is pending. SaveLevel
    /// pushes it to one second ahead on every call, so a stream of changes saves once, about a
    /// second after the last one.
    /// </summary>
    private float saveAfter;
    private int bottomBarScrollTween;
    /// <summary>
    /// The timer countdown in Update stays frozen until Time.time passes this value. PlaceTimer
    /// sets it two seconds ahead while the timer panel fades in.
    /// </summary>
    private float skipTimerUntil = 0;

    private List<UIBallPanelScript> uiBalls = new List<UIBallPanelScript>();
    private int spot_max_count;
    private static int screenshotId = 0;
    /// <summary>
    /// When positive, a level transition is pending. Update stops gameplay until Time.time passes
    /// it, then calls InitLevel or pauses.
    /// </summary>
    private float nextLevelTimer;

    /// <summary>
    /// Set by PausePlaying. Update then stops at the next level transition with state LevelPaused
    /// instead of starting the next level.
    /// </summary>
    private bool switchToPauseOnNextLevel = false;
    private int ballsCount;
    private float nextBoosterBall;

    /// <summary>
    /// Which popup FinishLevelAnimation opens after the big text: the level bonus, the time-level
    /// failure popup, or none.
    /// </summary>
    public enum Popup
    {
        None,
        Bonus,
        Fail
    }


    /// <summary>
    /// Sampled from allColorsGradient every frame while the color booster is active. The value
    /// cycles through the level colors once per second.
    /// </summary>
    public Color colorGradient = Color.white;
    public Gradient allColorsGradient = new Gradient();
    public float allColorsGradientSpeed = 1f;
    private int timeLevelAnim;
    /// <summary>
    /// Update only prunes destroyed spots, and explodes balls with no matching spot, while this is
    /// true. It is reset at the very end of Update, so any early return leaves it set for the next
    /// frame.
    /// </summary>
    public bool spotsWasChanged = false;
    /// <summary>
    /// Number of spots in the Active state. Update and DoUpdateUI recount it; DoUpdateUI uses it to
    /// gate the unlock tutorial.
    /// </summary>
    public int luActiveSpotsCount = 0;
    /// <summary>
    /// Makes the first InitLevel of a time level after app start show the start popup even when the
    /// level did not change.
    /// </summary>
    private bool showTimeLevelPopupOnAppRun = true;

    public void FadeInBg()
    {
        uiFade.GetComponent<Image>().color = GameConstants.backgroundColorFade;
    }

    public void FadeOutBg()
    {
        uiFade.GetComponent<Image>().color = GameConstants.backgroundColorAlpha;
    }

    /// <summary>
    /// Tweens only the Text color and position, unlike FinishLevelAnimation, which uses the
    /// CanvasGroup. The text starts fully transparent, rises from y -200 to 200 over 1.5 s with an
    /// ease-out, and fades in during the first 0.5 s. Nothing here fades it out again.
    /// </summary>
    public void BigTextAnimation(String message)
    {
        var step1 = 0.5f;
        var step2 = 1f;
        uiBigText.GetComponent<Text>().color =
            new Color(1, 1, 1, 0);
        uiBigText.GetComponent<Text>().text =
            message;
        LeanTween.moveY(uiBigText.GetComponent<RectTransform>(),
            200,
            step1 + step2).setFrom(-200).setEase(LeanTweenType.easeOutCubic);
        LeanTween.alphaText(
            uiBigText.GetComponent<RectTransform>(),
            1,
            step1);
    }

    /// <summary>
    /// The three steps are the fade-in (0.5 s), the rest of the rise (1 s) and the fade-out (0.5
    /// s). nextLevelTimer is set to their 2 s total at the end.
    /// </summary>
    public void FinishLevelAnimation(String message, Popup popup)
    {
        var step1 = 0.5f;
        var step2 = 1f;
        var step3 = 0.5f;
        uiTimerPanel.SetActive(false);
        // Each ball explodes and is released after its own random delay inside the first 0.5 s, so
        // the field clears in a scatter rather than all at once.
        balls.ForEach(b =>
        {
            LeanTween.delayedCall(Random.Range(0f, step1), () =>
            {
                b.ExplosionAnimation();
                b.Destroy();
            });
        });
        // Forty particle bursts, 0.03 s apart, so the last starts at 1.17 s. Each lands at a
        // random point in an 8 by 12 area and takes a random ball color with id 1 to 9, because
        // the integer Random.Range excludes its upper bound.
        for (var i = 0; i < 40; i++)
        {
            LeanTween.delayedCall(0.03f * i, () =>
            {
                var obj = instance.ballParticlesPool.GetObject();
                // A burst whose pool request yields null is skipped.
                if (obj != null)
                {
                    obj.SetActive(true);
                    obj.transform.position = new Vector2(Random.Range(-4f, 4f), Random.Range(-6f, 6f));
                    var particle = obj.GetComponent<ParticleSystem>();
                    var main = particle.main;
                    var newColor = world.GetBall(Random.Range(1, 10)).Color();
                    main.startColor = new ParticleSystem.MinMaxGradient(newColor);
                    particle.Play();
                }
            });
        }

        // At 1.64 s, after the last burst at 1.17 s, every particle object goes back to the pool
        // in one call.
        LeanTween.delayedCall(1.64f, () => { instance.ballParticlesPool.FreeAllObjects(); });

        // Letter i of the message gets the color of primary ball i. Letters past the number of
        // primary balls are dropped, so a 9-letter message in a world with 6 primary balls shows
        // only 6 letters.
        var primaryBalls = world.GetPrimaryBalls();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < message.Length && i < primaryBalls.Length; i++)
        {
            // The ball's color value is written straight after '#' in a rich-text color tag, so it
            // has to be a hex color string.
            sb.AppendFormat("<color=#{0}>{1}</color>", primaryBalls[i].color, message[i]);
        }

        uiBigText.GetComponent<Text>().text =
            sb.ToString();
        uiBigText.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.moveY(uiBigText.GetComponent<RectTransform>(),
            300,
            step1 + step2).setFrom(-200).setEase(LeanTweenType.easeOutCubic);
        LeanTween.alphaCanvas(
            uiBigText.GetComponent<CanvasGroup>(),
            1,
            step1);
        // The big text fades out after 1.5 s except on failure, where it stays on screen behind
        // the failure popup.
        var anim = true;
        // NextLevel has already advanced the level before calling this, so Level() - 1 names the
        // level just finished. The bonus popup is skipped when that level's bonus is zero.
        if (popup == Popup.Bonus && !levelConfig.Bonus().IsZero)
        {
            uiLevelBonusPopup.GetComponent<UILevelBonusPopup>().Show(world.Level() - 1);
        }
        else if (popup == Popup.Fail)
        {
            uiLevelTimePopup.GetComponent<UILevelTimePopup>().ShowFail();
            anim = false;
        }

        if (anim)
        {
            LeanTween.alphaCanvas(
                    uiBigText.GetComponent<CanvasGroup>(),
                    0,
                    step3)
                .setDelay(step1 + step2);
        }

        // Update starts the next InitLevel 2 s from now. Update waits while any popup is open, so
        // a timer that ran out behind a popup fires on the first frame after the popup closes.
        nextLevelTimer = Time.time + step1 + step2 + step3;
    }

    public void NextLevel()
    {
        // Shows the rating popup once, on the first completed level whose number is at least
        // review_request_level. The flag is persisted by the storage.Save below.
        if (storage.reviewRequestShowed == false && GameState.instance.world.Settings().review_request_level <= world.Level())
        {
            storage.reviewRequestShowed = true;
            uiRatePopup.GetComponent<UIRatePopup>().Show();
            GameEvent.DefaultCommit("review_request");
        }
        
        GameEvent.DefaultCommit("level_complete");
        // The level advances and is saved before the animation starts, so a restart during the
        // animation resumes on the new level.
        world.NextLevel();
        storage.Save();
        spots.ForEach(spot =>
        {
            if (spot.isActive())
                spot.MegaFlash(0);
        });
        world.PlayWin();
        FinishLevelAnimation(GameSettings.instance.GetMessage("level_up"), Popup.Bonus);
    }

    /// <summary>
    /// Only moves the deadline; Update does the write. Example: calls at t=10.0 and t=10.4 lead to
    /// a single save once Time.time passes 11.4.
    /// </summary>
    public void SaveLevel()
    {
        saveAfter = Time.time + 1f;
    }

    /// <summary>
    /// UpdateUI only raises a flag, so the score text is redrawn once in LateUpdate no matter how
    /// many points arrive this frame.
    /// </summary>
    public static void AddScore(BigInteger points)
    {
        instance.world.AddScore(points);
        instance.UpdateUI();
        instance.SaveLevel();
    }

    /// <summary>
    /// The points are added to the world at once, while the label counts up over 1.1 s. Example:
    /// start 1000, points 500, tween value 50 gives 1000 + 500 * 50 / 100 = 1250. DoUpdateUI skips
    /// the score text while this tween runs, so it is not overwritten mid-count.
    /// </summary>
    public static void AddNonLevelScore(BigInteger points)
    {
        BigInteger startScore = instance.world.Score();
        LeanTween.value(instance.scoreText.gameObject, 1f, 100f, 1.1f).setOnUpdate((float val) =>
        {
            BigInteger score = startScore + points * Mathf.RoundToInt(val) / 100;
            instance.UISetScoreText(score);
        }).setOnComplete(() => { instance.UpdateUI(); });
        instance.world.AddScore(points);
        instance.SaveLevel();
    }

    void Awake()
    {
        // Must come before the coroutines and lookups below, since they and the pool factories
        // reach the scene through instance.
        instance = this;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        QualitySettings.antiAliasing = 1;

        Application.targetFrameRate = 60;
        // These coroutines run alongside the rest of startup. InitGame waits in Update until
        // GameConfig loading has produced GameSettings.instance.
        StartCoroutine(InitGameQueue());
        StartCoroutine(GameSettings.LoadConfig());
        StartCoroutine(GameEvent.BackgroundTask("https://analytics.studio.example/ballscontrol?version=" + Application.version));
        GameEvent.DefaultCommit("game_start");

        // These labels are looked up by object name at startup. Renaming one in the scene makes
        // GameObject.Find return null, and the GetComponent call on it then fails.
        scoreText = GameObject.Find("UIScoreText").GetComponent<Text>();
        levelText = GameObject.Find("UILevelText").GetComponent<Text>();
        messageText = GameObject.Find("UIMessageText").GetComponent<Text>();
        uiMessageCanvasGroup = GameObject.Find("UIMessageCanvasGroup").GetComponent<CanvasGroup>();
        uiBottomMessage.GetComponent<Text>().text = String.Empty;
        uiTutorialUpgrade.GetComponentInChildren<Text>().text = String.Empty;
        // The score label's position is captured once here, at startup.
        scorePosition = scoreText.gameObject.transform.position;

        // Only at this exact screen size does the top bar get a height of 160.
        if (Screen.width == 1125 && Screen.height == 2436)
        {
            uiTop.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 160);
        }

        // Every popup starts hidden, and the loading overlay stays up until InitGame turns it off.
        uiPopup.SetActive(false);
        uiLevelBonusPopup.SetActive(false);
        uiLevelTimePopup.SetActive(false);
        uiRatePopup.SetActive(false);
        uiSettingsPopup.SetActive(false);
        uiLoading.SetActive(true);
        scoreText.text = String.Empty;
        levelText.text = String.Empty;
        uiWorldPopup.SetActive(false);
        uiWorldPopup.GetComponent<UIWorldPopup>().Init();

        uiSettingsButton.SetActive(true);
        uiSoundButton.SetActive(false);
        uiScoreButton.SetActive(false);
        // Pools hold up to 200 score balls, 100 particle objects and 300 balls. Particle objects
        // are created inactive; FinishLevelAnimation activates them when it uses them.
        scoreBallsPool = new ObjectPool<ScoreBall>(ScoreBall.NewScoreBall, 200);
        ballParticlesPool = new ObjectPool<GameObject>(() =>
        {
            var obj = Instantiate(instance.collisionParticle);
            obj.SetActive(false);
            return obj;
        }, 100);

        ballsPool = new ObjectPool<Ball>(Ball.NewBall, 300);
    }

    /// <summary>
    /// Tweens the ball bar so the panel's x sits about half a viewport from the left edge. Example:
    /// panel x 1000, viewport 800, content 2000 gives max 1200 and (1000 - 400) / 1200 = 0.5. The
    /// previous scroll tween is cancelled first, so only one ever drives the ScrollRect.
    /// </summary>
    public void UIBottomBarScroll(GameObject panel)
    {
        ScrollRect sRect = instance.uiBallScrollView.GetComponent<ScrollRect>();
        var target = panel.GetComponent<RectTransform>().localPosition.x;
        var max = GameObject.Find("UIBallsPanel").GetComponent<RectTransform>().rect.width -
                  sRect.viewport.rect.width;
        var current = sRect.horizontalNormalizedPosition;
        var newValue = (target - sRect.viewport.rect.width / 2f) / max;
        LeanTween.cancel(bottomBarScrollTween);
        bottomBarScrollTween = LeanTween.value(instance.uiBallScrollView, current, newValue, 0.5f).setEase(
            LeanTweenType.easeOutCubic).setOnUpdate((float val) => { sRect.horizontalNormalizedPosition = val; }).id;
    }


    /// <summary>
    /// Lays out boosters first, then primary balls, each in a slot 200 wide with a 15 margin,
    /// centered at x = 15 + 215 * slot + 100 and y = 155. Example: slot 2 lands at x 545. The
    /// content width is 15 + 215 * panel count, for example 1735 for 8 panels.
    /// </summary>
    public void UIInitBottomBar(bool reset)
    {
        var margin = 15;
        var ponelWidth = 200;
        var panelHeight = 280;
        var num = 0;

        var scrollView = GameObject.Find("UIBallsPanel");
        if (reset)
        {
            // DestroyImmediate is needed because the lookups below run in the same frame; with
            // Destroy the old panels would still be found and reused.
            foreach (var oldBooster in scrollView.GetComponentsInChildren<UIBoosterPanelScript>())
            {
                DestroyImmediate(oldBooster.gameObject);
            }

            foreach (var oldBall in scrollView.GetComponentsInChildren<UIBallPanelScript>())
            {
                DestroyImmediate(oldBall.gameObject);
            }

            uiBalls = new List<UIBallPanelScript>();
            UIBallPanelScript.maxBall = 0;
            updatesWasAvaliable = unlocksWasAvaliable = false;
            instance.uiBallScrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0;
        }

        var boosters = new List<Booster>();
        int maxBall = 0;
        // Booster unlocks depend on the highest owned ball id in world 1 (worldFirst), whatever
        // world is being played.
        Array.ForEach(worldFirst.GetPrimaryBalls(), ball =>
        {
            if (worldFirst.BallLevel(ball.id) > 0)
                maxBall = Mathf.Max(maxBall, ball.id);
        });
        // Booster i, counted from 1, joins the bar once that highest id reaches
        // GetBoostBallsSum(i).
        for (var i = 1; i <= GameSettings.instance.boosts.Length; i++)
        {
            if (maxBall >= GameSettings.instance.GetBoostBallsSum(i))
            {
                boosters.Add(BoostManager.GetBoosterByID(i));
            }
        }

        var balls = world.GetPrimaryBalls();
        var newCount = boosters.Count + balls.Length;

        scrollView.GetComponent<RectTransform>()
            .SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, margin + (margin + ponelWidth) * newCount);

        foreach (Booster booster in boosters)
        {
            // A booster panel that already exists is matched by its booster id and only moved.
            // Only missing ones are instantiated.
            UIBoosterPanelScript existPanel = Array.Find(scrollView.GetComponentsInChildren<UIBoosterPanelScript>(),
                (UIBoosterPanelScript item) => item.booster.settings.id == booster.settings.id);
            if (existPanel == null)
            {
                existPanel = Instantiate(uiBoosterPanelPrefab, scrollView.GetComponent<RectTransform>())
                    .GetComponent<UIBoosterPanelScript>();
                existPanel.Init(booster);
            }

            existPanel.GetComponent<RectTransform>().localPosition =
                new Vector2(margin + (margin + ponelWidth) * num + ponelWidth / 2, margin + panelHeight / 2);
            num++;
        }

        foreach (BallSettings bs in balls)
        {
            // New ball panels are appended to uiBalls, which DoUpdateUI refreshes. Existing ones
            // are only moved, so boosters unlocked later push the ball panels to the right.
            UIBallPanelScript existPanel = Array.Find(scrollView.GetComponentsInChildren<UIBallPanelScript>(),
                (UIBallPanelScript item) => item.ball == bs.id);
            if (existPanel == null)
            {
                existPanel = Instantiate(uiBallPanelPrefab, scrollView.GetComponent<RectTransform>())
                    .GetComponent<UIBallPanelScript>();
                existPanel.GetComponent<RectTransform>().localPosition =
                    new Vector2(margin + (margin + ponelWidth) * num + ponelWidth / 2, margin + panelHeight / 2);
                existPanel.ball = bs.id;
                existPanel.Init();
                uiBalls.Add(existPanel);
            }
            else
            {
                existPanel.GetComponent<RectTransform>().localPosition =
                    new Vector2(margin + (margin + ponelWidth) * num + ponelWidth / 2, margin + panelHeight / 2);
            }

            num++;
        }
    }

    void UIInit()
    {
        UIInitBottomBar(true);
        UpdateNoAdsState();
    }

    /// <summary>
    /// Walks the first colors_limit entries of the queue and drops balls of level 0. Skipped
    /// entries still use up the limit, so the result can be shorter than colors_limit.
    /// </summary>
    public int[] GetLevelColors()
    {
        var list = new List<int>();
        for (int i = 0; i < instance.world.Settings().colors_limit && i < ballColorQueue.Count; i++)
        {
            var s = world.GetBall(ballColorQueue[i]);
            if (world.BallLevel(s.id) == 0) continue;
            list.Add(s.id);
        }

        return list.ToArray();
    }

    /// <summary>
    /// Each color may hold at most floor((spotCount - auto spots) / queue size) spots. Example: 6
    /// spots, 1 auto spot, 2 colors gives floor(5 / 2) = 2. Auto colors and colors at that cap are
    /// removed, and nothing is placed when no color remains.
    /// </summary>
    public void PlaceRandomSpot()
    {
        List<int> placeVariants = new List<int>(GetLevelColors());
        int limit = Mathf.FloorToInt((GameConstants.spotCount - spots.FindAll((Spot s) => s.isAutoSpot).Count) / (float)ballColorQueue.Count);
        placeVariants.RemoveAll((int color) =>
            world.BallAuto(color) || limit <= spots.FindAll((Spot s) => s.ball.id == color).Count);
        if (placeVariants.Count > 0)
        {
            PlaceSpot(placeVariants[Random.Range(0, placeVariants.Count)]);
        }
    }

    /// <summary>
    /// Picks a random free spot place. The last used place is skipped while more than one place is
    /// unoccupied. A place is also skipped when an existing spot is within 2 units on both axes (a
    /// square test): with a spot at (0,0), (1.5,-1) is rejected but (2,0) is accepted.
    /// </summary>
    public void PlaceSpot(int ball)
    {
        var list = new List<SpotSettings>();

        var sps = world.GetSpotPlaces();
        bool anyExceptLast = (sps.Length - spots.Count) > 1;

        foreach (var sp in sps)
        {
            bool hasCollision = false;
            if (anyExceptLast && sp.x == lastPlacedSpot.x && sp.y == lastPlacedSpot.y)
                continue;
            foreach (var g in spots)
            {
                var dx = Mathf.Abs(g.transform.position.x - sp.x);
                var dy = Mathf.Abs(g.transform.position.y - sp.y);
                if (dx < 2 && dy < 2)
                {
                    hasCollision = true;
                    break;
                }
            }

            if (hasCollision) continue;
            list.Add(sp);
        }

        if (list.Count > 0)
        {
            var sp = list[Random.Range(0, list.Count)];
            PlaceSpotWithConfig(ball, sp);
        }
        else
        {
            // When every place is blocked, no spot is placed and only a log line is written.
            Debug.Log("No Place");
        }
    }

    /// <summary>
    /// The prefab depends on the world: the first world and the planets world each have their own.
    /// The new spot is appended to spots, remembered as the last place, and a save is scheduled.
    /// </summary>
    public Spot PlaceSpotWithConfig(int ball, SpotSettings sp)
    {
        GameObject go = null;
        if (world.isFirst())
            go = Instantiate(spotFirstPrefab);
        else if (world.isPlanets())
        {
            go = Instantiate(spotSpacePrefab);
        }

        var spot = go.GetComponent<Spot>();
        spot.InitSpot(ball, sp);
        spots.Add(spot);
        lastPlacedSpot.x = sp.x;
        lastPlacedSpot.y = sp.y;
        SaveLevel();

        return spot;
    }


    /// <summary>
    /// Reuses a pooled ball, sets its reward multiplier from the color's current level, initializes
    /// it and appends it to balls. The caller chooses the color; nothing here checks for a matching
    /// spot.
    /// </summary>
    public Ball PlaceBall(int ball)
    {
        var level = world.BallLevel(ball);
        var settings = world.GetBall(ball);
        var obj = ballsPool.GetObject();
        obj.rewardMultiplier = settings.WaveMultiplier(level);
        obj.Init(settings);
        obj.Refresh();
        balls.Add(obj);
        return obj;
    }

    /// <summary>
    /// Sums WaveMultiplier over the level colors and scales by goal_coefficient. Example:
    /// multipliers 10 and 30 with coefficient 5 give 200.
    /// </summary>
    private BigInteger CalcLevelGoal()
    {
        BigInteger levelGoal = 0;
        foreach (var id in GetLevelColors())
        {
            var settings = world.GetBall(id);
            var level = world.BallLevel(id);
            if (level <= 0) continue;
            levelGoal += settings.WaveMultiplier(level);
        }

        return levelGoal * levelConfig.goal_coefficient;
    }

    bool IsTimeLevel()
    {
        return levelConfig.time > 0;
    }


    /// <summary>
    /// The panel fades in over 1 s, but the countdown only starts 2 s from now through
    /// skipTimerUntil.
    /// </summary>
    public void PlaceTimer()
    {
        uiTimerPanel.SetActive(true);
        uiTimerPanel.GetComponentInChildren<Image>().fillAmount = 1;
        uiTimerPanel.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.alphaCanvas(
            uiTimerPanel.GetComponent<CanvasGroup>(),
            1,
            1);
        skipTimerUntil = Time.time + 2;
    }

    /// <summary>
    /// Example: time 60, increment 10, attempt 3 gives 60 + 10 * 2 = 80. nextLevels = 1 gives the
    /// limit of the following attempt, 90. The start popup is shown before the attempt counter is
    /// incremented, so GetLevelTimeLimit(1) there equals what the coming attempt will get.
    /// </summary>
    public int GetLevelTimeLimit(int nextLevels = 0)
    {
        return levelConfig.time + instance.world.Settings().time_level_time_increment * (storage.level_time_attempt - 1 + nextLevels);
    }
    public void InitLevel()
    {
        UpdateUI();
        messageText.text = String.Empty;
        uiBigText.GetComponent<Text>().text = String.Empty;
        uiTimerPanel.SetActive(false);

        levelConfig = world.GetLevel(world.Level());
        // The first InitLevel of a new time level, or the first after app start, only opens the
        // start popup and returns without building anything. A new level also restarts the attempt
        // count at 0. Clearing showTimeLevelPopupOnAppRun lets the next call go on to build the
        // level.
        if (IsTimeLevel())
        {
            if (storage.level_time_last != world.Level() || showTimeLevelPopupOnAppRun)
            {
                if (storage.level_time_last != world.Level())
                {
                    storage.level_time_attempt = 0;
                    storage.level_time_last = world.Level();
                    uiLevelTimePopup.GetComponent<UILevelTimePopup>().ShowStart(GetLevelTimeLimit(1));
                }
                else
                {
                    uiLevelTimePopup.GetComponent<UILevelTimePopup>().ShowStart(GetLevelTimeLimit(1));
                }

                showTimeLevelPopupOnAppRun = false;
                return;
            }
        }

        levelGoal = 0;
        // Entering a level from the paused state goes back to playing through setState, so the
        // pause hook clears the big text.
        if (state == GState.LevelPaused)
        {
            setState(GState.LevelPlaying);
        }

        world.GameCenterSaveLevel(world.Level());

        // The old spots' objects are destroyed and the balls released before both lists are
        // cleared, so nothing from the previous level survives into the new one.
        spots.ForEach(g =>
        {
            if (g != null && g.gameObject != null)
                Destroy(g.gameObject);
        });
        balls.ForEach(b =>
        {
            b.Destroy();
        });
        spots.Clear();
        var prevColors = ballColorQueue.ToArray();
        if (prevColors.Length > instance.world.Settings().colors_limit)
        {
            Array.Resize(ref prevColors, instance.world.Settings().colors_limit);
        }

        Debug.Log("prevColors has " + prevColors.Length);

        waves.Clear();
        ballColorQueue.Clear();
        balls.Clear();
        lastMaxBall = 0;

        var newColors = new List<int>();
        // Owned non-auto balls are inserted at the front, which reverses their order, and the
        // first colors_limit are kept. Example: owned 1, 2, 3, 4 with a limit of 3 gives the queue
        // 4, 3, 2. lastMaxBall ends as the highest such id.
        foreach (var b in world.GetPrimaryBalls())
        {
            if (world.BallLevel(b.id) <= 0 || world.BallAuto(b.id)) continue;
            newColors.Insert(0, b.id);
            lastMaxBall = Mathf.Max(lastMaxBall, b.id);
        }

        for (var i = 0; i < Mathf.Min(newColors.Count, instance.world.Settings().colors_limit); i++)
        {
            ballColorQueue.Add(newColors[i]);
        }

        // The attempt counter is incremented before the limit is read, so the first attempt
        // (counter 1) gets exactly levelConfig.time.
        if (IsTimeLevel())
        {
            storage.level_time_attempt++;
            levelTimeLimit = GetLevelTimeLimit(0);
            Debug.Log("time level, limit = " + levelTimeLimit);
            PlaceTimer();
        }
        else
        {
            levelTimeLimit = 0;
            scoreText.gameObject.SetActive(true);
        }

        // Level 1 ignores any save and places exactly the configured spots whose level_id is 1,
        // each with its configured ball.
        if (world.Level() == 1)
        {
            if (world.isFirst())
            {
                Messages.instance.AddTutorialMessage(GameSettings.instance.GetMessage("tutorial"));
            }

            Array.ForEach(world.SpotSettings(), spot =>
            {
                if (spot.level_id == 1)
                {
                    PlaceSpotWithConfig(spot.ball, spot);
                }
            });
            storage.level_last_spots_count = spots.Count;
        }
        else
        {
            var isSaved = world.LevelIsSaved();
            // A saved non-time level is rebuilt spot by spot with its saved score and goal. Time
            // levels are always built fresh, so a restart cannot carry a half-finished timer.
            if (isSaved && !IsTimeLevel())
            {
                var savedGameSpots = (GameStorageSpot[])world.LevelSavedSpots().Clone();
                foreach (var k in savedGameSpots)
                {
                    var spotC = world.GetSpot(k.spot);
                    var spot = PlaceSpotWithConfig(k.ball, spotC);
                    spot.score = k.score;
                    spot.reward = spot.goal = k.goal;
                    spot.UpdateText();
                }
            }
            else
            {
                // For each color column i, ids j * colorGroup + i are tried from the top row down,
                // and the first owned auto ball gets a random auto place. Example: colorGroup 3, 9
                // colors, i = 1 tries 10, 7, 4, 1. Each auto place is used at most once.
                var c = 0;
                var autoSpots = new List<SpotSettings>(Array.FindAll(world.SpotSettings(),
                    (SpotSettings spot) => spot.is_auto_spot == 1));
                var colors = world.GetPrimaryBalls().Length;
                for (int i = 0; i < GameConstants.colorGroup; i++)
                {
                    for (int j = colors / GameConstants.colorGroup; j >= 0; j--)
                    {
                        var ball = j * GameConstants.colorGroup + i;
                        if (world.BallLevel(ball) <= 0) continue;
                        if (!world.BallAuto(ball) || autoSpots.Count <= 0) continue;
                        var id = Random.Range(0, autoSpots.Count);
                        PlaceSpotWithConfig(ball, autoSpots[id]);
                        autoSpots.RemoveAt(id);
                        c++;
                        break;
                    }
                }

                // When only one auto spot was placed, a second auto place is given to the same
                // ball.
                if (c == 1)
                {
                    var id = Random.Range(0, autoSpots.Count);
                    PlaceSpotWithConfig(spots[0].ball.id, autoSpots[id]);
                    c++;
                }

                // The rest of the spot budget goes to TryToPlaceSpot, spotCount - c calls in all.
                // A call can place nothing, so fewer spots may result.
                for (int i = c; i < GameConstants.spotCount;i++)
                {
                    TryToPlaceSpot();
                }
                
                storage.level_last_spots_count = spots.Count;
                // spotSum is the sum of the spots' base goals, excluding auto spots on time
                // levels. It is the denominator for sharing out the level goal below.
                BigInteger spotSum = 0;
                var goalSum = GetLevelGoal();
                spots.ForEach(spot =>
                {
                    if (!IsTimeLevel() || !world.BallAuto(spot.ball.id))
                        spotSum += spot.goal;
                });
                if (IsTimeLevel())
                {
                    // Each retry of a time level lowers the goal by coefficient^(attempt - 1),
                    // worked in thousandths. Example: coefficient 0.9 and attempt 3 give 0.81,
                    // then 810, then goalSum * 810 / 1000.
                    var lossCoeff1000 =
                        Mathf.FloorToInt(Mathf.Pow(instance.world.Settings().time_level_goal_loss_coefficient, storage.level_time_attempt - 1) *
                                         1000);
                    Debug.Log("lossCoeff1000 = " + lossCoeff1000);
                    goalSum = goalSum * lossCoeff1000 / 1000;
                    for (var i = 0; i < spots.Count; i++)
                    {
                        if (world.BallAuto(spots[i].ball.id))
                        {
                            // An auto spot's goal is sized from the balls it can catch in part of
                            // the time limit. Example: time 60, where balls_count_auto / c works
                            // out to 2, gives floor(60 * 2 / 3 / 2 * 2) = 40, times the ball
                            // multiplier. That amount comes out of goalSum first.
                            var k = 2;
                            var onetime = Mathf.FloorToInt(levelConfig.time * 2f / 3f / k *
                                                           (instance.world.Settings().balls_count_auto / c));
                            var ballSettings = spots[i].ball;
                            var level = world.BallLevel(ballSettings.id);
                            var wave = onetime * ballSettings.WaveMultiplier(level);
                            spots[i].goal = spots[i].reward = wave;
                            spots[i].ResetSpot();
                            goalSum -= wave;
                        }
                    }
                }

                // Every other spot takes goalSum * its base goal / spotSum, clamped between bGoal
                // and bGoalMax times the multiplier. Example: 1000 * 30 / 100 = 300, multiplier
                // 10, bGoalMax 20 gives a cap of 200. Because of the clamp, spot goals need not
                // add up to goalSum.
                for (var i = 0; i < spots.Count; i++)
                {
                    if (IsTimeLevel() && world.BallAuto(spots[i].ball.id)) continue;
                    var dynGoal = goalSum * spots[i].goal / spotSum;
                    var ballSettings = spots[i].ball;
                    var level = world.BallLevel(ballSettings.id);
                    var minGoal = ballSettings.bGoal * ballSettings.WaveMultiplier(level);
                    var maxGoal = ballSettings.bGoalMax * ballSettings.WaveMultiplier(level);
                    if (dynGoal < minGoal)
                        dynGoal = minGoal;
                    else if (dynGoal > maxGoal)
                        dynGoal = maxGoal;
                    spots[i].goal = spots[i].reward = dynGoal;
                    spots[i].ResetSpot();
                }
            }
        }

        // One level_start event carries the level goal, followed by one level_color event per
        // level color with that ball's goal.
        var analEvent = new GameEvent("level_start");
        analEvent.goal = GetLevelGoal().ToString();
        analEvent.Commit();
        foreach (var pb in GetLevelColors())
        {
            var an2Event = new GameEvent("level_color");
            var b = world.GetBall(pb);
            an2Event.ball = pb;
            an2Event.goal = b.Goal().ToString();
            an2Event.Commit();
        }

        InitColorGradient();
        UpdateUI();

        // updatesWasAvaliable comes from the last DoUpdateUI, which runs in LateUpdate, so it
        // reflects the previous frame. The flag is cleared right away; the tutorial itself only
        // runs if, 1.1 s later, the primary ball levels sum to exactly 1.
        if (world.isFirst() && storage.tutorial_upgrades && updatesWasAvaliable)
        {
            LeanTween.delayedCall(1.1f, () =>
            {
                var level = 0;
                foreach (var ball in world.GetPrimaryBalls())
                {
                    level += world.BallLevel(ball.id);
                }

                if (level == 1)
                {
                    GameEvent.DefaultCommit("tutorial_upgrades_start");
                    Messages.instance.RunUpgradeBallTutorial(1);
                }
            });
            storage.tutorial_upgrades = false;
        }

        // The booster tutorial runs once, from tutorial_boost_level on, once a booster panel is on
        // the bar.
        if (world.isFirst() && storage.tutorial_booster && world.Level() >= instance.world.Settings().tutorial_boost_level &&
            uiBoosterScrollView.GetComponentsInChildren<UIBoosterPanelScript>().Length > 0)
        {
            Messages.instance.RunBoosterTutorial();
            storage.tutorial_booster = false;
        }
        Debug.Log("spots count after init = " + spots.Count);

        // The freshly built level is saved about a second later, so a restart resumes with the
        // same spots.
        SaveLevel();
    }

    /// <summary>
    /// Adds the reward of every Active spot and multiplies by the score booster's value while that
    /// booster is on.
    /// </summary>
    BigInteger GetSpotScoreLeft()
    {
        BigInteger result = 0;
        spots.ForEach(spot =>
        {
            if (spot.state == SpotState.Active)
                result += spot.reward;
        });
        if (BoostManager.IsScore)
            result *= BoostManager.score.value;
        return result;
    }

    /// <summary>
    /// With a positive goal_coefficient the goal is computed by CalcLevelGoal; otherwise it is
    /// levelConfig.Goal().
    /// </summary>
    BigInteger GetLevelGoal()
    {
        if (levelConfig.goal_coefficient > 0)
            return CalcLevelGoal();
        return levelConfig.Goal();
    }

    /// <summary>
    /// Fades the background to 70% alpha and sets a flag. Update then stops at the next level
    /// change; tapping clears the flag, returns to playing and removes the fade.
    /// </summary>
    void PausePlaying()
    {
        switchToPauseOnNextLevel = true;
        var color = GameConstants.backgroundColor;
        color.a = 0.7f;
        uiFade.GetComponent<Image>().color = color;
        Messages.instance.TapToContinue(() =>
        {
            switchToPauseOnNextLevel = false;
            instance.state = GState.LevelPlaying;
            uiFade.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        });
    }

    /// <summary>
    /// Gameplay in Update, including the timer countdown, stops while this is false. So any listed
    /// popup or a fullscreen ad freezes the level.
    /// </summary>
    public bool IsLevelPlaying()
    {
        if (instance.state != GState.LevelPlaying)
            return false;
        if (UIPopupScript.showed)
            return false;
        if (UIDailyBonusPopup.showed)
            return false;
        if (UILevelBonusPopup.showed)
            return false;
        if (UILevelTimePopup.showed)
            return false;
        if (UIWorldPopup.showed)
            return false;
        if (UIRatePopup.showed)
            return false;
        if (UISettingsPopup.showed)
            return false;
        if (AdsManager.IsFullscreenAdsShowing())
            return false;
        return true;
    }


    /// <summary>
    /// Returns true whenever the spot cap is not yet reached, even if PlaceRandomSpot could place
    /// nothing.
    /// </summary>
    bool TryToPlaceSpot()
    {
        if (GameConstants.spotCount > spots.Count)
        {
            PlaceRandomSpot();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Up to 7 colors are spaced evenly, and the first is repeated at 1 so the loop wraps without a
    /// jump. That makes at most 8 keys, Unity's Gradient limit. Example: 4 colors put keys at 0,
    /// 0.25, 0.5, 0.75 and the first color again at 1.
    /// </summary>
    void InitColorGradient()
    {
        var colors = GetLevelColors();
        var cnt = Mathf.Min(7, colors.Length);
        float step = 1f / cnt;
        var colorKeys = new GradientColorKey[cnt + 1];
        var alphaKeys = new GradientAlphaKey[2]
        {
            new GradientAlphaKey(1, 0.0f),
            new GradientAlphaKey(1, 1.0f)
        };

        for (int i = 0; i <= cnt - 1; i++)
        {
            colorKeys[i].color = world.GetBall(colors[i]).Color();
            colorKeys[i].time = step * i;
        }

        colorKeys[cnt].color = colorKeys[0].color;
        colorKeys[cnt].time = 1f;
        allColorsGradient = new Gradient();
        allColorsGradient.SetKeys(colorKeys, alphaKeys);
    }

    /// <summary>
    /// Started from Awake. It initializes ElratraKit and ads, starts the ad update loop, then waits
    /// for GameCenterManager.Init to finish.
    /// </summary>
    IEnumerator InitGameQueue()
    {
        ElratraKit.Init(BuildSettings.instance.elratraKitSettings);
        AdsManager.Init();
        StartCoroutine(AdsManager.UpdateAdRoutine());
        yield return GameCenterManager.Init();
    }

    /// <summary>
    /// Tags every entry of balls1 with world 1 and every entry of balls2 with world 2. It then
    /// loads storage, prepares boosters and unlocked worlds, and enters world 1. Update calls it
    /// once, after GameSettings.instance appears.
    /// </summary>
    void InitGame()
    {
        for (var i = 0; i < GameSettings.instance.balls1.Length; i++)
        {
            GameSettings.instance.balls1[i].world = 1;
        }

        for (var i = 0; i < GameSettings.instance.balls2.Length; i++)
        {
            GameSettings.instance.balls2[i].world = 2;
        }

        worldFirst = new GameWorld(1);

        storage = GameStorage.Load();
        BoostManager.InitAll();
        GameWorldManager.UpdateUnlocked(true);
        InitWorld(1);

        StartCoroutine(NotificationManager.Start());

        GetComponent<Purchaser>().InitializePurchasing();
        uiLoading.SetActive(false);
    }

    /// <summary>
    /// Builds a fresh world, seeds both daily bonus dates on the first run, rebuilds the bottom bar
    /// and the level, then credits offline profit for this world.
    /// </summary>
    public void InitWorld(int id)
    {
        world = new GameWorld(id);
        world.UpdateBackground();
        if (storage.dailyBonusStart == String.Empty)
        {
            storage.dailyBonusStart = storage.dailyBonusUpdate = System.DateTime.Now.ToString(GameConstants.timeFormat);
        }

        UIInit();
        InitLevel();
        CalcOfflineProfit();
    }

    /// <summary>
    /// Splits the owned primary balls into autoColors and nonAutoColors, skipping balls of level 0.
    /// </summary>
    public void UpdateColors()
    {
        autoColors.Clear();
        nonAutoColors.Clear();
        foreach (var b in world.GetPrimaryBalls())
        {
            if (world.BallLevel(b.id) <= 0) continue;
            if (world.BallAuto(b.id))
                autoColors.Add(b.id);
            else
                nonAutoColors.Add(b.id);
        }
    }

    public List<int> autoColors = new List<int>();
    /// <summary>
    /// Auto colors that own an active spot this frame. Update rebuilds it and uses it for wave
    /// sizes and the flood target.
    /// </summary>
    public HashSet<int> autoTopColors = new HashSet<int>();
    public List<int> nonAutoColors = new List<int>();
    public int lastMaxBall = 0;
    public int lastSpotAutoCount = 0;
    /// <summary>
    /// Every color accepted by some active spot, rebuilt each frame. The array mirrors it for
    /// random picks by the flood booster.
    /// </summary>
    public HashSet<int> spotColorsInGame = new HashSet<int>();
    private int[] spotColorsInGameArray = new int[0];

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Space saves a screenshot at twice the screen resolution, named with a four-digit
            // counter such as Screenshot0000.png.
            ScreenCapture.CaptureScreenshot("Screenshot" + screenshotId.ToString("D4") + ".png", 2);
            screenshotId++;
        }

        if (GameSettings.instance == null) return;
        if (!wasLoaded)
        {
            wasLoaded = true;
            InitGame();
        }

        // While the color booster is active, Time.time % 1 loops the gradient once per second.
        if (BoostManager.IsColor)
            colorGradient = allColorsGradient.Evaluate(Time.time % 1);

        if (!IsLevelPlaying()) return;

        // While a transition is pending, nothing else in Update runs. With the pause flag set,
        // state becomes LevelPaused and the timer stays set. After the tap restores LevelPlaying,
        // the expired timer leads straight to InitLevel.
        if (nextLevelTimer > 0)
        {
            if (nextLevelTimer < Time.time)
            {
                if (switchToPauseOnNextLevel)
                {
                    instance.state = GState.LevelPaused;
                }
                else
                {
                    nextLevelTimer = 0;
                    InitLevel();
                }
            }

            return;
        }

        // Performs a due save. Otherwise, once storage.lastSavedTime is more than 5 s old and none
        // is pending, a save is scheduled one second out.
        if (saveAfter > 0 && saveAfter < Time.time)
        {
            saveAfter = 0;
            world.SaveLevel();
        }
        else if (saveAfter == 0 && GameStorage.getTimestamp(true) - storage.lastSavedTime > 5)
        {
            SaveLevel();
        }

        // showBallAds holds a Time.time deadline; once it passes, it is reset and the ball ad is
        // shown once.
        if (UIBallPanelScript.showBallAds > 0 && UIBallPanelScript.showBallAds < Time.time)
        {
            UIBallPanelScript.showBallAds = 0;
            AdsManager.Show(GameSettings.instance.ads_settings.ball, "ball", () => { });
        }

        BoostManager.UpdateAll();

        luActiveSpotsCount = spots.FindAll((Spot spot) => spot.state == SpotState.Active).Count;

        // An empty spot list completes the level, including the first frame after the pruning
        // below removes the last destroyed spot.
        if (spots.Count == 0)
        {
            NextLevel();
            return;
        }

        if (levelTimeLimit != 0)
        {
            // The level fails once the limit goes below zero while spots are still active. The
            // message's "##" becomes the next attempt's limit, GetLevelTimeLimit(1).
            if (levelTimeLimit < 0 && luActiveSpotsCount > 0)
            {
                GameEvent.DefaultCommit("level_timeout");
                FinishLevelAnimation(GameSettings.instance.GetMessage("time_out_upgrades").Replace("##", GetLevelTimeLimit(1).ToString()), Popup.Fail);
                return;
            }
            // The fill is the remaining share of this attempt's limit: 20 s left of 80 shows 0.25.
            if (skipTimerUntil < Time.time)
            {
                levelTimeLimit -= Time.deltaTime;
                uiTimerPanel.GetComponentInChildren<Image>().fillAmount =
                    levelTimeLimit / GetLevelTimeLimit();
            }
        }

        // Shows the banner again whenever it is hidden and no-ads has not been bought.
        if (AdsManager.isBannerHidden &&  !storage.noAdsEnabled)
        {
            AdsManager.ShowBanner();
        }

        balls.RemoveAll(p => !p.ballEnabled);
        if (spotsWasChanged)
        {
            // Destroyed Unity objects compare equal to null, so this drops spots removed since the
            // last change. Balls whose color no longer has a spot then explode.
            spots.RemoveAll(g => g == null || g.gameObject == null);
            balls.ForEach(b =>
            {
                if (!spots.Exists(sp => sp.ball.id == b.settings.id))
                {
                    b.ExplosionAnimation();
                    b.Destroy();
                }
            });
        }

        // Without the magnet, a spot pulls within size_autopull / 2, compared as size_autopull² /
        // 4 (size 4 gives radius 2). With the magnet, every spot uses magneto.value / 2 instead.
        var magnetRadius = 0f;
        if (BoostManager.IsMagneto)
            magnetRadius = BoostManager.magneto.value * 1f / 2;
        // Only balls without an active target are retargeted, to the nearest active spot that
        // accepts their color, or any spot under the color booster. Auto balls also take auto
        // spots at any range, but since mindist starts at 1000 a squared distance beyond it is
        // never chosen.
        for (var i = 0; i < balls.Count; i++)
        {
            if (balls[i].targetSpot == null || balls[i].targetSpot.state != SpotState.Active)
            {
                var id = -1;
                var mindist = 1000f;
                for (var j = 0; j < spots.Count; j++)
                {
                    if (spots[j].state != SpotState.Active) continue;
                    if (spots[j].CanAttract(balls[i].settings.id) || BoostManager.IsColor)
                    {
                        var radiussqr = spots[j].settings.size_autopull * spots[j].settings.size_autopull / 4;
                        if (magnetRadius > 0)
                            radiussqr = magnetRadius * magnetRadius;

                        var spotFirstDist = (balls[i].transform.position - spots[j].transform.position).sqrMagnitude;
                        if (spotFirstDist < radiussqr ||
                            (world.BallAuto(balls[i].settings.id) && spots[j].isAutoSpot))
                        {
                            if (spotFirstDist < mindist)
                            {
                                mindist = spotFirstDist;
                                id = j;
                            }
                        }
                    }
                }

                if (id > -1)
                {
                    balls[i].targetSpot = spots[id];
                    balls[i].autoTarget = true;
                }
            }
        }

        spotColorsInGame.Clear();
        autoTopColors.Clear();
        for (var i = 0; i < spots.Count; i++)
        {
            if (spots[i].state == SpotState.Active)
            {
                spotColorsInGame.UnionWith(spots[i].colors);
                if (world.BallAuto(spots[i].ball.id))
                    autoTopColors.Add(spots[i].ball.id);
            }
        }

        // The array is only reallocated when the set size changes; otherwise it is refilled in
        // place every frame.
        if (spotColorsInGameArray.Length != spotColorsInGame.Count)
        {
            Array.Resize(ref spotColorsInGameArray, spotColorsInGame.Count);
        }

        spotColorsInGame.CopyTo(spotColorsInGameArray);

        // Indexed by ball id, so every ball id on the field must be below 30.
        var active_balls_for_color = new int[30];
        for (var i = 0; i < balls.Count; i++)
        {
            active_balls_for_color[balls[i].settings.id]++;
        }

        int numberOfNonAutoColor = 0;
        foreach (var ballId in spotColorsInGame)
        {
            if (!world.BallAuto(ballId)) numberOfNonAutoColor++;
        }

        // Each color's share is at least 1. Example: balls_count_nonauto 12 shared by 3 non-auto
        // colors gives 4 balls per wave. Auto colors that own a spot share balls_count_auto; auto
        // colors reached only through another spot get a single ball.
        var ballCountPerColorForNonAuto =
            Mathf.Max(1, instance.world.Settings().balls_count_nonauto / Mathf.Max(numberOfNonAutoColor, 1));
        var ballCountPerColorForAuto =
            Mathf.Max(1, instance.world.Settings().balls_count_auto / Mathf.Max(autoTopColors.Count, 1));
        foreach (var ballId in spotColorsInGame)
        {
            // A wave starts only when no ball of that color is alive and none is queued. Its first
            // ball comes after wave_period_ball3, and the rest follow every wave_ball_delay.
            if (active_balls_for_color[ballId] == 0)
            {
                if (waves.Find(w => w.ball == ballId) == null)
                {
                    var c = new WaveConfig();
                    c.ball = ballId;
                    c.nextTime = Time.time + instance.world.Settings().wave_period_ball3;

                    if (world.BallAuto(ballId))
                    {
                        if (autoTopColors.Contains(ballId))
                        {
                            c.ballsLeft = ballCountPerColorForAuto;
                        }
                        else
                        {
                            c.ballsLeft = 1;
                        }
                    }
                    else
                    {
                        c.ballsLeft = ballCountPerColorForNonAuto;
                    }

                    waves.Add(c);
                }
            }
        }

        foreach (var w in waves)
        {
            if (w.nextTime < Time.time && w.ballsLeft > 0)
            {
                PlaceBall(w.ball);
                w.ballsLeft--;
                w.nextTime = Time.time + instance.world.Settings().wave_ball_delay;
            }
        }

        // Finished waves are dropped, so a color needs its balls all gone before a new wave can
        // start.
        waves.RemoveAll(w => w.ballsLeft <= 0);

        // The flood booster keeps topping the field up to balls_count_nonauto plus its value, plus
        // balls_count_auto when an auto color has a spot. It adds one ball of a random in-game
        // color per wave_ball_delay.
        if (BoostManager.IsFlood)
        {
            var targetCount = instance.world.Settings().balls_count_nonauto + BoostManager.flood.value;
            if (autoTopColors.Count > 0)
                targetCount += instance.world.Settings().balls_count_auto;
            if (balls.Count < targetCount && nextBoosterBall < Time.time && spotColorsInGameArray.Length > 0)
            {
                PlaceBall(spotColorsInGameArray[Random.Range(0, spotColorsInGameArray.Length)]);
                nextBoosterBall = Time.time + instance.world.Settings().wave_ball_delay;
            }
        }

        spotsWasChanged = false;
    }

    public void UpdateDebugUI()
    {
        BigInteger ballsSum = 0;
        foreach (var b in world.GetPrimaryBalls())
        {
            int level = world.BallLevel(b.id);
            if (level > 0)
                ballsSum += b.WaveMultiplier(level);
        }

        // The debug bar shows the level goal, scoreCapacityLeft and the summed wave multipliers of
        // the owned primary balls.
        debugText1.GetComponent<Text>().text =
            "Goal=" + GetLevelGoal() + " GoalCorr=" + scoreCapacityLeft + " Ball sum=" + ballsSum;
    }

    public void UISetScoreText(BigInteger score)
    {
        // Below a billion, groups of three digits are separated by a thin space (U+2009). Example:
        // "1234567" gets a space after positions 0 and 3 and reads 1 234 567; three digits or
        // fewer are left alone.
        if (score < 1000000000)
        {
            var str = score.ToString();
            var len = str.Length;
            var tstr = String.Empty;
            for (var i = 0; i < len; i++)
            {
                if (len > 3 && (len - i) % 3 == 1)
                {
                    tstr += str[i] + "\u2009";
                }
                else
                {
                    tstr += str[i];
                }
            }

            scoreText.text = tstr;
        }
        else
        {
            scoreText.text = UITools.NumberToText(score);
        }
    }

    private bool needUIUpdate = false;
    private bool updatesWasAvaliable;
    private bool unlocksWasAvaliable;
    private bool scoreWasCenter = true;

    public void LateUpdate()
    {
        // UpdateUI only sets this flag, so however many calls a frame makes, the UI is rebuilt
        // once here.
        if (needUIUpdate)
        {
            needUIUpdate = false;
            DoUpdateUI();
        }
    }

    public void UpdateUI()
    {
        needUIUpdate = true;
    }

    private int lastNewColor;

    public void DoUpdateUI()
    {
        // While AddNonLevelScore's count-up is tweening the label, the final score is not written
        // over it.
        if (!LeanTween.isTweening(scoreText.gameObject))
        {
            UISetScoreText(world.Score());
        }

        UpdateDebugUI();
        if (storage.soundEnabled)
        {
            // The icon is the second Image found under the sound button; the first is left
            // unchanged.
            uiSoundButton.GetComponentsInChildren<Image>()[1].sprite = instance.uiSoundOn;
        }
        else
        {
            uiSoundButton.GetComponentsInChildren<Image>()[1].sprite = instance.uiSoundOff;
        }


        levelText.text = GameSettings.instance.GetMessage("level") + " " + world.Level();
        luActiveSpotsCount = spots.FindAll((Spot spot) => spot.state == SpotState.Active).Count;
        // Both statics are zeroed before every panel's Refresh, so their values after the loop
        // come only from those Refresh calls.
        UIBallPanelScript.maxBall = 0;
        UIBallPanelScript.updragesBall = 0;
        uiBalls.ForEach((UIBallPanelScript x) => { x.Refresh(); });

        // A maxBall of 0 means nothing can be upgraded. If the ball is known but unowned, it is an
        // unlock, announced once per distinct ball; lastNewColor is reset when the ball is owned,
        // so the next unlock is announced again.
        if (UIBallPanelScript.maxBall == 0)
        {
            updatesWasAvaliable = false;
            unlocksWasAvaliable = false;
        }
        else
        {
            updatesWasAvaliable = true;
            if (world.BallLevel(UIBallPanelScript.maxBall) == 0)
            {
                unlocksWasAvaliable = true;
                if (UIBallPanelScript.maxBall != lastNewColor)
                {
                    lastNewColor = UIBallPanelScript.maxBall;
                    Messages.instance.AddColoredMessage(world.MessageNewColor(),
                        world.GetBall(UIBallPanelScript.maxBall).color);
                }
            }
            else
            {
                lastNewColor = 0;
            }
        }

        int left = 0;
        if (BoostManager.score.AvaliableIn() == 0)
            left++;
        if (BoostManager.flood.AvaliableIn() == 0)
            left++;
        foreach (var bs in uiBoosterScrollView.GetComponentsInChildren<UIBoosterPanelScript>())
        {
            bs.Refresh();
        }

        // Runs at most once: the flag is cleared and saved even when ball 2 is already owned. The
        // tutorial itself checks again after 1.1 s, in case ball 2 was bought meanwhile.
        if (world.isFirst() && storage.tutorial_unlocks && unlocksWasAvaliable && luActiveSpotsCount > 0)
        {
            if (world.BallLevel(2) == 0)
            {
                GameEvent.DefaultCommit("tutorial_unlock_start");
                LeanTween.delayedCall(1.1f, () =>
                {
                    if (world.BallLevel(2) == 0)
                    {
                        Messages.instance.RunUpgradeBallTutorial(2);
                    }
                });
            }

            storage.tutorial_unlocks = false;
            storage.Save();
        }
    }

    /// <summary>
    /// Runs the leave hook of the old state, then the enter hook of the new one, then stores it.
    /// Setting the current state again does nothing.
    /// </summary>
    public void setState(GState newState)
    {
        if (newState == state) return;
        if (state == GState.LevelPaused)
            unsetStateLevelPaused();
        if (state == GState.LevelPlaying)
            unsetStateLevelPlaying();
        if (newState == GState.LevelPaused)
            setStateLevelPaused();
        if (newState == GState.LevelPlaying)
            setStateLevelPlaying();
        state = newState;
    }

    public void setStateLevelPlaying()
    {
    }

    public void unsetStateLevelPlaying()
    {
    }

    public void setStateLevelPaused()
    {
        // The prompt is appended in smaller type under whatever bigText holds.
        uiBigText.GetComponent<Text>().text = bigText + "\n<size=30>TAP TO PLAY</size>";
    }

    public void unsetStateLevelPaused()
    {
        bigText = String.Empty;
        uiBigText.GetComponent<Text>().text = String.Empty;
    }

    public void ShowAchievementPopup()
    {
        uiAchievementPopup.GetComponent<UIAchievementPopup>().Show();
    }

    public void DebugToggle()
    {
        // The debug bar only toggles in builds with debugEnabled.
        if (BuildSettings.instance.debugEnabled)
            uiDebugBar.SetActive(!uiDebugBar.activeSelf);
    }

    /// <summary>
    /// Replaces storage with a new, saved instance and resets GameCenterManager. It then forces the
    /// playing state and rebuilds the UI and the current level.
    /// </summary>
    public void DebugReset()
    {
        storage = new GameStorage();
        storage.Save();
        GameCenterManager.Reset();
        instance.state = GState.LevelPlaying;
        DoUpdateUI();
        InitLevel();
    }

    public void DebugNext()
    {
        // Credits exactly the level goal, then completes the level.
        AddScore(GetLevelGoal());
        NextLevel();
    }

    public void DebugWorld()
    {
        if (world.id == 1)
            InitWorld(2);
        else
            InitWorld(1);
    }

    public void DebugScore()
    {
        // Raises the score to at least 1000, then adds ten times the result. Example: 500 becomes
        // 1500, then 16500.
        if (world.Score() < 1000)
        {
            world.AddScore(1000);
        }

        world.AddScore(world.Score() * 10);
        storage.Save();
        UpdateUI();
    }
    void OnApplicationPause(bool isPaused)
    {
        Debug.Log("OnApplicationPause " + isPaused);
        // On resume after loading, offline profit is credited again and pending notifications are
        // cleared.
        if (!isPaused)
        {
            if (wasLoaded)
            {
                Debug.Log("return to game");
                CalcOfflineProfit();
                NotificationManager.ClearNotifications();
            }
        }
    }
    public void CalcDailyBonus()
    {
        DateTime dsu;
        DateTime dss;
        // Unreadable dates are reset to now and saved, and no bonus is shown this time.
        try
        {
            dsu = DateTime.ParseExact(storage.dailyBonusUpdate, GameConstants.timeFormat, null).Date;
            dss = DateTime.ParseExact(storage.dailyBonusStart, GameConstants.timeFormat, null).Date;
        }
        catch
        {
            storage.dailyBonusStart = storage.dailyBonusUpdate = DateTime.Now.ToString(GameConstants.timeFormat);
            storage.Save();
            return;
        }

        // Whole local calendar days since the last bonus update. A gap of more than one day
        // restarts the streak from yesterday.
        int diff = DateTime.Now.Date.Subtract(dsu).Days;
        if (diff > 0)
        {
            if (diff > 1)
            {
                storage.dailyBonusStart = storage.dailyBonusUpdate = DateTime.Now.AddDays(-1).ToString(GameConstants.timeFormat);
            }

            dss = DateTime.ParseExact(storage.dailyBonusStart, GameConstants.timeFormat, null).Date;
            // Days since the streak start, capped at 7. Example: update yesterday and start 3 days
            // ago give Show(3). After a two-day gap, the start becomes yesterday and Show(1)
            // follows.
            int diffWeek = DateTime.Now.Date.Subtract(dss).Days;

            if (diffWeek > 7)
            {
                diffWeek = 7;
            }
            uiDailyBonusPopup.GetComponent<UIDailyBonusPopup>().Show(diffWeek);
        }
    }

    private void CalcOfflineProfit()
    {
        var showOfflinePopup = false;
        int t = storage.WorldSavedTime(world.id);
        // Seconds away from this world, capped at offline_cap_max minutes. Nothing is credited
        // without a saved time or below offline_cap_min minutes.
        int diff = Math.Min(instance.world.Settings().offline_cap_max * 60, GameStorage.getTimestamp(false) - t);

        if (t > 0 && diff >= instance.world.Settings().offline_cap_min * 60)
        {
            // The booster's end is limited to now, so a booster still running only counts up to
            // the present.
            int end_score_booster = Math.Min(storage.BoostEndAt(BoostManager.score.settings.id),
                GameStorage.getTimestamp(true));
            // If a score booster was still running after the last save, extra time is added: the
            // booster seconds left (capped at its duration) × (value − 1).
            int extraTime =
                Math.Min(BoostManager.score.settings.duration, end_score_booster - storage.lastSavedTime);
            // Example: booster value 2 and 300 s of it left after the last save add 300 * (2 - 1)
            // = 300 s.
            if (extraTime > 0)
            {
                Debug.Log("Extra time for score bonus " + extraTime);
                diff += extraTime * (BoostManager.score.settings.value - 1);
            }

            BigInteger score = 0;
            foreach (var b in world.GetPrimaryBalls())
            {
                var l = world.BallLevel(b.id);
                if (l > 0)
                {
                    score += diff * instance.world.Settings().offline_balls_per_spot * b.WaveMultiplier(l);
                }
            }

            // The total is divided by 60, so the settings act as per-minute rates. Example: 3600
            // s, 2 balls per spot and multiplier 5 give 36000 / 60 = 600.
            score /= 60;

            if (score > 0)
            {
                // Earnings pile up in offlineCollectValue until the popup collects them.
                storage.offlineCollectValue += score;
                storage.Save();
                uiPopup.GetComponent<UIPopupScript>().ShowPopop();
                UpdateUI();
                showOfflinePopup = true;
            }
        }

        // The daily bonus is only checked when no offline popup opened, so the two never stack on
        // one resume.
        if (!showOfflinePopup)
        {
            CalcDailyBonus();
        }
    }

    public void ClickLeaderboards()
    {
        GameCenterManager.Show();
    }

    public void ClickSound()
    {
        // The sound icon follows on the next LateUpdate through UpdateUI.
        storage.soundEnabled = !storage.soundEnabled;
        if (storage.soundEnabled)
            GameEvent.DefaultCommit("sound_on");
        else
            GameEvent.DefaultCommit("sound_off");
        UpdateUI();
    }

    public void UpdateNoAdsState()
    {
        // Without ads the banner is hidden and the bottom panel drops 110 units. Otherwise it sits
        // at 0 and the banner shows. Ball clipping is updated afterwards for the changed panel
        // position.
        if (instance.storage.noAdsEnabled || !BuildSettings.instance.adsEnabled)
        {
            AdsManager.HideBanner();
            uiBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -110);
        }
        else
        {
            uiBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            AdsManager.ShowBanner();
        }

        Ball.UpdateClipping();
    }
}
