/*
 * Draws a Spot with a main sprite, two child sprites and a TextMeshPro, and plays its sounds in
 * response to the Spot's calls. ResetColor feeds the shader colors, Touch and Flash pop the scale
 * or background, and the hold calls recolor. Render eases currentScale toward a target each
 * Update, while LateUpdate redraws goal minus score when flagged. MegaFlash plays the finish
 * animation, spawns score balls and destroys the spot 1.6 s later.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpotRendererFirst : MonoBehaviour, ISpotRenderer
{
  private Spot spot;
  private TextMeshPro textMesh;
  private SpriteRenderer mainSprite, backgroundSprite, backgroundSectorsSprite;
  public Color color;
  private Color colorAlpha;
  public AudioClip[] sounds;
  public AudioClip[] soundsNew;
  public AudioClip spotFinish;

  private float currentScale = 1f;
  /// <summary>
  /// Marks the text stale; LateUpdate rebuilds it at most once per frame from spot.goal minus
  /// spot.score.
  /// </summary>
  private bool needUpdateText;
  private string needUpdateTextValue = string.Empty;

  private static bool shaderInitialized = false;

  private Color lastFlashColor = Color.white;
  
  void initShader()
  {
    if (shaderInitialized) return;
    shaderInitialized = true;
  }

  void Awake()
  {
    spot = GetComponent<Spot>();
    
    textMesh = GetComponentInChildren<TextMeshPro>();

    mainSprite = GetComponent<SpriteRenderer>();

    // GetComponentsInChildren lists this object's own SpriteRenderer first and then its children
    // in hierarchy order, so indexes 1 and 2 depend on the prefab's child order.
    backgroundSprite = GetComponentsInChildren<SpriteRenderer>()[1];
    backgroundSectorsSprite = GetComponentsInChildren<SpriteRenderer>()[2];
    
  }
  
  public void ResetSpot()
  {
    mainSprite.transform.localScale = Vector2.one;
    backgroundSprite.transform.localScale = Vector3.one;
    currentScale = spot.size;
    needUpdateText = true;
  }

  public void Init()
  {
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

  public void SetColor(Color c)
  {
    color = c;
    colorAlpha = c;
    colorAlpha.a = 0;
    mainSprite.color = c;

    lastFlashColor = c;
    
    // Auto spots fill _Color1 to _ColorN with each qualifying auto ball's color, walking ids down
    // by colorGroup. If ids 12, 7 and 2 qualify, _Color1 is ball 12's color and _ColorsCount is 3
    // on both materials.
    var countAutoSpot = 0;
    var ballId = spot.ball.id;

    if (spot.isAutoSpot)
    {
      var i = ballId;
      while (i > 0)
      {
        if (GameState.instance.world.BallAuto(i) && spot.CanAttract(i))
        {
          countAutoSpot++;
          var ball = GameState.instance.world.GetBall(i);
          var newColor = ball.Color();
          mainSprite.materials[0].SetColor("_Color" + (countAutoSpot), newColor);
          backgroundSectorsSprite.materials[0].SetColor("_Color" + (countAutoSpot), newColor);
        }

        i -= GameConstants.colorGroup;
      }
      
      backgroundSectorsSprite.materials[0].SetFloat("_Alpha", 1f);
      
      backgroundSectorsSprite.materials[0].SetInt("_ColorsCount", countAutoSpot);
    }
    else
    {
      // A plain spot has a single color and hides the sector sprite through _Alpha 0.
      countAutoSpot = 1;
      mainSprite.materials[0].SetColor("_Color" + (countAutoSpot), c);
      
      backgroundSectorsSprite.materials[0].SetFloat("_Alpha", 0f);
    }
    mainSprite.materials[0].SetInt("_ColorsCount", countAutoSpot);
    mainSprite.materials[0].SetFloat("_Alpha", 1f);
    
    if (spot.isAutoSpot) {
      backgroundSprite.color = colorAlpha;
      textMesh.color = GameConstants.backgroundColor;
    } else {
      backgroundSprite.color = colorAlpha;
      textMesh.color = color;
    }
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
    // Auto spots only bump the scale to 1.1 times size, which Render then eases back.
    if (spot.isAutoSpot)
    {
      currentScale = spot.size * 1.1f;
      needUpdateText = true;
      return;
    }
    
    PlayShort();
    
    backgroundSprite.transform.localScale = Vector3.one;
    LeanTween.cancel(backgroundSprite.gameObject);
    var a = backgroundSprite.color.a;
    lastFlashColor = color;
    if (spot.startHold == 0)
    {
      textMesh.color = color;  
    }
    else
    {
      VibrationManager.LightFeedback();
    }
    
    color.a = a;
    backgroundSprite.color = color;
    // The background fades in from alpha 0 to 1 over 0.4 s. Afterwards it returns to transparent
    // unless a hold is still running.
    LeanTween.alpha(backgroundSprite.gameObject, 1, 0.4f)
      .setFrom(0)
      .setEase(LeanTweenType.easeOutSine)
      .setOnComplete(() =>
      {
        if (spot.startHold == 0)
        {
          backgroundSprite.color = colorAlpha;
        }
      });
    needUpdateText = true;
  }

  public void MegaFlash(BigInteger reward)
  {
    PlayLong();
    if (spot.startHold > 0)
    {
      VibrationManager.MediumFeedback();
    }
    
    
    mainSprite.color = new Color(0,0,0,0);
    backgroundSectorsSprite.color = new Color(0,0,0,0);
    
    mainSprite.materials[0].SetFloat("_Alpha", 0f);
    backgroundSectorsSprite.materials[0].SetFloat("_Alpha", 0f);
    
    
    GetComponent<Collider2D>().enabled = false;
    LeanTween.cancel(backgroundSprite.gameObject);
    GetComponentsInChildren<SpriteRenderer>()[1].color = color;

    // Timeline: the background waits 0.2 s, then fades out over 1.0 s while scaling to 3 over 1.2
    // s. The reward text fades over 0.3 s from 1.2 s, and DestroySpot runs at 0.2+1.0+0.3+0.1 =
    // 1.6 s.
    var t1 = 0.2f;
    var t2 = 1.0f;
    var t3 = 0.3f;
    var t4 = 0.1f;
    
    LeanTween.alpha(backgroundSprite.gameObject, 0, t2)
      .setDelay(t1)
      .setEase(LeanTweenType.easeOutExpo);
    LeanTween.scale(backgroundSprite.gameObject, Vector3.one*3, t1+t2)
      .setEase(LeanTweenType.easeOutCubic);
    
    if (reward > 0) {
      textMesh.text = "+" + reward.NumberToText();
      textMesh.color = Color.white;
      LeanTween.alpha(textMesh.gameObject, 0, t3)
        .setDelay(t1+t2)
        .setOnComplete(() => textMesh.text = string.Empty);
    }  else {
      textMesh.text = string.Empty;
    }
    
    LeanTween.delayedCall(t1+t2+t3+t4, () => spot.DestroySpot());

    for (var i = 0; i < 20; i++)
    {
      ScoreBall scoreBall = GameState.instance.scoreBallsPool.GetObject();
      scoreBall.Run(transform.position, spot.size);
    }
  }

  public void HoldStart()
  {
    backgroundSprite.color = color;
    textMesh.color = GameConstants.backgroundColor;
  }
  
  public void HoldEnd()
  {
    StopLong();
    var tempColor = lastFlashColor;
    // During cooldown the main sprite and the text dim to the last flash color at alpha 0.3;
    // HoldUnlock restores full color.
    tempColor.a = 0.3f;
    backgroundSprite.color = colorAlpha;
    textMesh.color = mainSprite.color = tempColor;
  }
  
  public void HoldUnlock()
  {
    textMesh.color = mainSprite.color = color;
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
      // Idle pulse: the period is 2*pulseSize*pulseSlowdown s (3.5 s, or 1.05 s under magneto),
      // adding 0 to 0.35 to size.
      desired = spot.size + Mathf.Abs(pulseSize - (Time.time/pulseSlowdown % (2*pulseSize)));
    } else {
      // While held, before hold_delay the target is size+0.3 at speed 3. After that the target
      // shrinks from size+1 by holdTime/2 as speed grows: holdTime 1 gives size+0.5 at speed 3,
      // and holdTime 2 or more gives size at speed 4.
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

    // The scale changes by at most speed*deltaTime per frame, for example 0.033 at speed 2 and 60
    // fps, so Touch's jump to size+1 eases back.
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
    
    // Plays at most one short sound per 0.09 s per renderer, and only during a hold.
    if (Time.time - lastPlayedShort < 0.09f) return;
    if (spot.startHold == 0) return;
    lastPlayedShort = Time.time;
    indexPlayedShort++;
    var soundsCount = 6;
    // Cycles six clips using a static counter shared by every renderer of this type, offset by six
    // per color group. For example, counter 13, ball 7 and colorGroup 5 give 13 % 6 + 6 × 2 = 13,
    // so sounds needs 6 × colorGroup clips.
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
