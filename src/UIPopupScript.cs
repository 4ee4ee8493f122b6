/*
 * Runs the offline-earnings popup. ShowPopop fills in the localized texts and the stored offline
 * value, hides each element, activates the panel and starts staggered LeanTween fade-ins. The
 * click handlers go through AdsManager before ClickCollectDone pays out and clears the stored
 * value. The static showed flag stays true from ShowPopop until ClickCollectDone.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopupScript : MonoBehaviour
{

    public static bool showed = false;
    void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ShowPopop()
    {
        AdsManager.HideBanner();
        showed = true;

        // Children are picked by position in hierarchy order, and index 0 is this object's own
        // RectTransform. Adding or reordering children under the popup shifts every one of these
        // indices.
        RectTransform textTitle = GetComponentsInChildren<RectTransform>()[1];
        RectTransform textScore = GetComponentsInChildren<RectTransform>()[3];
        RectTransform textText = GetComponentsInChildren<RectTransform>()[2];
        RectTransform buttonCollect = GetComponentsInChildren<RectTransform>()[4];
        RectTransform buttonX2 = GetComponentsInChildren<RectTransform>()[6];

        // Alphas start at 0, and the score's scale at zero, so nothing is visible before the
        // tweens below animate it in.
        textTitle.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0);
        textScore.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0);
        textText.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0);

        textTitle.GetComponent<Text>().text = GameSettings.instance.GetMessage("offline_collect_text1");
        textText.GetComponent<Text>().text = GameSettings.instance.GetMessage("offline_collect_text2");

        textScore.localScale = Vector3.zero;
        textScore.GetComponent<Text>().text = UITools.NumberToText(GameState.instance.storage.offlineCollectValue);

        buttonCollect.GetComponent<Image>().color = UITools.ColorAlpha(buttonCollect.GetComponent<Image>().color);
        buttonCollect.GetComponentInChildren<Text>().text = GameSettings.instance.GetMessage("offline_collect_collect");
        buttonCollect.GetComponentInChildren<Text>().color = UITools.ColorAlpha(buttonCollect.GetComponentInChildren<Text>().color);

        buttonX2.GetComponent<Image>().color = UITools.ColorAlpha(buttonX2.GetComponent<Image>().color);
        buttonX2.GetComponentInChildren<Text>().text = GameSettings.instance.GetMessage("offline_collect_collect_x2");
        buttonX2.GetComponentInChildren<Text>().color = UITools.ColorAlpha(buttonX2.GetComponentInChildren<Text>().color);

        gameObject.SetActive(true);

        // With these values the title fades in over 0 to 0.5 s. The score fades and grows with an
        // overshoot over 0.5 to 2.0 s, and the body text fades in over 2.0 to 2.5 s. The x2 button
        // follows at 2.5 to 3.0 s (delay*2 + 1.5), and the collect button comes last at 3.0 to 3.5
        // s (delay*3 + 1.5).
        float delay = 0.5f;
        float duration = 0.5f;
        float durationScore = 1.5f;

        LeanTween.alphaText(textTitle, 1f, duration).setFrom(0f);

        LeanTween.alphaText(textScore, 1f, durationScore).setFrom(0f).setDelay(delay);
        LeanTween.scale(textScore.gameObject, Vector3.one, durationScore).setEase(LeanTweenType.easeOutBack).setDelay(delay);

        LeanTween.alphaText(textText, 1f, duration).setFrom(0f).setDelay(delay + durationScore);

        LeanTween.alpha(buttonCollect, 1f, duration).setDelay(delay * 3 + durationScore);
        LeanTween.alphaText(buttonCollect, 1f, duration).setDelay(delay * 3 + durationScore);

        // The x2 button becomes visible but stays disabled until AdsManager.LoadReady invokes this
        // callback.
        buttonX2.GetComponent<Button>().interactable = false;
        AdsManager.LoadReady(GameSettings.instance.ads_settings.offline_collectx2_ads, () =>
        {
            buttonX2.GetComponent<Button>().interactable = true;
        });
        LeanTween.alpha(buttonX2, 1f, duration).setDelay(delay * 2 + durationScore);
        LeanTween.alphaText(buttonX2, 1f, duration).setDelay(delay * 2 + durationScore);
    }

    public void ClickCollect()
    {
        if (GameState.instance.storage.noAdsEnabled)
        {
            this.ClickCollectDone(1);
        }
        else
        {
            AdsManager.Show(GameSettings.instance.ads_settings.offline_collect_ads, "collect", () =>
            {
                this.ClickCollectDone(1);
            });
        }
    }

    public void ClickCollectX2()
    {
        // The first callback pays double and the second pays the single amount, so either callback
        // closes the popup with a payout.
        AdsManager.Show(GameSettings.instance.ads_settings.offline_collectx2_ads, "collectx2", () =>
        {
            this.ClickCollectDone(2);
        }, () =>
        {
            this.ClickCollectDone(1);
        });
    }

    public void ClickCollectDone(int coefficient)
    {
        gameObject.SetActive(false);
        showed = false;

        // The stored value is zeroed and saved in the same call that credits it, so a later call
        // adds 0. For example, a stored 500 with coefficient 2 adds 1000 and leaves 0.
        var score = GameState.instance.storage.offlineCollectValue * coefficient;
        GameState.instance.storage.offlineCollectValue = 0;
        GameState.instance.world.AddScore(score);
        GameState.instance.storage.Save();
        GameEvent evt = new GameEvent("offline_collect");
        evt.score = score.ToString();
        evt.Commit();

        GameState.instance.CalcDailyBonus();
    }
}
