/*
 * Drives one booster tile. Init binds it to a Booster, caches child widgets by index, picks an
 * icon from the booster's code and wires the button to Boost. Refresh works out one of four
 * display states from ball progress, the booster's timers and ad availability, then recolours and
 * relabels the widgets; while the boost runs it also puts the icon on the shared UIIconStack and
 * takes it off afterwards. Update re-runs Refresh about once a second. A click goes through Boost,
 * which may show an ad before DoBoost starts the booster.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class UIBoosterPanelScript : MonoBehaviour
{
    public Sprite[] sprites;
	public bool firstRun;

	/// <summary>
	/// Shared by every panel, so GameState.UpdateUI is called about once a second in total rather
	/// than once per panel; RefreshAll zeroes it to force the next call.
	/// </summary>
	private static float globalLastUpdate = 0;

	/// <summary>
	/// Locked also covers a ready booster with no ad available and firstRun unset, because Refresh
	/// starts from Locked and only upgrades it.
	/// </summary>
	private enum State {Locked, LockedTime, Avaliable, Running }

	private Color colorEnabled = Color.white;
	private Color colorDisabled = new Color(0.49803922f, 0.49803922f, 0.49803922f);
	private Color colorAlpha = new Color(0, 0, 0, 0);

	private Text uiBoostText;
	private RectTransform uiBoostTextRT;
	private Text uiTitle;
	private Image uiBackground;
    private Image uiIcon;
    private Image uiBoostTextBorder;
    private Image uiLock;
	private Image uiAds;
    private Button uiBoost;

	public Booster booster;
	private float lastUpdate;

    /// <summary>
    /// Value from GetBoostBallsSum, compared with GameMaxBall on each Refresh and click to decide
    /// whether the panel is locked.
    /// </summary>
    private int maxBall;
    private int scaleClickAnim;
    /// <summary>
    /// Tracks whether this panel's icon is on UIIconStack, so Refresh adds or removes it only once
    /// per change in and out of Running.
    /// </summary>
    private bool addedToIconStack;

    public void Init(Booster booster)
    {
        this.booster = booster;
        maxBall = GameSettings.instance.GetBoostBallsSum(booster.settings.id);

        uiBackground = GetComponent<Image>();
        // Lookups go by position in hierarchy order, and Image index 0 is this object's own
        // background image, so reordering the children shifts every index here.
        uiBoostTextBorder = GetComponentsInChildren<Image>()[1];
		uiAds = GetComponentsInChildren<Image>()[2];
		uiLock = GetComponentsInChildren<Image>()[3];
		uiIcon = GetComponentsInChildren<Image>()[4];
		uiTitle = GetComponentsInChildren<Text>()[1];
        uiBoostText = GetComponentsInChildren<Text>()[0];
        uiBoostTextRT = uiBoostText.rectTransform;
        uiBoost = GetComponentInChildren<Button>();
        uiBoost.onClick.AddListener(Boost);
        uiTitle.text = booster.settings.GetTitle();
        // An unknown code leaves the icon sprite as it was; the listed codes need at least six
        // entries in sprites.
        switch (booster.settings.code)
        {
            case "color":
                uiIcon.sprite = sprites[0];
                break;
            case "score":
                uiIcon.sprite = sprites[1];
                break;
            case "spots":
                uiIcon.sprite = sprites[2];
                break;
            case "flood":
                uiIcon.sprite = sprites[3];
                break;
            case "magneto":
                uiIcon.sprite = sprites[4];
                break;
            case "speed":
                uiIcon.sprite = sprites[5];
                break;
        }

        Refresh();
    }

    /// <summary>
    /// Returns the highest id among the first world's primary balls whose level is above zero, or 0
    /// when none is; e.g. unlocked ids 1, 2 and 4 give 4.
    /// </summary>
    int GameMaxBall()
    {
        int maxBall = 0;
        Array.ForEach(GameState.instance.worldFirst.GetPrimaryBalls(), (ball) =>
        {
            int lvl = GameState.instance.worldFirst.BallLevel(ball.id);
            if (lvl > 0)
            {
                maxBall = Mathf.Max(maxBall, ball.id);
            }

        });
        return maxBall;
    }

    public void Refresh()
    {
        // Locked holds when the unlocked balls fall short of maxBall. Otherwise a zero AvaliableIn
        // gives Avaliable only with an ad or firstRun; a nonzero one gives Running while EndsIn is
        // positive and LockedTime after that.
        State state = State.Locked;

		float avaliable_in = booster.AvaliableIn ();
		float ends_in = booster.EndsIn ();

        if (maxBall > GameMaxBall()) {
            state = State.Locked;
        } else {
            if (avaliable_in == 0f)
            {
				if (AdsManager.IsAvailable (GameSettings.instance.ads_settings.booster_ads) || firstRun) {
                    state = State.Avaliable;
                }
            } else {
				if (ends_in > 0f) {
                    state = State.Running;
                } else {
                    state = State.LockedTime;
                }
            }
        }

        bool showOnCoinsPanel = false;

		if (state == State.Avaliable)
		{
            uiBoostText.text = GameSettings.instance.GetMessage ("boost_button");
			uiTitle.color = uiIcon.color = Color.white;
			uiBoostText.color = uiBoostTextBorder.color = colorEnabled;
            uiBackground.color = GameConstants.uiPlateBackground;
            uiLock.color = colorAlpha;
            // With ads enabled the ad badge is shown and the label's right edge is pulled in to
            // -68; every other state puts it back to -35.
            if (AdsManager.IsEnabled ()) {
                uiAds.color = Color.white;
                uiBoostTextRT.offsetMax = new Vector2(-68f, -187f);
            } else {
                uiAds.color = colorAlpha;
            }
		}
		else 
		{
            if (state == State.Running) {
                showOnCoinsPanel = true;
                uiTitle.color = uiIcon.color = Color.white;
                // The remaining time is rounded to whole seconds before formatting, so 59.6 s
                // displays as 60.
                uiBoostText.text = UITools.SecondsToText(Mathf.RoundToInt(ends_in));
                uiBoostText.color = colorEnabled;
                uiBoostTextBorder.color = colorAlpha;
                uiBackground.color = GameConstants.uiBoostBgActive;
                uiLock.color = colorAlpha;
                uiAds.color = colorAlpha;
            } else {
                uiBoostText.color = uiTitle.color = colorDisabled;
                uiIcon.color = new Color(1, 1, 1, 0.5f);
				uiBoostTextBorder.color = colorAlpha;
				uiBackground.color = GameConstants.uiPlateBackgroundDisabled;
                // With ads enabled a panel that is not running shows only the lock and no text,
                // even during cooldown; without ads a cooldown shows its countdown instead of the
                // lock.
                if (AdsManager.IsEnabled()) {
                    uiLock.color = colorDisabled;
                    uiBoostText.text = string.Empty;
                } else {
                    if (state == State.LockedTime) {
                        uiLock.color = colorAlpha;
						uiBoostText.text = UITools.SecondsToText (Mathf.RoundToInt (avaliable_in));
                    } else {
                        uiLock.color = colorDisabled;
                        uiBoostText.text = string.Empty;
                    }
                }
                uiAds.color = colorAlpha;
            }
            uiBoostTextRT.offsetMax = new Vector2(-35f, -187f);
		}

        // Keeps UIIconStack in step with Running: the icon is added on entering it and removed on
        // leaving it, and repeated refreshes in the same state change nothing.
        if (showOnCoinsPanel)
        {
            if (!addedToIconStack) {
                UIIconStack.instance.AddSprite(uiIcon.sprite);
                addedToIconStack = true;
            }
        } else {
            if (addedToIconStack) {
                UIIconStack.instance.RemoveSprite(uiIcon.sprite);
                addedToIconStack = false;
            }
        }

    }

    /// <summary>
    /// Cancels any earlier pulse and resets the scale first, so rapid clicks restart the 1.05
    /// ping-pong from normal size instead of stacking scales.
    /// </summary>
    public void ClickAnimation() {
        LeanTween.cancel(scaleClickAnim);
        gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        scaleClickAnim = LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one * 1.05f, 0.2f).setEase(LeanTweenType.easeOutBack).setLoopPingPong(1).id;
    }

    /// <summary>
    /// Sound and animation play on every click, even when the panel then does nothing. On firstRun
    /// the boost starts directly or after an ad, depending on booster_ads_skip_first; otherwise it
    /// needs a ready booster and an available ad, and DoBoost runs only from the ad callback.
    /// </summary>
    void Boost()
	{
        GameState.instance.GetComponent<SoundManager>().PlayUIPanelTouch();
        ClickAnimation();
        // disable if locked
        if (maxBall > GameMaxBall()) return;
        // While the tutorial score lock is on, only the score booster can be started.
        if (Messages.instance.tutorialBoosterScoreLock && booster.settings.code != "score") return;

		if (firstRun) {
            if (GameSettings.instance.ads_settings.booster_ads_skip_first == 1) {
                DoBoost();
            } else {
                AdsManager.Show (GameSettings.instance.ads_settings.booster_ads, "booster", () => {
                    DoBoost ();
                });
            }
		} else {
			if(booster.AvaliableIn () == 0f && AdsManager.IsAvailable(GameSettings.instance.ads_settings.booster_ads)){
				AdsManager.Show (GameSettings.instance.ads_settings.booster_ads, "booster", () => {
					DoBoost ();
				});
			}
		}

	}

	/// <summary>
	/// Flashes the background white and tweens it to the active colour, counts the run, starts the
	/// booster, then refreshes this panel and the global UI before notifying Messages.
	/// </summary>
	void DoBoost()
	{
		// запускаем буст
		GetComponent<Image> ().color = Color.white;
        LeanTween.color(gameObject.GetComponent<RectTransform>(), GameConstants.uiBoostBgActive, 0.2f);

        // считаем число запущенных бустов
        GameState.instance.storage.boosts_run++;
        booster.StartBoost ();
		Refresh();
		GameState.instance.UpdateUI ();
        Messages.instance.OnBoost();
	}

	void Update()
	{
		// обновляем таймер
		if (Time.time - lastUpdate > 1f) {
			// Flooring aligns refreshes to whole seconds; e.g. a refresh at 10.4 stores 10, so the
			// next one comes just after 11.
			lastUpdate = Mathf.Floor (Time.time);
			Refresh ();
		}

		// обновляем коины
		if (Time.time - globalLastUpdate > 1f) {
			globalLastUpdate = Time.time;
			GameState.instance.UpdateUI();
		}

	} 

	/// <summary>
	/// Zeroing the shared stamp makes the next panel Update call GameState.UpdateUI at once; each
	/// panel's own Refresh timer is left alone.
	/// </summary>
	static public void RefreshAll()
	{
		// перечитать таймеры всех бустеров
		globalLastUpdate = 0;
	}

}
