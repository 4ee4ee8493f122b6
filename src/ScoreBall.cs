/*
 * Animates a pooled score sprite from a spawn point toward GameState's score position. Run places
 * it at a random offset and gives it a random start delay and heading. Update steers it each frame
 * until it passes the score position's height. Then it returns itself to the pool and briefly
 * scales up the score text. The tween id and the time of the last pulse are static, so all score
 * balls share one throttled pulse.
 */
using UnityEngine;

public class ScoreBall: MonoBehaviour {
  private Vector2 force;
  /// <summary>
  /// Shared across all instances. At most one score-text pulse starts per 0.1 s, and a new pulse
  /// cancels the previous tween.
  /// </summary>
  private static float lastCancel = 0f;
  private static int lastTween = 0;
  private float delay;
  private bool orderSwitched = false;
  private static Color lastSpotColor = Color.white;

  public static ScoreBall NewScoreBall(){
    GameObject newScoreBall = Instantiate(GameState.instance.scoreBallPrefab);
    newScoreBall.SetActive(false);
    return newScoreBall.GetComponent<ScoreBall>();
  }

  /// <summary>
  /// Spawns inside a disc of radius size/2 around pos. It waits up to 0.5 s, and its first heading
  /// is the direction to the score position rotated by up to ±60°.
  /// </summary>
  public void Run(Vector3 pos, float size){
    gameObject.SetActive(true);
    orderSwitched = false;
    GetComponent<SpriteRenderer>().sortingOrder = GameState.instance.scoreBallPrefab.GetComponent<SpriteRenderer>().sortingOrder;
    float radius = Random.Range(0f, size / 2);
    float angle = Random.Range(0f, 6.28f);
    transform.position = pos + new Vector3(radius*Mathf.Sin(angle), radius*Mathf.Cos(angle));
    delay = Time.time + Random.Range(0f, 0.5f);
    force = Quaternion.Euler(0,0,Random.Range(-60f,60f)) * (GameState.instance.scorePosition - (Vector2)transform.position).normalized;
  }

  private void Start() { }

  void Update(){
    if(delay > Time.time){return;}

    Vector2 localForce = (GameState.instance.scorePosition - (Vector2)transform.position).normalized * 6f;
    // Adds 6·deltaTime of the target direction and renormalises, so the heading turns gradually
    // toward the score while speed stays fixed at 15 units per second.
    force += localForce * Time.deltaTime;
    force = force.normalized;

    Debug.DrawLine(transform.position, (Vector2)transform.position + localForce, Color.red);
    Debug.DrawLine(transform.position, (Vector2)transform.position + force, Color.green);

    transform.Translate(force * Time.deltaTime * 15);
    // Once the ball first rises above y = 0 it is drawn at sorting order 300. Run resets this for
    // the next use.
    if(!orderSwitched){
      if(transform.position.y > 0) {
        orderSwitched = true;
        GetComponent<SpriteRenderer>().sortingOrder = 300;
      }
    }
    if(transform.position.y > GameState.instance.scorePosition.y){
      GameState.instance.scoreBallsPool.FreeObject(this);
      gameObject.SetActive(false);
      if(lastCancel < Time.time - 0.1f) {
        LeanTween.cancel(lastTween);
        RectTransform text = GameState.instance.scoreText.GetComponent<RectTransform>();
        float scoreCount = GameState.instance.world.Score().ToString().Length;
        // scoreCount is the digit count as a float, so the division is not truncated. For 4 digits
        // the scale is 1.2. For 11 digits it is 1.2 − 7/7·0.15 = 1.05. Shorter or longer scores
        // are clamped to that range.
        float scoreScale = Mathf.Clamp(1.2f - (scoreCount - 4) / 7 * 0.15f, 1.05f, 1.2f);
        text.localScale = Vector3.one * scoreScale;
        lastTween = LeanTween.scale(text, Vector3.one, 0.15f).setEase(LeanTweenType.easeInCirc).id;
        lastCancel = Time.time;
      }
    }
  }
}
