/*
 * Places a spot and counts its score against a goal taken from its ball. A touch-and-hold on the
 * spot pulls balls toward it. Drawing and sound are left to the ISpotRenderer fetched in Awake, so
 * InitSpot must run after Awake. Each frame Update checks the color boost, then UpdateTouch
 * hit-tests touches and drives the hold timers, then the renderer draws. MegaFlash sets the state
 * to Animating, which stops that loop, and the renderer later calls DestroySpot.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spot: MonoBehaviour
{
  public static int counter = 0;
 
  public int uid;
  public SpotState state;
  
  public GameObject scoreBallPrefab;

  public float lastAutopilot;

  public SpotSettings settings;
  public BallSettings ball;
  public float size;

  private Vector2 position;

  /// <summary>
  /// Hold timers in Time.time seconds, each 0 when idle: startHold marks when the hold began,
  /// endHold when it was last started or extended, and lockHold when the cooldown ends.
  /// </summary>
  public float startHold;
  public float lockHold;
  public float endHold;
  private bool haloVisible;
  public BigInteger score = new BigInteger(0);

  public BigInteger goal;
  public BigInteger goal_max;
  public BigInteger reward;

  private int lastTouch = -1;
  public HashSet<int> colors = new HashSet<int>();
  public bool isAutoSpot;
  private bool isAutoSpotPrimaryColorOnly;
  
  private ISpotRenderer spotRenderer;

  public bool isActive()
  {
    return state == SpotState.Active;
  }

  void Awake()
  {
    spotRenderer = GetComponent<ISpotRenderer>();
  }

  public void InitSpot(int ballId, SpotSettings settings)
  {
    uid = counter++;
    this.settings = settings;
    ball = GameState.instance.world.GetBall(ballId);
    position = new Vector2(settings.x, settings.y);
    
    // Only screens narrower than the 375:667 reference are scaled and shifted.
    if (1f * Screen.width / Screen.height < 375f/667f)
    {
      // Example: a screen ratio of 0.45 gives a scaler of 0.45 / 0.562 ≈ 0.80, which shrinks x by
      // that factor and moves y down 0.5.
      var scaler = 1f * Screen.width / Screen.height / (375f/667f);
      position = new Vector2(settings.x * scaler, settings.y - 0.5f);
    }
    
    goal = ball.Goal();
    reward = ball.Reward();
    
    if (GameState.instance.storage.tutorial > 0)
    {
      GameState.instance.storage.tutorial--;
      GameState.instance.storage.Save();
    }
    
    transform.position = position;
    size = settings.size;
    score = new BigInteger(0);

    isAutoSpot = GameState.instance.world.BallAuto(ball.id); 
    
    colors.Add(ball.id);
    if (isAutoSpot)
    {
      // Visits ids downward in steps of colorGroup while they stay above zero. With colorGroup 5
      // and id 12 it checks 12, 7 and 2, and keeps the ones that are auto and attractable.
      for (var i = ball.id; i > 0; i -= GameConstants.colorGroup)
      {
        if (!GameState.instance.world.BallAuto(i)) continue;
        if (!CanAttract(i)) continue;
        colors.Add(i);
      }
    }
    
    spotRenderer.Init();
    // The state turns Active last, so Update, touches and RefreshSpot ignore the spot until it is
    // set up.
    ResetSpot();

    state = SpotState.Active;
  }

  public void RefreshSpot()
  {
    if (state != SpotState.Active) return;

    ball = GameState.instance.world.GetBall(ball.id);
    if (!isAutoSpot)
    {
      if (GameState.instance.world.BallAuto(ball.id))
      {
        isAutoSpotPrimaryColorOnly = true;
        isAutoSpot = true;
      }
    }
    
    // Force reset color
    spotRenderer.ResetColor();
  }

  public void ResetSpot()
  {
    spotRenderer.ResetSpot();
    startHold = endHold = lockHold = 0;
    lastTouch = -1;
    spotRenderer.ResetColor();
  }
  
  /// <summary>
  /// Auto spots match any id with the same remainder modulo colorGroup. For example, with
  /// colorGroup 5 a spot for ball 7 attracts 2, 12 and 17.
  /// </summary>
  public bool CanAttract(int otherBall)
  {
    if (isAutoSpot)
    {
      if(isAutoSpotPrimaryColorOnly) return otherBall == ball.id;
      return otherBall % GameConstants.colorGroup == ball.id % GameConstants.colorGroup;
    }
    return otherBall == ball.id;
  }

  public void DestroySpot()
  {
    // Unity's overloaded equality treats a destroyed object as null, so a call after destruction
    // skips Destroy but still flags the change.
    GameState.instance.spots.RemoveAll(g => g == this);
    if (this != null && gameObject != null)
      Destroy(gameObject);
    GameState.instance.spotsWasChanged = true;
  }

  public void UpdateText()
  {
    spotRenderer.SetText((goal - score).NumberToText());
  }

  public bool ShouldBeSaved()
  {
    if (state != SpotState.Active) return false;
    return true;
  }
  

  /// <summary>
  /// Runs on every frame that a touch is over the spot, so balls are retargeted each frame while
  /// Touch fires at most every 0.1 s.
  /// </summary>
  void OnOnMouseDown()
  {
    if (state != SpotState.Active) return;
    
    if (isAutoSpot) return;
    
    if (lockHold > 0) return;
    
    if (nextTouchTime < Time.time)
    {
      nextTouchTime = Time.time + 0.1f;
      spotRenderer.Touch();
    }

    
    CatchAllBalls();   
    
    // Later frames push endHold forward only when hold_cooldown is 0; otherwise the hold ends
    // hold_delay seconds after it began.
    if (endHold == 0)
    {
      startHold = endHold = Time.time;
      HoldStart();
    } 
    else if (GameState.instance.world.Settings().hold_cooldown == 0)
    {
      endHold = Time.time;
    }
  }
  void OnMouseUp()
  {
    if (state != SpotState.Active) return;
    
  }

  public void CatchAllBalls()
  {
    foreach( Ball b in GameState.instance.balls)
    {
      if (CanAttract(b.settings.id) || (BoostManager.color != null && BoostManager.color.Boosted()))
      {
        b.targetSpot = this;
        b.autoTarget = false;
      } 
    }
  }

  /// <summary>
  /// With hold_one set to 1, only the nearest free ball of this exact id is taken, compared by
  /// squared distance, so nothing beyond about 31.6 units qualifies. Otherwise all such balls are
  /// taken.
  /// </summary>
  public void CatchClosestBall()
  {
    Ball bestB = null;
    float bestDistance = 1000f;
    foreach( Ball b in GameState.instance.balls)
    {
      if (b.settings.id != ball.id) continue;
      if (b.targetSpot != null) continue;
      
      if (GameState.instance.world.Settings().hold_one == 1)
      {
        var diff = b.transform.position - transform.position;
        var d = diff.sqrMagnitude;
        if (bestDistance > d)
        {
          bestDistance = d;
          bestB = b;
        }
      } else {
        b.targetSpot = this;
      }
    }
    if (GameState.instance.world.Settings().hold_one == 1 && bestB != null)
    {
      bestB.targetSpot = this;
    }

  }
  
  public void ReleaseBalls()
  {
    if (GameState.instance.world.Settings().hold_complete == 1) return;
    
    foreach( Ball b in GameState.instance.balls)
    {
      if (b.targetSpot == this) b.targetSpot = null;
    }
  }

  /// <summary>
  /// Example: hold_delay 0.5 and endHold 10.0 end the hold on the first frame after 10.5. A
  /// hold_cooldown of 2 then locks the spot until 12.5.
  /// </summary>
  void HoldUpdate()
  {
    if (lockHold > 0)
    {
      if (lockHold < Time.time) {
        HoldUnlock();
      }
      else
      {
        return;
      }
    }

    if (startHold == 0) return;

    if (endHold + GameState.instance.world.Settings().hold_delay < Time.time)
    {
      HoldEnd();
    }

  }

  void HoldStart()
  {
    haloVisible = false;
    spotRenderer.HoldStart();
  }
  
  void HoldEnd()
  {
    startHold = 0;
    endHold = 0;
    nextPulsarChange = 0;
    ReleaseBalls();
    lockHold = Time.time + GameState.instance.world.Settings().hold_cooldown;
    spotRenderer.HoldEnd();
  }
  
  void HoldUnlock()
  {
    lockHold = 0;
    haloVisible = true;
    spotRenderer.HoldUnlock();
  }
  
  public float Size()
  {
    return spotRenderer.Size();
  }

  void UpdateTouch()
  {
    if (!GameState.instance.IsLevelPlaying()) return;
    
    // Example: size 2 and spot_collider_size 0.4 give r = 1.2, which is tested against the stored
    // position as a squared distance below 1.44.
    var r = this.size / 2 + GameState.instance.world.Settings().spot_collider_size / 2;
    
    bool endTouching = true;
    for (int i = 0; i < Input.touchCount; i++)
    {
      var touch = Input.GetTouch(i);
      var pos = (Vector2)Camera.main.ScreenToWorldPoint(touch.position);
      // A touch counts if it just began or, when tap_only is 0, if it has the same index that hit
      // last frame.
      if (touch.phase == TouchPhase.Began || (lastTouch == i && GameState.instance.world.Settings().tap_only == 0))
      {
        if ((this.position - pos).sqrMagnitude < r * r)
        {
          lastTouch = i;
          endTouching = false;
          OnOnMouseDown();  
        }
      }
    }
    
    if (lastTouch > -1 && endTouching)
    {
      lastTouch = -1;
      OnMouseUp();
    }
    
    HoldUpdate();
  }
  
  void Update()
  {
    if (state != SpotState.Active) return;
    
    // During a boost the color follows the gradient every frame. wasColorBoost grants one more
    // reset after the boost ends, to restore the ball color.
    if (BoostManager.color != null && BoostManager.color.Boosted())
    {
      wasColorBoost = true;
      spotRenderer.ResetColor();
    } else if (wasColorBoost)
    {
      wasColorBoost = false;
      spotRenderer.ResetColor();
    }
    
    UpdateTouch();
    spotRenderer.Render();
  }

  public void Flash(Color color)
  {
    spotRenderer.Flash(color);
  }

  private float nextTouchTime = 0;
  
  private float nextPulsarChange;

  private bool wasColorBoost;

  public void MegaFlash(BigInteger reward)
  {
    state = SpotState.Animating;
    spotRenderer.MegaFlash(reward);
  }

  /// <summary>
  /// Returns 1 when the object's circle fits inside the spot. For example, size 2 and objRadius 0.2
  /// need a distance of at most 0.8.
  /// </summary>
  public int isPassedSpot(Vector2 objPosition, float objRadius)
  {
    if ((position-objPosition).sqrMagnitude 
                <= ((size/2 - objRadius) * (size/2 - objRadius)) )
    {
      return 1;
    }
    return 0;
  }
  
}
