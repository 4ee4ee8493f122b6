/*
 * Drives one ball upgrade plate in the bottom bar: it shows the ball's title and level, wave
 * multiplier, next-level cost, lock and auto badge, and handles the buy button. Init caches child
 * UI elements by their order in the hierarchy and calls Refresh. Refresh reads the current world's
 * level and score to choose colors, text layout and an unlock pulse. Buy repeats the affordability
 * check, raises the level, deducts the cost, refreshes balls and spots, commits game events, saves
 * storage and plays UpgradeAnimation. The static fields maxBall, updragesBall and showBallAds are
 * shared by every plate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIBallPanelScript : MonoBehaviour
{
    public int ball;
    /// <summary>
    /// Shared by all plates: Refresh raises maxBall to the highest affordable ball id and
    /// increments updragesBall for each affordable plate on every refresh; nothing here resets
    /// either.
    /// </summary>
    public static int updragesBall;
    public static int maxBall = 0;

       
    public Sprite unlockedBall;
    public Sprite lockedBall;
    
    private Text uiCost;
    private Text uiLevel;
    public Text uiMuliplier;
    private Image uiBackground;
    private Image uiBall;
    private Image uiCostBorder;
    private Image uiLock;
    private Button uiBuy;
    private Image uiAuto;
    private Text uiAutoText;

    Color colorEnabled = Color.white;
    Color colorDisabled = new Color(127f/255,127f/255,127f/255);
    Color colorWhiteSemi = new Color(1,1,1,0.5f);
    Color colorAlpha = new Color(1,1,1,0);
    Color colorAutoDisabled = new Color(144f/255,150f/255,157f/255,1f);

    /// <summary>
    /// Last values written to the text fields; the Refresh*Text helpers skip number formatting when
    /// the value has not changed.
    /// </summary>
    System.Numerics.BigInteger _lastMuliplier = 0;
    System.Numerics.BigInteger _lastCost = 0;
    System.Numerics.BigInteger _lastAuto = 0;
    
    /// <summary>
    /// While true, Refresh leaves the multiplier text alone; UpgradeAnimation sets it back to
    /// false.
    /// </summary>
    public bool lockReward = false;
    
    public static float showBallAds = 0;
    
    bool unlockAnimated = false;
    int unlockTween = 0;
    
    /// <summary>
    /// Records which of the two level-text positions is applied, so the anchored position is only
    /// written when the layout switches.
    /// </summary>
    bool uiLevelMiddle = false;
    
    int scaleAnim = 0;
    
    /// <summary>
    /// Lookups by index depend on the prefab's child order: Text 0 is the level, 1 the multiplier,
    /// 2 the cost and 3 the auto label. Image lookups start at 1 because GetComponentsInChildren
    /// lists this object's own Image first.
    /// </summary>
    public void Init() {
        BallSettings bc = GameState.instance.world.GetBall(this.ball);
        
        uiLevel = GetComponentsInChildren<Text>()[0];
        uiMuliplier = GetComponentsInChildren<Text>()[1];
        uiCost = GetComponentsInChildren<Text>()[2];
        uiAutoText = GetComponentsInChildren<Text>()[3];
        uiBackground = GetComponent<Image>();
        uiBall = GetComponentsInChildren<Image>()[1];
        uiCostBorder = GetComponentsInChildren<Image>()[2];
        uiLock = GetComponentsInChildren<Image>()[3];
        uiAuto = GetComponentsInChildren<Image>()[4];
        uiBuy = GetComponentsInChildren<Button>()[0];
        uiBuy.onClick.AddListener(Buy);
        
        // The auto badge starts hidden; Refresh shows it once the world reports the ball as auto.
        uiAuto.gameObject.SetActive(false);
        
        uiAuto.color = bc.Color();
        uiAutoText.text = String.Empty;
        
        Refresh();
    }
    
    void RefreshMuliplierText(System.Numerics.BigInteger value) {
        if(_lastMuliplier != value) {
            _lastMuliplier = value;
            uiMuliplier.text = UITools.NumberToText2(value);
        }
    }
    
    void RefreshCostText(System.Numerics.BigInteger value) {
        if(_lastCost != value) {
            _lastCost = value;
            uiCost.text = UITools.NumberToText2(value);
        }
    }
    
    void RefreshAutoText(System.Numerics.BigInteger value) {
        if(_lastAuto != value) {
            _lastAuto = value;
            uiAutoText.text = "Auto "+UITools.NumberToText(value);
        }
    }
    
    void RefreshFirstWorld(Color color, bool locked) {
        uiBall.color = color;
        if(locked) {
            uiBall.sprite = lockedBall;    
        } else {
            uiBall.sprite = unlockedBall;
        }
    }
    
    void RefreshSpaceWorld(BallSettings config, Color color, bool locked) {
        
        if(locked) {
            uiBall.color = color;
            uiBall.sprite = GameWorldObjects.instance.planetLocked;
        } else {
            uiBall.color = Color.white;
            uiBall.sprite = GameWorldObjects.instance.getPlanetSprite(config.sprite);
        }
    }
    
    public void Refresh() {
        // Displayed values describe the next level: nbc is the config at ball_level+1, so the
        // preview color and cost match what the button would buy. Level 0 means not yet owned and
        // selects the locked sprite.
        int ball_level = GameState.instance.world.BallLevel(this.ball);
        int n_ball_level = ball_level + 1;
        
        BallSettings bc = GameState.instance.world.GetBall(this.ball);
        BallSettings nbc = GameState.instance.world.GetBall(this.ball,n_ball_level);
        
        if(GameState.instance.world.isFirst()) {
            RefreshFirstWorld(nbc.Color(), ball_level == 0);
        } else if(GameState.instance.world.isPlanets()) {
            RefreshSpaceWorld(bc,nbc.Color(), ball_level == 0);
        }
        
        System.Numerics.BigInteger nreward = nbc.Reward();
        
        System.Numerics.BigInteger ncost = nbc.Cost(n_ball_level);
        
        // Three layouts: unowned shows only the title at y 80; auto balls show title and level on
        // one line at y 70; otherwise a smaller second line shows level over auto_level at y 80.
        if(ball_level == 0) {
            uiLevel.text = bc.GetTitle();
            if(!uiLevelMiddle) {
                uiLevelMiddle = true;
                uiLevel.rectTransform.anchoredPosition = new Vector2(0, 80);
            }
        } else if(GameState.instance.world.BallAuto(this.ball)) {
            uiLevel.text = bc.GetTitle()+" <color=#7f7f7f>"+ball_level+"</color>";
            
            if(uiLevelMiddle) {
                uiLevelMiddle = false;
                uiLevel.rectTransform.anchoredPosition = new Vector2(0, 70);
            }
            
        } else {
            uiLevel.text = bc.GetTitle()+"\n<color=#7f7f7f><size=24>"+ball_level+" / "+bc.auto_level+"</size></color>";
            
            if(!uiLevelMiddle) {
                uiLevelMiddle = true;
                uiLevel.rectTransform.anchoredPosition = new Vector2(0, 80);
            }
        }
        
        
        if(!lockReward) {
            // Multipliers of 1 or less leave the text empty.
            if(bc.WaveMultiplier(ball_level) > 1) {
                RefreshMuliplierText(bc.WaveMultiplier(ball_level));    
            } else {
                uiMuliplier.text = string.Empty;
            }
        }
        
        // The background color is only set when no tween runs on this object, so the flash from
        // UpgradeAnimation is not overwritten mid-fade.
        if(CanBuy()) {
            // unlocked
            if(!LeanTween.isTweening(this.gameObject)) {
                uiBackground.color = GameConstants.uiPlateBackground;
            }
            
            maxBall = Math.Max(maxBall,this.ball);
            updragesBall ++;
            
            uiLevel.color = Color.white;
            uiCost.color = colorEnabled;
            uiCostBorder.color = colorEnabled;
            
            // For an unowned, affordable ball past the second, the bar scrolls to this plate once
            // and a pulse repeats every second. unlockAnimated keeps this from restarting and lets
            // the else branch cancel it when the ball stops being affordable.
            if(ball_level == 0 && !unlockAnimated && ball > 2) {
                unlockAnimated = true;
                GameState.instance.UIBottomBarScroll(this.gameObject);
                
                unlockTween = LeanTween.delayedCall(1.0f,delegate {
                    ClickAnimation();
                }).setRepeat(-1).id;
            }

            
        } else {
            if(!LeanTween.isTweening(this.gameObject)) {
                uiBackground.color = GameConstants.uiPlateBackgroundDisabled;
            }
            
            uiLevel.color = colorDisabled;
            uiCost.color = colorDisabled;
            uiCostBorder.color = colorDisabled;
            
            
            if(unlockAnimated) {
                unlockAnimated = false;
                LeanTween.cancel(unlockTween);
            }
        }
        
        // Locked plates hide the cost by making its text and border transparent; unlocking needs
        // only the previous ball to be owned, whatever the score.
        if(IsUnlocked()) {
            
            RefreshCostText(ncost);
            
            uiLock.color = colorAlpha;
        } else {
            uiCost.text = string.Empty;
            uiLock.color = colorDisabled;
            uiCost.color = colorAlpha;
            uiCostBorder.color = colorAlpha;
        }
        
        if(GameState.instance.world.BallAuto(this.ball) && !uiAuto.gameObject.activeSelf) {
            uiAuto.gameObject.SetActive(true);
            uiAutoText.text = GameSettings.instance.GetMessage("ball_auto");
        }
        
    }
    
    /// <summary>
    /// Affordable means the next level's cost is at most the world score and the ball is unlocked,
    /// by the same rule as IsUnlocked.
    /// </summary>
    bool CanBuy() {
        int new_ball_level = GameState.instance.world.BallLevel(this.ball) + 1;
        BallSettings nbc = GameState.instance.world.GetBall(this.ball,new_ball_level);
        
        var cost = nbc.Cost(new_ball_level);
        
        return cost <= GameState.instance.world.Score() && (ball == 1 || GameState.instance.world.BallLevel(this.ball-1) > 0);
    }
    
    
    bool CanBuyAuto() {
        BallSettings bc = GameState.instance.world.GetBall(this.ball);
        
        var cost = bc.bCostAuto;
        
        return cost <= GameState.instance.world.Score();
    }
    
    bool IsUnlocked() {
        return this.ball == 1 || GameState.instance.world.BallLevel(this.ball-1) > 0;
    }
    
    /// <summary>
    /// Cancels any running pulse and resets the scale to 1 first, so rapid clicks restart the 1.05×
    /// pop instead of stacking scale.
    /// </summary>
    public void ClickAnimation() {
        LeanTween.cancel(scaleAnim);
        
        gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        scaleAnim = LeanTween.scale(gameObject.GetComponent<RectTransform>(),Vector3.one * 1.05f,0.2f).setEase(LeanTweenType.easeOutBack).setLoopPingPong(1).id;
    }
    
    /// <summary>
    /// Stops both tweens, including the endlessly repeating unlock pulse, so they do not keep
    /// running after this plate is gone.
    /// </summary>
    void OnDestroy() {
        LeanTween.cancel(unlockTween);
        LeanTween.cancel(scaleAnim);
    }
    
    /// <summary>
    /// Counts the multiplier text from old to new over 0.4 s: the tween value 0..100 is rounded and
    /// applied as an integer fraction of the difference. Example: old 2, new 4 and value 50 give
    /// 2+2*50/100=3.
    /// </summary>
    public void UpgradeAnimation(System.Numerics.BigInteger multOld, System.Numerics.BigInteger multNew) {
        
        System.Numerics.BigInteger delta = multNew - multOld;
        
        LeanTween.value(this.gameObject,0,100,0.4f).setOnUpdate(delegate(float val) {
            System.Numerics.BigInteger currentNum = multOld + delta * Mathf.RoundToInt(val) / 100;
            
            if(currentNum > 1) {
                uiMuliplier.text = UITools.NumberToText2(currentNum);
            }
        });
        
        // The plate flashes in the ball's color and fades to the enabled or disabled plate color,
        // matching what Refresh would choose.
        if(CanBuy()) {
            uiBackground.color = GameState.instance.world.GetBall(this.ball).Color();
            LeanTween.color(gameObject.GetComponent<RectTransform>(), GameConstants.uiPlateBackground, 0.2f);
        } else {
            uiBackground.color = GameState.instance.world.GetBall(this.ball).Color();
            LeanTween.color(gameObject.GetComponent<RectTransform>(), GameConstants.uiPlateBackgroundDisabled, 0.2f);
        }
        
        lockReward = false;
    }
    
    /// <summary>
    /// The cost is computed before the level changes; the click sound and pulse play even when the
    /// purchase is then refused.
    /// </summary>
    void Buy() {
        int new_ball_level = GameState.instance.world.BallLevel(this.ball) + 1;
        BallSettings nbc = GameState.instance.world.GetBall(this.ball,new_ball_level);
        
        var cost = nbc.Cost(new_ball_level);
        
        GameState.instance.GetComponent<SoundManager>().PlayUIPanelTouch();
        
        ClickAnimation();
        
        // While the tutorial lock is on, only ball 2 may be bought.
        if(Messages.instance.tutorial2Lock && ball != 2) {
            return;
        }
        
        if(CanBuy()) {
            
            // Old and new multipliers and the auto flag are read before IncreaseBallLevel so the
            // animation and the ball_auto event can compare the state before and after.
            var multOld = GameState.instance.world.GetBall(ball).WaveMultiplier(new_ball_level-1);

            var multNew = GameState.instance.world.GetBall(ball).WaveMultiplier(new_ball_level);
            
            bool auto = GameState.instance.world.BallAuto(ball);
            
            GameState.instance.world.IncreaseBallLevel(this.ball);
            GameState.instance.world.AddScore(-cost);
            
            Messages.instance.OnBallUpgrade();
            
            GameState.instance.balls.ForEach(delegate(Ball b) {
                if(b != null) {
                    b.ApplyConfig();
                }
            });
            
            GameState.instance.spots.ForEach(delegate(Spot s) {
                if(s != null) {
                    s.RefreshSpot();
                }
                
            });
            
            GameEvent ev = new GameEvent("ball_upgrade");
            ev.ball = ball;
            ev.Commit();
            
            // Only balls 10 and 20 are passed to GameCenterSaveBall.
            if(this.ball == 10 || this.ball == 20) {
                GameState.instance.world.GameCenterSaveBall(this.ball);
            }
            
            if(auto == false && GameState.instance.world.BallAuto(ball)) {
                ev = new GameEvent("ball_auto");
                ev.ball = ball;
                ev.Commit();
            }
            
            
            
            // A first purchase (level 1) stops the unlock pulse and queues the ball id. Other
            // upgrades schedule ads after 1 s unless noAdsEnabled. Ball 1 starts at level 1, so
            // its first purchase reaches level 2 and is also excluded from ads.
            if(new_ball_level == 1) {
                LeanTween.cancel(unlockTween);
                GameState.instance.ballColorQueue.Add(ball);
                
                if(GameState.instance.world.isFirst()) {
                    GameState.instance.ShowAchievementPopup();    
                }
                
                if(GameState.instance.spots.Count > 0) {
                    GameState.instance.PlaceSpot(ball);    
                }
            } else if(ball != 1 || new_ball_level != 2) {
                if(!GameState.instance.storage.noAdsEnabled) {
                    ShowBallAds(1f);
                }
            }
            
            
            
            // Save runs after the level and score change, so the file holds the new state.
            GameState.instance.storage.Save();
            GameState.instance.UpdateUI();
            
            this.UpgradeAnimation(multOld,multNew);
        }
    }

    
    /// <summary>
    /// Stores Time.time plus delay in the shared showBallAds field; the default delay of 0 stores
    /// the current time.
    /// </summary>
    public static void ShowBallAds(float delay = 0f) {
        showBallAds = Time.time + delay;
    }
}
