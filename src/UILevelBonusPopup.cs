/*
 * Shows the level bonus popup and settles it. Show fades in the background, the coin amount, the
 * text and two buttons on a timeline, and makes the x2 button pulse once it can be used. Without
 * no-ads the x2 button waits for its ad to load, and the plain collect button is held back by a
 * configured delay unless no ad is available. Both clicks go through an ad unless no-ads is on and
 * end in ClickCollectDone, which hides the popup, stops the pulse and either adds the bonus coins
 * or logs a skip.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelBonusPopup : MonoBehaviour {
    /// <summary>
    /// Zero alpha, so the fade tween can raise it to 0.8.
    /// </summary>
    private Color fadeBgColor = new Color(41 / 255f, 42 / 255f, 43 / 255f, 0f);

    private LevelSettings levelConfig;

    public void Show(int level) {
        gameObject.SetActive(true);
        showed = true;

        levelConfig = GameState.instance.world.GetLevel(level);

        Button uiCollect = GetComponentsInChildren<Button>()[0];
        Button uiCollect2x = GetComponentsInChildren<Button>()[1];
        Image uiFade = GetComponentsInChildren<Image>()[0];
        Text uiBonusCoins = GetComponentsInChildren<Text>()[0];
        Text uiBonusText = GetComponentsInChildren<Text>()[1];

        // fade BG
        uiFade.color = fadeBgColor;

        // number
        uiBonusCoins.text = UITools.NumberToText(levelConfig.Bonus());
        uiBonusCoins.color = GameConstants.whiteAlpha;
        // text
        uiBonusText.GetComponent<CanvasGroup>().alpha = 0;
        uiBonusText.text = GameSettings.instance.GetMessage("level_bonus");
        // buttons
        uiCollect.GetComponent<CanvasGroup>().alpha = 0;
        uiCollect2x.GetComponent<CanvasGroup>().alpha = 0;

        uiCollect.GetComponentInChildren<Text>().text = GameSettings.instance.GetMessage("level_bonus_collect");
        uiCollect2x.GetComponentInChildren<Text>().text = GameSettings.instance.GetMessage("level_bonus_collect2");
        //
        // animations
        //
        LeanTween.cancel(collectScaleTween);
        uiCollect2x.GetComponent<RectTransform>().localScale = Vector3.one;
        uiCollect2x.GetComponent<Button>().interactable = false;
        // delay1 is when the coins, the text and the x2 button appear; delay2 is the base delay
        // for the plain collect button.
        float delay1 = 2f;
        float delay2 = 2.2f;

        // With no-ads the x2 button is usable at once, its second image is hidden and its label
        // takes the full width.
        if (GameState.instance.storage.noAdsEnabled) {
            uiCollect2x.GetComponent<Button>().interactable = true;
            uiCollect2x.GetComponentsInChildren<Image>()[1].enabled = false;
            uiCollect2x.GetComponentInChildren<Text>().GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);

            // pulse_delay is 2 + 0.7 - 1 = 1.7 s, which offsets the 1 s call so pulses begin once
            // the x2 button's entry (2 s delay, 0.7 s long) has finished; they repeat until
            // cancelled.
            float pulse_delay = delay1 + 0.7f - 1f;
            collectScaleTween = LeanTween.delayedCall(1f, () => {
                LeanTween.scale(uiCollect2x.GetComponent<RectTransform>(), Vector3.one * 1.05f, 0.2f).setEase(LeanTweenType.easeOutBack).setLoopPingPong(1);
            }
            ).setDelay(pulse_delay).setRepeat(-1).id;
        } else {
            uiCollect2x.GetComponentsInChildren<Image>()[1].enabled = true;
            uiCollect2x.GetComponentInChildren<Text>().GetComponent<RectTransform>().offsetMax = new Vector2(-80, 0);

            // The x2 button becomes interactable and starts pulsing only when the ad has loaded;
            // the tween id is kept so ClickCollectDone or the next Show can cancel it.
            AdsManager.LoadReady(GameSettings.instance.ads_settings.level_bonusx2_ads, () => {
                uiCollect2x.GetComponent<Button>().interactable = true;

                float pulse_delay = delay1 + 0.7f - 1f;
                collectScaleTween = LeanTween.delayedCall(1f, () => {
                    LeanTween.scale(uiCollect2x.GetComponent<RectTransform>(), Vector3.one * 1.05f, 0.2f).setEase(LeanTweenType.easeOutBack).setLoopPingPong(1);
                }
                ).setDelay(pulse_delay).setRepeat(-1).id;
            });

            float delay_skip_button = GameSettings.instance.ads_settings.level_skip_button_delay;

            // When the ad is unavailable the skip delay drops to 0, so the plain collect button
            // appears at 2.2 s.
            if (!AdsManager.IsAvailable(GameSettings.instance.ads_settings.level_bonusx2_ads)) {
                GameEvent.DefaultCommit("ads_unavailable_level_bonus");
                delay_skip_button = 0f;
            } else {
                GameEvent.DefaultCommit("ads_available_level_bonus");
            }

            // Slides from -400 to -200 and fades in; in the no-ads branch this never runs, so the
            // plain button keeps the alpha 0 set above.
            LeanTween.moveY(uiCollect.GetComponent<RectTransform>(), -200f, 0.7f)
                .setEase(LeanTweenType.easeOutCubic).setFrom(-400f).setDelay(delay2 + delay_skip_button);
            LeanTween.alphaCanvas(uiCollect.GetComponent<CanvasGroup>(), 1f, 0.7f)
                .setDelay(delay2 + delay_skip_button);
        }

        LeanTween.alpha(uiFade.rectTransform, 0.8f, 0.7f);

        LeanTween.textAlpha(uiBonusCoins.rectTransform, 1f, 0.7f).setDelay(delay1);
        LeanTween.alphaCanvas(uiBonusText.GetComponent<CanvasGroup>(), 1f, 0.7f)
            .setDelay(delay1);

        LeanTween.moveY(uiCollect2x.GetComponent<RectTransform>(), -50f, 0.7f)
            .setEase(LeanTweenType.easeOutCubic).setFrom(-250f)
            .setDelay(delay1);
        LeanTween.alphaCanvas(uiCollect2x.GetComponent<CanvasGroup>(), 1f, 0.7f)
            .setDelay(delay1);
    }

    /// <summary>
    /// Passes true, so no coins are added and only a skip event is logged; with ads on, this
    /// happens in the ad callback.
    /// </summary>
    public void ClickCollect() {
        if (GameState.instance.storage.noAdsEnabled) {
            ClickCollectDone(true);
        } else {
            AdsManager.Show(GameSettings.instance.ads_settings.level_bonus_ads, "level_bonus_collect", () => {
                ClickCollectDone(true);
            });
        }
    }

    /// <summary>
    /// Passes false, which pays the bonus, once the x2 ad's first callback runs; the second
    /// callback passed to Show leads to the skip path instead.
    /// </summary>
    public void ClickCollectX2() {
        if (GameState.instance.storage.noAdsEnabled) {
            ClickCollectDone(false);
        } else {
            AdsManager.Show(GameSettings.instance.ads_settings.level_bonusx2_ads, "level_bonus_collectx2", () => {
                ClickCollectDone(false);
            }, () =>
            {
                ClickCollectDone(true);
            });
        }
    }

    private int collectScaleTween;

    public static bool showed = false;

    /// <summary>
    /// If skipBonus is false, adds levelConfig.Bonus() as non-level score and logs it with the
    /// level id; if true, only logs level_bonus_skip.
    /// </summary>
    public void ClickCollectDone(bool skipBonus) {
        gameObject.SetActive(false);
        LeanTween.cancel(collectScaleTween);
        showed = false;
        if (!skipBonus) {
            BigInteger coins = levelConfig.Bonus();
            GameState.AddNonLevelScore(coins);
            GameEvent ev = new GameEvent("level_bonus_collect");
            ev.score = coins.ToString();
            ev.level = levelConfig.id;
            ev.Commit();
        } else {
            GameEvent ev = new GameEvent("level_bonus_skip");
            ev.level = levelConfig.id;
            ev.Commit();
        }
    }
}
