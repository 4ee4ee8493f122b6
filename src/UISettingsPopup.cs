/*
 * Shows a settings dialog with the same fade-and-slide animation as the rate dialog, plus two
 * toggles and shortcut buttons. Init caches children and localizes the labels on first use. Each
 * Show copies soundEnabled and vibroEnabled from storage into the toggles. The toggle handlers
 * write isOn back to GameState.instance.storage, save it and log a GameEvent. The leaderboard,
 * achievements and no-ads handlers log an event, call their manager and close the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettingsPopup : MonoBehaviour
{
    public static bool showed = false;

    private const float bottomY = -1200f;
    private const float animDuration = 0.4f;

    private Image fadeBackgroud;
    private RectTransform popup;

    private Text title;
    private Text sounds;
    private Text vibro;
    private Text leaderboard;
    private Text achievements;
    private Text noads;

    private Toggle soundsToggle;
    private Toggle vibroToggle;


    private void Init()
    {
        // fadeBackgroud doubles as the initialized marker, so the lookups and text assignments run
        // only on the first Show.
        if (fadeBackgroud != null)
        {
            return;
        }
        fadeBackgroud = GetComponent<Image>();
        popup = GetComponentsInChildren<RectTransform>()[1];

        // Labels and toggles are bound by hierarchy order, so inserting a Text or Toggle earlier
        // in the hierarchy attaches these fields to the wrong elements.
        Text[] texts = GetComponentsInChildren<Text>();
        title = texts[0];
        sounds = texts[1];
        vibro = texts[2];
        leaderboard = texts[3];
        achievements = texts[4];
        noads = texts[5];

        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        soundsToggle = toggles[0];
        vibroToggle = toggles[1];

        title.text = GameSettings.instance.GetMessage("settings_popup_title");
        sounds.text = GameSettings.instance.GetMessage("settings_popup_sounds");
        vibro.text = GameSettings.instance.GetMessage("settings_popup_vibro");
        leaderboard.text = GameSettings.instance.GetMessage("settings_popup_leaderboard");
        achievements.text = GameSettings.instance.GetMessage("settings_popup_achievements");
        noads.text = GameSettings.instance.GetMessage("settings_popup_noads");

    }

    public void Show()
    {
        Init();

        // The toggles are synced from storage on every Show, and ClickSound and ClickVibro later
        // read isOn back. This means the handlers store whatever state the toggle holds when they
        // run.
        soundsToggle.isOn = GameState.instance.storage.soundEnabled;
        vibroToggle.isOn = GameState.instance.storage.vibroEnabled;

        fadeBackgroud.color = new Color(0f, 0f, 0f, 0f);

        LeanTween.color(fadeBackgroud.rectTransform, new Color(0f, 0f, 0f, 0.7f), animDuration).setOnComplete(() =>
        {
            showed = true;
        });

        popup.anchoredPosition = new Vector2(0f, bottomY);
        LeanTween.moveY(popup, 0f, animDuration).setEase(LeanTweenType.easeOutCubic);

        gameObject.SetActive(true);

    }

    public void Close()
    {
        // showed drops to false at once, but the object stays active until the 0.4 s fade-out
        // completes.
        showed = false;
        LeanTween.color(fadeBackgroud.rectTransform, new Color(0f, 0f, 0f, 0f), animDuration).setOnComplete(() =>
        {
            gameObject.SetActive(false);
        });

        LeanTween.moveY(popup, bottomY, animDuration).setEase(LeanTweenType.easeInCubic);
    }

    public void ClickSound()
    {
        GameState.instance.storage.soundEnabled = soundsToggle.isOn;
        GameState.instance.storage.Save();

        // The touch sound plays only when sound has just been switched on, so switching it off
        // makes no sound.
        if (GameState.instance.storage.soundEnabled)
        {
            GameState.instance.GetComponent<SoundManager>().PlayUIPanelTouch();
            GameEvent.DefaultCommit("settings_sound_on");
        }
        else
        {
            GameEvent.DefaultCommit("settings_sound_off");
        }
    }

    public void ClickVibro()
    {
        GameState.instance.storage.vibroEnabled = vibroToggle.isOn;
        GameState.instance.storage.Save();
        if (GameState.instance.storage.vibroEnabled)
        {
            // A haptic pulse fires only when vibration has just been switched on.
            TapticPlugin.MediumFeedback();
            GameEvent.DefaultCommit("settings_vibrate_on");
        }
        else
        {
            GameEvent.DefaultCommit("settings_vibrate_off");
        }
    }

    public void ClickLeaderboard()
    {
        GameEvent.DefaultCommit("click_leaderboard");
        GameCenterManager.ShowLeaderboard();
        this.Close();
    }

    public void ClickAchievements()
    {
        GameEvent.DefaultCommit("click_achievements");
        GameCenterManager.ShowAchievements();
        this.Close();
    }

    public void ClickNoAds()
    {
        GameEvent.DefaultCommit("click_purchase_noads");
        GameState.instance.GetComponent<Purchaser>().BuyNoADS();
        this.Close();
    }

}
