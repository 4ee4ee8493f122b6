/*
 * Shows the daily bonus popup for a given day and applies the reward when it is collected. Show
 * colours the headline letter by letter with the primary ball colours, fills seven day tiles with
 * staggered fade-and-scale animations and highlights the current day. ClickCollect hides the
 * popup, works out the day again from the stored start date and multiplies the saved bonus
 * multiplier by that day's bonus. On the first world it also animates each unlocked ball panel
 * from its old multiplier to its new one.
 */
using Facebook.Unity;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyBonusPopup : MonoBehaviour {

    /// <summary>
    /// Set by Show; ClickCollect divides by this day's bonus to get the multipliers its animation
    /// starts from.
    /// </summary>
    private int day;

    private Color disabledColor = new Color(1f, 1f, 1f, 0.5f);
    private Color enabledColor = new Color(0.972549f, 0.7921569f, 0.30588236f);

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Show(int day) {
        gameObject.SetActive(true);
        showed = true;
        this.day = day;
        Text[] uiTexts = GetComponentsInChildren<Text>();
        Image[] uiDays = GetComponentsInChildren<Image>();
        // Splits at the first newline only: the first line gets per-letter colours and the rest is
        // appended unchanged.
        string[] messages = GameSettings.instance.GetMessage("daily_bonus").Split(new Char[] { '\n' }, 2);

        if (messages.Length > 0) {
            string messageFirst = messages[0];
            BallSettings[] balls = GameState.instance.world.GetPrimaryBalls();
            StringBuilder builder = new StringBuilder();
            // Letters beyond the number of primary balls are dropped; e.g. a six-letter line with
            // four balls shows four coloured letters.
            for (int i = 0; i < messageFirst.Length && i < balls.Length; ++i)
            {
                builder.AppendFormat("<color=#{0}>{1}</color>", balls[i].color, messageFirst[i]);
            }
            uiTexts[0].text = builder.ToString();

            if (messages.Length > 1)
            {
                uiTexts[0].text = uiTexts[0].text + "\n" + messages[1];
            }
        }

        uiTexts[1].text = GameSettings.instance.GetMessage("daily_bonus_collect");

        int bonusDays = 7; // дологи в днях
        for (int i = 1; i <= bonusDays; i++)
        {
            // Day tiles start at Image index 2, hence i + 1; each day's two texts sit at 2i and 2i
            // + 1, after the two header texts.
            GameObject uiDay = uiDays[i + 1].gameObject;
            uiDay.GetComponent<CanvasGroup>().alpha = 0;
            // анимация появления
            uiDay.GetComponent<RectTransform>().localScale = Vector2.one * 1.4f;
            // Each tile waits 0.15 s times its day, so day 1 starts at 0.15 s and day 7 at 1.05 s.
            LeanTween.alphaCanvas(uiDay.GetComponent<CanvasGroup>(), 1, 0.4f).setDelay(0.15f * i);
            LeanTween.scale(uiDay.GetComponent<RectTransform>(), Vector2.one, 0.4f).setEase(LeanTweenType.easeOutCubic).setDelay(0.15f * i);

            uiTexts[i * 2].text = GameSettings.instance.GetMessage("daily_bonus_day") + " " + i.ToString();
            // The last day shows a message instead of a multiplier.
            if (i == bonusDays)
            {
                uiTexts[i * 2 + 1].text = GameSettings.instance.GetMessage("daily_bonus_last");
            }
            else
            {
                uiTexts[i * 2 + 1].text = "x" + GameSettings.instance.GetDailyBonus(i).ToString();
            }

            if (i == day)
            {
                uiDays[i+1].color = uiTexts[i * 2].color = uiTexts[i * 2 + 1].color = enabledColor;
            }
            else
            {
                uiDays[i+1].color = uiTexts[i * 2].color = uiTexts[i * 2 + 1].color = disabledColor;
            }
        }

        if (day == bonusDays)
        {
            GameCenterManager.SaveAchievement("ACHIEVEMENT_ID_PLACEHOLDER") ;
        }
    }

    /// <summary>
    /// Set by Show and cleared by ClickCollect.
    /// </summary>
    public static bool showed = false;

    public void ClickCollect()
    {
        gameObject.SetActive(false);
        showed = false;
        // пересчитаем дни чтоб не было выхода за границы
        DateTime start = System.DateTime.Parse(GameState.instance.storage.dailyBonusStart).Date;
        var now = System.DateTime.Now;
        var diff = now.Date.Subtract(start).Days;
        diff = Mathf.Clamp(diff, 0, 7);

        // The saved multiplier compounds: each collect multiplies it by that day's bonus.
        GameState.instance.storage.dailyBonusSavedBI = GameState.instance.storage.dailyBonusSavedBI * GameSettings.instance.GetDailyBonus(diff);
        GameState.instance.storage.dailyBonusUpdate = DateTime.Now.ToString(GameConstants.timeFormat);
        GameState.instance.storage.notificationWaitStart = false;

        GameEvent.DefaultCommit("dailybonus_collect");


        // анимация коллекта в конце, если это первый экран
        if (!GameState.instance.world.isFirst()) return;

        int j = 0;
        float delay = 0.5f;
        float delayStep = 0.1f;
        int dailyBonus = GameSettings.instance.GetDailyBonus(day);
        foreach (UIBallPanelScript bp in GameState.instance.uiBallScrollView.GetComponentsInChildren<UIBallPanelScript>())
        {
            BallSettings item = GameState.instance.world.GetBall(bp.ball);
            int price_lvl = GameState.instance.world.BallLevel(bp.ball);

            if (price_lvl > 0)
            {
                BigInteger newMult = item.WaveMultiplier(price_lvl);
                // Dividing by this day's bonus gives the value shown before the upgrade; e.g. 600
                // with a bonus of 3 starts the animation from 200.
                BigInteger oldMult = newMult / dailyBonus;

                bp.uiMuliplier.text = UITools.NumberToText2(oldMult);
                bp.lockReward = true;

                // Only the first unlocked panel scrolls the view: its x minus 15 and 100, divided
                // by the scrollable width, becomes the normalized position.
                if (j == 0)
                {
                    var x = bp.GetComponent<RectTransform>().localPosition.x;
                    var width = GameObject.Find("UIBallsPanel").GetComponent<RectTransform>().rect.width - GameState.instance.uiBallScrollView.GetComponent<ScrollRect>().viewport.rect.width;
                    GameState.instance.uiBallScrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = (x - 15 - 100) / width;
                }

                // Panels animate one after another, the first at 0.5 s and each later one 0.1 s
                // after the one before.
                LeanTween.delayedCall(delay, () =>
                {
                    bp.ClickAnimation();
                    bp.UpgradeAnimation(oldMult, newMult);
                });
                delay += delayStep;
                j++;

            }
        }
    }

}
