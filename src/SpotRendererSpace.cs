/*
 * Draws a Spot as a planet sprite whose shader takes one texture per attracted auto ball, plus two
 * counter-rotating background sprites shown only for auto spots; it also plays the spot's sounds.
 * It answers the same Spot calls as the other renderer. Render eases the scale each Update,
 * LateUpdate redraws goal minus score when flagged, and MegaFlash fades and scales the sprites,
 * spawns score balls and destroys the spot 1.6 s later.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpotRendererSpace : MonoBehaviour, ISpotRenderer
{
  private Spot spot;
  private TextMeshPro textMesh;
  private MeshRenderer meshRenderer;
  private SpriteRenderer mainSprite, backgroundAuto1, backgroundAuto2;
  public Color color;
  private Color colorAlpha;
  public AudioClip[] sounds;
  public AudioClip spotFinish;

  private float currentScale = 1f;
  private bool needUpdateText;
  private string needUpdateTextValue = string.Empty;

  private bool wasAutospot = false;

  private Color lastFlashColor = Color.white;

  void Awake()
  {
    spot = GetComponent<Spot>();
    
    textMesh = GetComponentInChildren<TextMeshPro>();
    meshRenderer = GetComponentInChildren<MeshRenderer>();

    // Indexes count from GetComponentsInChildren, which starts with any SpriteRenderer on this
    // object and then follows child order, so the prefab hierarchy decides which sprite each field
    // gets.
    mainSprite = GetComponentsInChildren<SpriteRenderer>()[1];

    backgroundAuto1 = GetComponentsInChildren<SpriteRenderer>()[2];
    backgroundAuto2 = GetComponentsInChildren<SpriteRenderer>()[3];
  }
  
  public void ResetSpot()
  {
    transform.localScale = Vector2.one;
    currentScale = spot.size;
    needUpdateText = true;
  }

  public void Init()
  {
    // The planet sprite is chosen by the ball's sprite value.
    mainSprite.sprite = GameWorldObjects.instance.getPlanetSprite(spot.ball.sprite);
    
    wasAutospot = false;
  }

  public float Size()
  {
    return currentScale;
  }

  public void SetText(string text)
  {
    needUpdateText = true;
    needUpdateTextValue = text;
  }

  /// <summary>
  /// The color argument is only stored. The visible look comes from planet textures set as _Planet1
  /// to _PlanetN, with N written to _ColorsCount.
  /// </summary>
  public void SetColor(Color c)
  {
    color = c;
    colorAlpha = c;
    colorAlpha.a = 0;

    lastFlashColor = c;

    var countAutoSpot = 0;
    var ballId = spot.ball.id;
    
    if (spot.isAutoSpot)
    {
      // Uses the same downward walk by colorGroup as Spot.InitSpot; for example, qualifying ids
      // 12, 7 and 2 set _Planet1 to _Planet3 from those ids' sprites.
      var i = ballId;
      while (i > 0)
      {
        if (GameState.instance.world.BallAuto(i) && spot.CanAttract(i))
        {
          countAutoSpot++;
          var ball = GameState.instance.world.GetBall(i);
          var newColor = ball.Color();
          mainSprite.materials[0].SetTexture("_Planet" + countAutoSpot,  GameWorldObjects.instance.getPlanetSprite(i).texture);
        }

        i -= GameConstants.colorGroup;
      }
      
      mainSprite.materials[0].SetInt("_ColorsCount", countAutoSpot);
      backgroundAuto1.gameObject.SetActive(true);
      backgroundAuto2.gameObject.SetActive(true);
    }
    else
    {
      countAutoSpot = 1;
      backgroundAuto1.gameObject.SetActive(false);
      backgroundAuto2.gameObject.SetActive(false);
      mainSprite.materials[0].SetInt("_ColorsCount", countAutoSpot);
      mainSprite.materials[0].SetTexture("_Planet" + countAutoSpot,  GameWorldObjects.instance.getPlanetSprite(ballId).texture);
    }
    
    textMesh.color = GameConstants.backgroundColor;
  }

  public void ResetColor()
  {
    if (BoostManager.color != null && BoostManager.color.Boosted())
    {
      SetColor(GameState.instance.colorGradient);
    }
    else
    {
      SetColor(spot.ball.Color());
    }
  }

  public void Flash(Color color)
  {
    // Auto spots only bump the scale to 1.1 times size.
    if (spot.isAutoSpot)
    {
      currentScale = spot.size * 1.1f;
      needUpdateText = true;
      return;
    }
    
    // There is no background flash here: only the short sound, plus a vibration while held.
    PlayShort();
    
    lastFlashColor = color;
    if (spot.startHold != 0)
    {
      VibrationManager.LightFeedback();
    }

    needUpdateText = true;
  }

  public void MegaFlash(BigInteger reward)
  {
    PlayLong();
    if (spot.startHold > 0)
    {
      VibrationManager.MediumFeedback();
    }
    
    GetComponent<Collider2D>().enabled = false;

    var t1 = 0.2f;
    var t2 = 1.0f;
    var t3 = 0.3f;
    var t4 = 0.1f;
    
    // The planet fades over t2/2 = 0.5 s after a 0.2 s delay while scaling to 3 over 1.2 s. Auto
    // backgrounds fade the same way but grow to 5.
    LeanTween.alpha(mainSprite.gameObject, 0, t2/2)
      .setDelay(t1)
      .setEase(LeanTweenType.easeOutExpo);
    LeanTween.scale(mainSprite.gameObject, Vector3.one*3, t1+t2)
      .setEase(LeanTweenType.easeOutCubic);

    if (spot.isAutoSpot) { 
      LeanTween.alpha(backgroundAuto1.gameObject, 0, t2/2)
        .setDelay(t1)
        .setEase(LeanTweenType.easeOutExpo);
      LeanTween.alpha(backgroundAuto2.gameObject, 0, t2/2)
        .setDelay(t1)
        .setEase(LeanTweenType.easeOutExpo);
      LeanTween.scale(backgroundAuto1.gameObject, Vector3.one*5, t1+t2)
        .setEase(LeanTweenType.easeOutCubic);
      LeanTween.scale(backgroundAuto2.gameObject, Vector3.one*5, t1+t2)
        .setEase(LeanTweenType.easeOutCubic);
    }
    
    if (reward > 0) {
      textMesh.text = "+" + reward.NumberToText();
      textMesh.color = Color.white;
      
      var _color = Color.white;
      
      // A value tween drives the text alpha from 1 to 0 over 0.3 s, starting at 1.2 s, and then
      // the text is cleared.
      LeanTween.value(textMesh.gameObject, 1f, 0, t3)
        .setDelay(t1+t2)
        .setOnUpdate((float val) => {
          _color.a = val;
          textMesh.color = _color;
        })
        .setOnComplete(() => textMesh.text = string.Empty);
    }  else {
      textMesh.text = string.Empty;
    }

    // 0.2+1.0+0.3+0.1 = 1.6 s, which is after every tween above has finished.
    LeanTween.delayedCall(t1+t2+t3+t4, () => spot.DestroySpot());
    
    
    for (var i = 0; i < 20; i++)
    {
      // Twenty pooled score balls start at the spot's position and are given spot.size.
      ScoreBall scoreBall = GameState.instance.scoreBallsPool.GetObject();
      scoreBall.Run(transform.position, spot.size);
    }
  }

  /// <summary>
  /// The hold cycle needs no recoloring here; HoldEnd only calls StopLong.
  /// </summary>
  public void HoldStart()
  {
  }
  
  public void HoldEnd()
  {
    StopLong();
  }
  
  public void HoldUnlock()
  {
  }
  
  public void Touch()
  {
    currentScale = spot.size + 1;
  }

  public void Render()
  {
    var desired = 0f;
    var pulseSize = 0.35f;
    var speed = 2f;
    var pulseSlowdown = 5f;
    if (BoostManager.magneto != null && BoostManager.magneto.Boosted())
    {
      pulseSlowdown = 1.5f;
    }
    
    if (spot.startHold == 0)
    {
      desired = spot.size + Mathf.Abs(pulseSize - (Time.time/pulseSlowdown % (2*pulseSize)));
    } else {
      var holdTime = Time.time - spot.startHold;
      if (holdTime < GameState.instance.world.Settings().hold_delay)
      {
        speed = 3f;
        desired = spot.size + 0.3f;
      }
      else
      {
        desired = spot.size + 1.0f - Mathf.Min(1.0f, holdTime / 2);
        speed = Mathf.Min(4f, 2f + holdTime);
      }
    }

    if (spot.isAutoSpot)
    {
      // wave is a triangle wave with a 2 s period: 1 at Time.time 0, 0 at 1 and 1 again at 2. The
      // backgrounds spin opposite ways at 120 degrees per second and scale between 1 and 1.2 and
      // between 1 and 1.15.
      var halfPeriod = 1f;
      var wave = (Mathf.Abs((halfPeriod - Time.time % (halfPeriod*2)) / halfPeriod));
      backgroundAuto1.transform.localEulerAngles =new Vector3(0, 0, Time.time * 120);
      backgroundAuto2.transform.localEulerAngles =new Vector3(0, 0, -Time.time * 120);
      backgroundAuto1.transform.localScale = Vector3.one * (1f + 0.2f * wave);
      backgroundAuto2.transform.localScale = Vector3.one * (1f + 0.15f * wave);
    }
    currentScale += Mathf.Clamp(desired - currentScale, -Time.deltaTime * speed, Time.deltaTime * speed);
    transform.localScale = Vector3.one * currentScale;
  }

  public void LateUpdate()
  {
    if (needUpdateText)
    {
      needUpdateText = false;
      this.textMesh.text = (spot.goal - spot.score).NumberToText();
    }
  }

  private float lastPlayedShort = 0;
  private static int indexPlayedShort = 0;

  public void PlayShort()
  {
    if (!GameState.instance.storage.soundEnabled) return;
    // Throttled to one sound per 0.09 s, and silent unless the spot is held.
    if (Time.time - lastPlayedShort < 0.09f) return;
    if (spot.startHold == 0) return;
    lastPlayedShort = Time.time;
    indexPlayedShort++;
    // Uses eight clips per color group. For example, counter 13, ball 7 and colorGroup 5 give 13 %
    // 8 + 8 × 2 = 21, so sounds needs 8 × colorGroup clips.
    var soundsCount = 8;
    var soundIndex = indexPlayedShort % soundsCount;
    soundIndex += soundsCount * (spot.ball.id % GameConstants.colorGroup);
    var source = GetComponent<AudioSource>();
    source.PlayOneShot(sounds[soundIndex]);
  }
  
  public void PlayLong()
  {
    if (!GameState.instance.storage.soundEnabled) return;
    if (spot.startHold == 0) return;
    var source = GetComponent<AudioSource>();
    source.PlayOneShot(spotFinish);
  }

  public void StopLong()
  {
    
  }
}
