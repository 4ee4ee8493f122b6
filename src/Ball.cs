/*
 * Moves a pooled ball across a world-space rectangle derived from the camera and the UI. It
 * bounces off the rectangle's edges and off other balls, and it can be pulled toward a target
 * spot. Init places the ball just outside the left or right edge without overlapping other balls,
 * then ApplyConfig loads its stats from the world. FixedUpdate moves the ball. Update uses
 * ProcessSpot to pay rewardMultiplier into spots the ball passes, and the ball returns to the pool
 * once that amount is spent. Collision callbacks switch off physics against the targeted spot or,
 * while pulled, against other balls, and ResetColliders switches it back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Ball : MonoBehaviour
{
    public int uid = 0;
    public GameObject infoPrefab;
    public GameObject rewardPrefab;
    public BallSettings settings;
    
    /// <summary>
    /// Shared bounds for every ball, set by UpdateClipping. FixedUpdate keeps the ball's edge
    /// inside them, insetting each side by half the ball's size.
    /// </summary>
    public static Vector2 clipLeftBottom;
    public static Vector2 clipRightTop;
    
    public Vector2 force;
    public float speed;
    public float weight;
    private bool isPassing = false;
    private Color color;
    private Color alphaColor;
    private Color semiAlphaColor;
    private GameObject info = null;
    private bool isPathDrawing = false;
    private bool isPathSpotting = false;
    private LineRenderer lr;
    /// <summary>
    /// Hides the inherited transform property. Awake fills it with GetComponent, and code in this
    /// class reads this field.
    /// </summary>
    public Transform transform;
    private float size = 1f;

    private bool isInitialized = true;
    
    public float enabledTime;
    public bool ballEnabled = true;
    private BigInteger rewardLanding = 10;
    /// <summary>
    /// Score this ball can still put into spots. ProcessSpot spends it, and the ball is destroyed
    /// once it is zero or less.
    /// </summary>
    public BigInteger rewardMultiplier = 0;
    public void Refresh()
    {
    }

    public int merge = 1;
    
    private static List<Vector2> lastGenereatedPoints = new List<Vector2>();

    public static int nextSide = 1;
    
    /// <summary>
    /// Incremented on every Init, so each use of a pooled ball gets a new uid. CheckCollision and
    /// the bounce normal depend on that uid.
    /// </summary>
    public static int counter = 0;
    
    /// <summary>
    /// Turns collisions back on for every collider recorded when IgnoreCollision was applied. It
    /// then clears the list, so a second call does nothing.
    /// </summary>
    void ResetColliders() 
    {
        CircleCollider2D col = GetComponent<CircleCollider2D>();
        ignoredColliders.ForEach(delegate(Collider2D collider) {
            Physics2D.IgnoreCollision(col, collider, false);
        });
        ignoredColliders.Clear();
    }

    /// <summary>
    /// Returns the ball to the pool instead of destroying it. ballEnabled goes false first so
    /// Update and the collision handlers stop acting on it, and the trail is cleared so a reused
    /// ball does not draw a streak from its old position.
    /// </summary>
    public void Destroy()
    {
        ballEnabled = false;
        ResetColliders();
        trailRenderer.Clear();
        GameState.instance.ballsPool.FreeObject(this);
        gameObject.SetActive(false);
    }

    private Vector2 lastPoint = new Vector2(0, 0);
    private Vector2 position = new Vector2(0, 0);

    private List<Vector3> rawPositions = new List<Vector3>();
    private List<Vector3> positions = new List<Vector3>();

    private Color selectedPathColor = new Color(1, 1, 1, 1);
    private float selectedPathWidth = 0.05f;

    private Color unselectedPathColor = new Color(1, 1, 1, 0.5f);
    private float unselectedPathWidth = 0.03f;

    public int lastCollided = -1;

    public List<Collider2D> ignoredColliders = new List<Collider2D>();
    
    /// <summary>
    /// The new instance deactivates itself in Awake, so it stays hidden until Init is called.
    /// </summary>
    public static Ball NewBall()
    {
        var objectP = Instantiate(GameState.instance.planePrefab);
        Ball script = objectP.GetComponent<Ball>();
        return script;
    }
    
    /// <summary>
    /// Builds the clip rectangle from the camera's pixel rect, removing the top UI height and a
    /// bottom band. Both are scaled against a 1334-pixel reference height. For example, at
    /// Screen.height 2668 the ratio is 2, so the bottom band is 780 px with ads and 560 px without.
    /// </summary>
    public static void UpdateClipping()
    {
        Vector2 minLeft = Camera.main.pixelRect.min;
        Vector2 maxRight = Camera.main.pixelRect.max;
        
        float screenRatio = 1f * Screen.height / 1334;

        maxRight.y -= GameState.instance.uiTop.GetComponent<RectTransform>().rect.height * screenRatio;
        
        if (BuildSettings.instance.adsEnabled && !GameState.instance.storage.noAdsEnabled)
        {
            minLeft.y += 390 * screenRatio;
        }
        else
        {
            minLeft.y += 280 * screenRatio;    
        }
        
        clipLeftBottom = Camera.main.ScreenToWorldPoint(minLeft);
        clipRightTop = Camera.main.ScreenToWorldPoint(maxRight);
    }

    /// <summary>
    /// Caches components and hides the object until Init activates it.
    /// </summary>
    void Awake()
    {
       lr = GetComponent<LineRenderer>();
       spriteRenderer = GetComponent<SpriteRenderer>();
       trailRenderer = GetComponentInChildren<TrailRenderer>();
       transform = GetComponent<Transform>();
       gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets all per-use state, because the same object is reused from the pool.
    /// </summary>
    public void Init(BallSettings settings)
    {
        uid = counter++;

        gameObject.SetActive(true);
        
        lastCollidedSpot = null;
        targetSpot = null;
        wasTargetSpot = false;
        autoTarget = false;
        autoTargetSpeedCoefficient = 0;
        
        merge = 1;
        mergeAnimation = 0;
        wasColorBoost = false;

        ballEnabled = true;
        
       this.settings = settings;

       // Each attempt picks y in the world's generation range and x half a ball outside the left
       // clip edge. With even odds, both x and the target are mirrored across world x = 0. The
       // loop retries while any existing ball's center is within one size of the candidate.
       var generateRandomStartPosition = true;
       float yPos = 0;
       float yVisualOffset = 0;
       float xPos = clipLeftBottom.x - size / 2f;
       float xTarget = clipRightTop.x;
       int failedPositionSets = 0;

       while (generateRandomStartPosition)
       {
           failedPositionSets++;
           yPos = Random.Range(GameState.instance.world.Settings().generation_y_min, GameState.instance.world.Settings().generation_y_max);
           yVisualOffset = yPos;
           // failedPositionSets / 20 is integer division, so every 20 failed attempts push the
           // start another half size outward. For example, attempt 40 adds an offset of one full
           // size.
           xPos = clipLeftBottom.x - size / 2f - (failedPositionSets / 20) * (size / 2f) - Random.Range(-size / 2f, size / 2f);
           xTarget = clipRightTop.x;
           if (Random.Range(-1f, 1f) < 0)
           {
               xPos *= -1;
               xTarget *= -1;
           }

           Vector3 position = new Vector2(xPos, yPos);

           generateRandomStartPosition = false;
           for (int i = 0; i < GameState.instance.balls.Count; i++)
           {
               if ((position - GameState.instance.balls[i].transform.position).sqrMagnitude <= size * size)
               {
                   generateRandomStartPosition = true;
               } 
           }
       }

       ApplyConfig();
       
        transform.position = new Vector2(xPos, yPos);

        // yVisualOffset equals yPos here, so the direction is horizontal, (±1, 0), before the
        // random tilt below.
        force = new Vector2(xTarget - xPos, yVisualOffset - yPos).normalized;
        
        // Tilts the heading by up to 15 degrees either way.
        force = Quaternion.Euler(0, 0, Random.Range(-15f, 15f)) * force;

        // FixedUpdate does nothing while enabledTime is in the future. Setting it to now lets
        // movement start at once.
        enabledTime = Time.time;
        
        lr.positionCount = 0;
        lr.endWidth = lr.startWidth = unselectedPathWidth;
        lr.endColor = lr.startColor = new Color(1, 1, 1, 0.3f);
    }

    /// <summary>
    /// During the colour boost, every ball shows the shared gradient colour instead of its own.
    /// </summary>
    Color BallColor()
    {
        if (BoostManager.IsColor)
        {
            return GameState.instance.colorGradient;        
        }
        return settings.Color();
    }
    /// <summary>
    /// The trail fades from the ball's colour to fully transparent.
    /// </summary>
    private void UpdateColor()
    {
        color = alphaColor = semiAlphaColor = BallColor();
        alphaColor.a = 0;
        semiAlphaColor.a = 0.5f;
        spriteRenderer.color = color;
        trailRenderer.startColor = color;
        trailRenderer.endColor = alphaColor;
    }

    [SerializeField] private float autoTargetTime = 0f;
    [SerializeField] public float autoTargetSpeedCoefficient;

    public Spot targetSpot = null;
    public bool autoTarget = false;
    private Vector2 autoTargetForce;
    
    
    /// <summary>
    /// Reloads the settings by id from the world, so level changes reach a reused ball. Size drives
    /// both the scale and the trail width.
    /// </summary>
    public void ApplyConfig()
    {
        int level = GameState.instance.world.BallLevel(settings.id);

        settings = GameState.instance.world.GetBall(settings.id);

        rewardLanding = settings.Reward();

        speed = settings.Speed(level);

        weight = 1;

        size = settings.size;
        
         transform.localScale = Vector3.one * size;

         GetComponentInChildren<TrailRenderer>().startWidth = size;

        UpdateColor();
    }

    /// <summary>
    /// For example, speed 2 with a boost value of 1.5 gives 3.
    /// </summary>
    private float Speed()
    {
        if (BoostManager.IsSpeed) return speed * BoostManager.speed.value;
        return speed;
    }

    public float mergeAnimation = 0;
    public Vector2 mergeForce = Vector2.zero;

    /// <summary>
    /// mergeAnimation holds a timestamp. Init sets it to 0, so the ball is not merging after a
    /// reset.
    /// </summary>
    public bool isMerging() 
    {
        return mergeAnimation > Time.time;
    }
    
    void FixedUpdate()
    {

        if (!GameState.instance.IsLevelPlaying()) return;

        if (enabledTime > Time.time) return;

        if (isMerging())
        {
            transform.Translate(mergeForce * Speed() * Time.fixedDeltaTime);    
            return;
        }

        position = transform.localPosition;

        // Look-ahead used only for the edge test. It uses the unscaled heading and deltaTime, not
        // the speed-scaled step applied below.
        Vector2 newPosition = position + force * Time.deltaTime;

        Vector2 forceVector = new Vector2(1f, 1f);

        // A component flips only when the ball is moving toward that edge. A ball spawned outside
        // the bounds therefore keeps heading inward instead of flipping on every step.
        if (newPosition.x < clipLeftBottom.x + size / 2f && force.x < 0)
        {
            forceVector.x = -1f;
        } else if (newPosition.x > clipRightTop.x - size / 2f && force.x > 0)
        {
            forceVector.x = -1f;
        }
        if (newPosition.y < clipLeftBottom.y + size / 2f && force.y < 0)
        {
            forceVector.y = -1f;
        } else if (newPosition.y > clipRightTop.y - size / 2f && force.y > 0)
        {
            forceVector.y = -1f;
        }

        if (forceVector.x != 1f || forceVector.y != 1f)
        {
            force.Scale(forceVector);
        }
        
        // While the target is active, the pull direction is recomputed each step. The strength is
        // Pull(pullLevel) / weight. With keep_direction set, the heading also follows the pull, so
        // the ball keeps going that way after release.
        if (targetSpot != null && targetSpot.state == SpotState.Active)
        {
            wasTargetSpot = true;
            autoTargetForce = (targetSpot.transform.position - transform.position).normalized;
            autoTargetSpeedCoefficient = GameState.instance.world.Settings().Pull(GameState.instance.storage.pullLevel) / weight;
            if (GameState.instance.world.Settings().keep_direction == 1)
            {
                force = autoTargetForce;
            }
            if (targetSpot.startHold > 0)
            {             
              // Grows with hold time: min(hold_pull_max, 1 + increment × seconds held). For
              // example, an increment of 0.5 held for 2 s gives 2, unless the maximum is lower.
              autoTargetSpeedCoefficient *= Mathf.Min(GameState.instance.world.Settings().hold_pull_max, 1 + GameState.instance.world.Settings().hold_pull_increment * (Time.time - targetSpot.startHold));
            }
            else
            {
               if (autoTarget)
               {
                   autoTargetSpeedCoefficient = 1f;
                   if (GameState.instance.world.BallAuto(settings.id) && autoTargetSpeedCoefficient < 2f)
                   {
                        autoTargetSpeedCoefficient = 3f;
                   }
               }
            }
        } 
        else if (wasTargetSpot)
        {
            wasTargetSpot = false;
            autoTarget = false;
            ResetColliders();
            
        }
        // A pulled step moves the ball along the pull direction and keeps the trail visible for
        // 0.2 s. The coefficient then shrinks by a fraction each step; with 0.1, it goes 3, 2.7,
        // 2.43, and so on, until it drops below 1 and normal movement resumes.
        if (autoTargetSpeedCoefficient >= 1)
        {
            trailTime = Time.time + 0.2f;
            
            transform.localPosition = position + autoTargetForce * Speed() * autoTargetSpeedCoefficient * Time.fixedDeltaTime;
            autoTargetSpeedCoefficient -= GameState.instance.world.Settings().ball_speed_decrease_after_attraction * autoTargetSpeedCoefficient;
            
        }
        else
        {
            transform.localPosition = position + force * Speed() * Time.fixedDeltaTime;
            lr.positionCount = 0;
        }
    }
    private bool checkSpot(Spot spot)
    {
        return checkSpot(spot, transform.position);
    }
    /// <summary>
    /// A spot counts if it is active and either matches this ball's type, the colour boost is on,
    /// or it is the current target.
    /// </summary>
    bool validSpot(Spot spot) 
    {
         if (spot.state != SpotState.Active) return false;
         if (spot.ball.id == settings.id) return true;
         if (BoostManager.IsColor) return true;
         if (targetSpot != null && targetSpot.uid == spot.uid) return true;
         return false;
    }
    /// <summary>
    /// The radius shrinks by the distance covered in one pulled step, so a fast-pulled ball must
    /// overlap more before the spot counts as passed.
    /// </summary>
    private bool checkSpot(Spot spot, Vector2 position)
    {
        if (!validSpot(spot)) return false;
        
        float correctSpeed = Speed()*autoTargetSpeedCoefficient * Time.fixedDeltaTime;

        return spot.isPassedSpot(position, size / 2.0f - correctSpeed) == 1;
    }

    /// <summary>
    /// Example: goal 10, score 7, multiplier 5 leaves rest 3. The spot completes and pays out, and
    /// the ball survives with 2. With a multiplier of 2, the score becomes 9, the multiplier
    /// becomes 0, and the ball is destroyed.
    /// </summary>
    void ProcessSpot(Spot spot)
    {
        if (checkSpot(spot))
        {
            BigInteger multiplier = rewardMultiplier;

            BigInteger rest = spot.goal - spot.score;
            if (rest > multiplier)
            {
                spot.score += multiplier;
                multiplier = 0;
                spot.Flash(color);
            } else {
                multiplier -= rest;
                spot.score += rest;

                BigInteger reward = spot.reward;
                if (BoostManager.IsScore) 
                {
                    reward *= BoostManager.score.value;
                }
                BigInteger startScore = GameState.instance.world.Score();
                    // Animates the score text over 1.1 s from the old total toward old total +
                    // reward, in whole-percent steps. AddScore below commits the real value.
                    LeanTween.value(GameState.instance.scoreText.gameObject, 1f, 100f, 1.1f).setOnUpdate((float val) =>
                    {
                        BigInteger curScore = startScore + reward * Mathf.RoundToInt(val) / 100;
                        GameState.instance.UISetScoreText(curScore);
                    });
                spot.score = 0;
                spot.MegaFlash(reward);
                GameState.instance.lastSpotColor = spot.ball.Color();
                GameState.AddScore(reward);

                GameState.instance.SaveLevel();
                
            }

            // This also destroys a ball whose rewardMultiplier was already 0 when it reached the
            // spot.
            if (multiplier <= 0)
            {
                ExplosionAnimation();
                Destroy();
            }
            else
            {
                rewardMultiplier = multiplier;
                Refresh();
            }
        }
    }

    private bool semiAlphaColorSet = false;

private SpriteRenderer spriteRenderer = null;
private TrailRenderer trailRenderer = null;
private float trailTime;

bool wasColorBoost = false;
bool wasAuto = false;
bool setRandomAngle = false;
bool wasTargetSpot = false;

    void Update()
    {
        if (!ballEnabled) return;

        // When the colour boost ends, every ball it recoloured explodes and returns to the pool.
        if (BoostManager.IsColor)
        {
            UpdateColor();

            wasColorBoost = true;
        }
        else if (wasColorBoost)
        {
            ExplosionAnimation();
            Destroy();
            wasColorBoost = false;
        }

        if (GameState.instance.world.BallAuto(settings.id) != wasAuto) 
        {
            wasAuto = !wasAuto;
        }

        if (GameState.instance.state != GState.LevelPlaying) return;

        // The trail shows only within 0.2 s of a pulled step.
        trailRenderer.enabled = trailTime > Time.time;

        if (ballEnabled && lastCollidedSpot != null)
        {
            ProcessSpot(lastCollidedSpot);
        }
        // ballEnabled is checked again because the first ProcessSpot may have destroyed the ball.
        if (ballEnabled && targetSpot != null)
        {
            ProcessSpot(targetSpot);   
        }
    }
    
    /// <summary>
    /// Frees the particle object after one second.
    /// </summary>
    IEnumerator StopParticle(GameObject obj)
    {
        yield return new WaitForSeconds(1);
        obj.SetActive(false);  
        GameState.instance.ballParticlesPool.FreeObject(obj);
    }

    public void ExplosionAnimation()
    {
        // Unity's overloaded equality makes these checks true for destroyed objects.
        if (this == null || gameObject == null) return;
        
        var obj = GameState.instance.ballParticlesPool.GetObject();
        obj.SetActive(true);
        obj.transform.position = transform.position;

        var particle = obj.GetComponent<ParticleSystem>();
        var particleM = particle.main;
        particleM.startColor = new ParticleSystem.MinMaxGradient(BallColor());
        particle.Play();
        // Run on GameState because a coroutine stops when its own GameObject is deactivated, and
        // Destroy deactivates this ball.
        GameState.instance.StartCoroutine(StopParticle(obj));
    }

    /// <summary>
    /// Two balls overlap when their center distance is at most half the sum of their sizes. With
    /// sizes 1 and 1, the squared threshold is 1. Both balls record each other's uid, so the same
    /// pair is not reported twice in a row.
    /// </summary>
    public bool CheckCollision(Ball otherBall)
    {
        if (lastCollided == otherBall.uid)
            return false;
        if ((transform.position - otherBall.transform.position).sqrMagnitude <= (size + otherBall.size) * (size + otherBall.size) / 4f)
        {
            lastCollided = otherBall.uid;
            otherBall.lastCollided = uid;

            return true;
        }
        
        return false;
    }

    public Spot lastCollidedSpot = null;
    
    /// <summary>
    /// Only the targeted spot is handled. Physics against it is switched off so the ball can move
    /// into it, and the collider is recorded so ResetColliders can undo this.
    /// </summary>
    void CheckSpotCollision(Collision2D coll)
    {
        Spot collidedSpot = (Spot)coll.gameObject.GetComponent(typeof(Spot));
        if (collidedSpot != null && targetSpot != null && targetSpot.uid == collidedSpot.uid) 
        {
            lastCollidedSpot = collidedSpot;

            Physics2D.IgnoreCollision(coll.collider, coll.otherCollider);
            ignoredColliders.Add(coll.collider);
        }
    }

    private void OnCollisionStay2D(Collision2D coll)
    {
        if (!ballEnabled) return;

        CheckSpotCollision(coll);
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (!ballEnabled) return;
        
        CheckSpotCollision(coll);

        Ball collidedBall = (Ball)coll.gameObject.GetComponent(typeof(Ball));
        if (collidedBall != null)
        {
            // While pulled toward an active spot, the ball passes through other balls instead of
            // bouncing.
            bool shouldIgnore = targetSpot != null && targetSpot.state == SpotState.Active;
            bool sameBall = collidedBall.settings.id == settings.id;
            if (BoostManager.IsColor)
            {
                sameBall = true;
            } 
        
            if (shouldIgnore)
            {
                Physics2D.IgnoreCollision(coll.collider, coll.otherCollider);
                ignoredColliders.Add(coll.collider);
            } else {
                Vector3 wall;
                // Both balls in a pair build the same vector, pointing from the higher uid toward
                // the lower. Reflect gives the same result for either sign of the normal.
                if (uid < collidedBall.uid)  
                {
                    wall = transform.position - collidedBall.transform.position;
                } else {
                    wall = collidedBall.transform.position - transform.position;
                }

                force = Vector2.Reflect(force, wall.normalized);
            }
            
        }
    }
}
