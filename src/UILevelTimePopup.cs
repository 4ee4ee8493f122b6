/*
 * Shows the timed-level popup in two modes: ShowStart before a level with the seconds allowed, and
 * ShowFail after a failure, which also shows an ad after two seconds. Both fade in the background
 * and make the bottom prompt blink. ClickReplay hides the popup and, using the replay flag the
 * mode set, calls PlaceTimer after a fail or InitLevel after the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelTimePopup : MonoBehaviour {
    

    private Color fadeBgColor = new Color(41/255f, 42/255f, 43/255f, 0f);

    private LevelSettings levelConfig;

    // elems
    Text text1;
    Text text2;
    Text textBottom;

    /// <summary>
    /// Texts are cached once, by child order: top line, second line, bottom prompt.
    /// </summary>
    void Awake() {
        text1 = GetComponentsInChildren<Text>()[0];
        text2 = GetComponentsInChildren<Text>()[1];
        textBottom = GetComponentsInChildren<Text>()[2];
    }

    private void FadeBg() {
        Image uiFade = GetComponentsInChildren<Image>()[0];
        uiFade.color = fadeBgColor;
        LeanTween.alpha(uiFade.rectTransform, 0.8f, 0.7f);
    }

    /// <summary>
    /// Cancelling tweens on the prompt's object also drops the delayed ad call that ShowFail
    /// attaches to it.
    /// </summary>
    private void Reset() {
        text1.text = string.Empty;
        text2.text = string.Empty;
        textBottom.text = string.Empty;
        LeanTween.cancel(textBottom.gameObject);
    }

    public static bool showed = false;
    /// <summary>
    /// True after ShowFail and false after ShowStart; decides what ClickReplay starts.
    /// </summary>
    bool replay = false;

    public void ShowStart(int seconds) {
        gameObject.SetActive(true);
        showed = true;
        replay = false;
        Reset();
        FadeBg();
        textBottom.text = GameSettings.instance.GetMessage("level_time_start_tap");
        text1.text = GameSettings.instance.GetMessage("level_time_start_text");
        text2.text = seconds + " sec";
        textBottom.color = text2.color = text1.color = GameConstants.whiteAlpha;
        FadeBg();
        float d1 = 0.0f;
        float d2 = 1.0f;

        LeanTween.textAlpha(text1.rectTransform, 1f, 0.7f).setDelay(d1);
        LeanTween.textAlpha(text2.rectTransform, 1f, 0.7f).setDelay(d1);
        // The prompt starts blinking 1 s after the top texts and keeps blinking until Reset or
        // ClickReplay cancels it.
        LeanTween.textAlpha(textBottom.rectTransform, 1f, 0.7f).setDelay(d1 + d2).setLoopPingPong().setEase(LeanTweenType.easeOutQuart);
    }

    public void ShowFail() {
        gameObject.SetActive(true);
        showed = true;
        replay = true;
        Reset();
        textBottom.text = GameSettings.instance.GetMessage("level_time_fail_tap");
        textBottom.color = GameConstants.whiteAlpha;
        FadeBg();
        float show_delay = 2f;
        LeanTween.textAlpha(textBottom.rectTransform, 1f, 0.7f).setDelay(show_delay).setLoopPingPong().setEase(LeanTweenType.easeOutQuart);

        // Attached to the prompt's object, so tapping through ClickReplay before 2 s cancels the
        // pending ad.
        LeanTween.delayedCall(textBottom.gameObject, show_delay, () => {
            AdsManager.Show(GameSettings.instance.ads_settings.level_fail, "level_fail", () =>
            {
            });
        });
    }

    public void ClickReplay()
	{
        gameObject.SetActive(false);
        showed = false;
        LeanTween.cancel(textBottom.gameObject);
        // start replay level
        if (replay)
        {
            GameState.instance.PlaceTimer();
        } else {
            GameState.instance.InitLevel();
        }
	}

}
