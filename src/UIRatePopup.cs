/*
 * Shows a rate-us dialog. Show caches child references, localizes the texts, fades a black
 * backdrop to 0.7 alpha and slides the panel up from y = -1200 to 0. Close reverses both
 * animations and deactivates the object once the fade-out ends. The static showed flag becomes
 * true only when the fade-in completes and goes false as soon as Close starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRatePopup : MonoBehaviour
{

    public static bool showed = false;

    private const float bottomY = -1200f;
    private const float animDuration = 0.4f;

    private Image fadeBackgroud;
    private RectTransform popup;

    private Text title;
    private Text text;
    private Text button;


    public void Show()
    {
        fadeBackgroud = GetComponent<Image>();
        // Index 0 is this object's own RectTransform, so [1] is the first child in hierarchy
        // order.
        popup = GetComponentsInChildren<RectTransform>()[1];
        title = GetComponentsInChildren<Text>()[0];
        text = GetComponentsInChildren<Text>()[1];
        button = GetComponentsInChildren<Text>()[2];

        title.text = GameSettings.instance.GetMessage("android_rate_us_title");
        text.text = GameSettings.instance.GetMessage("android_rate_us_text");
        button.text = GameSettings.instance.GetMessage("android_rate_us_button");

        fadeBackgroud.color = new Color(0f, 0f, 0f, 0f);

        LeanTween.color(fadeBackgroud.rectTransform, new Color(0f, 0f, 0f, 0.7f), animDuration).setOnComplete(() =>
        {
            showed = true;
        });

        popup.anchoredPosition = new Vector2(0f, bottomY);
        LeanTween.moveY(popup, 0f, animDuration).setEase(LeanTweenType.easeOutCubic);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Uses fadeBackgroud and popup assigned in Show, so Close only works after a Show.
    /// </summary>
    public void Close()
    {
        showed = false;
        LeanTween.color(fadeBackgroud.rectTransform, new Color(0f, 0f, 0f, 0f), animDuration).setOnComplete(() =>
        {
            gameObject.SetActive(false);
        });

        LeanTween.moveY(popup, bottomY, animDuration).setEase(LeanTweenType.easeInCubic);
    }


    /// <summary>
    /// Opens the store page built from Application.identifier, then closes the dialog.
    /// </summary>
    public void Click()
    {
        Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.identifier);
        this.Close();
    }

}
