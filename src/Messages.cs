/*
 * Queues on-screen messages and shows them one at a time, and runs the tutorial overlays. Update
 * drains two parallel lists, texts and their types, and each type sets its own display time and
 * fade. Tutorials lock parts of the UI through the public flags. Each tutorial parks a completion
 * action behind a one-shot gate: a Message method stores the action and an arming time, and the
 * matching On method, called by the UI, runs it once. The finger, the fade and the pulsing label
 * are LeanTween animations tied to GameState's UI objects. They are cancelled by object or by id
 * when a tutorial completes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Messages : MonoBehaviour
{
    public static Messages instance;
    /// <summary>
    /// This list and messageTypes must stay the same length. Every Add appends to both and
    /// UpdateMessages removes index 0 from both.
    /// </summary>
    private List<string> messages = new List<string>();
    private List<string> messageTypes = new List<string>(); // plain, color or tutorial
    private string currentMessageType = string.Empty;
    private bool messagesShowing = false;
    /// <summary>
    /// The moment the current message ends; while nothing is showing, an earlier value lets the
    /// next message start.
    /// </summary>
    private float messagesShowingTime = 0;
    /// <summary>
    /// Id of the tutorial fade-in, kept so the completion step can cancel it before fading out.
    /// </summary>
    private int fadeTween = -1;

    public bool blockTap = false;
    public bool onlyBallTab = false;
    public bool onlyBoostTab = false;

    public bool tutorialLockButtons = false;
    public bool tutorial2Lock = false;
    public bool tutorialBoosterScoreLock = false;

    private System.Action tapAction = null;
    /// <summary>
    /// 0 means no tap is awaited; otherwise a tap counts only after this time.
    /// </summary>
    public float tapActive = 0;
    private System.Action tabOpenAction = null;
    private float tabOpenActive = 0;
    private System.Action ballUpgradeAction = null;
    private float ballUpgradeActive = 0;
    private System.Action boostAction = null;
    public float boostActive = 0;
    
    void Awake() {
        instance = this;
    }

    void Start() {
        
    }
    
    void Update() {
        UpdateMessages();
    }
    
    /// <summary>
    /// Dropped instead of queued if a message is on screen at the moment.
    /// </summary>
    public void AddInstantMessage(string text) {
        if (!messagesShowing) {
            messages.Add(text);
            messageTypes.Add("plain");
        }
    }
    
    public void AddMessage(string text) {
        messages.Add(text);
        messageTypes.Add("plain");
    }

    public void AddTutorialMessage(string text) {
        messages.Add(text);
        messageTypes.Add("tutorial");
    }

    public void AddColoredMessage(string text, string color) {
        // The color is given as hex without the '#'. For example "ffffff" yields
        // <color=#ffffff>text</color> as Unity rich text.
        string tText = "<color=#" + color + ">" + text + "</color>";
        messages.Add(tText);
        messageTypes.Add("color");
    }

    public void RunUpgradeBallTutorial(int type) {
        // Dims the screen to 0.8 alpha over one second and pauses the level until the tutorial
        // completes.
        fadeTween = LeanTween.alpha(GameState.instance.uiFade.GetComponent<RectTransform>(), 0.8f, 1).id;
        GameState.instance.state = GState.LevelPaused;

        blockTap = true;
        onlyBallTab = true;


        // Earlier tweens on the label are cancelled first so that two pulsing loops never run on
        // it at once.
        LeanTween.cancel(GameState.instance.uiTutorialUpgrade);
        GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().color = Color.white;
        // The label's alpha pulses between 1 and 0 every 1.5 seconds until the completion step
        // cancels it.
        LeanTween.alphaText(GameState.instance.uiTutorialUpgrade.GetComponent<RectTransform>(), 0, 1.5f).setFrom(1).setEase(LeanTweenType.easeInExpo).setLoopPingPong();
        GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = string.Empty;

        LeanTween.cancel(GameState.instance.uiFinger);
        GameState.instance.uiFinger.SetActive(true);

        RunUpgradeBallTutorial2(type);

    }

    /// <summary>
    /// Type 1 points at the first ball panel with the upgrade text. Any other type points at the
    /// second panel, uses the unlock text and sets tutorial2Lock.
    /// </summary>
    public void RunUpgradeBallTutorial2(int type) {
        // The ball list is scrolled to the start and locked, so the chosen panel stays under the
        // finger.
        GameState.instance.uiBallScrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0f;
        GameState.instance.uiBallScrollView.GetComponent<ScrollRect>().horizontal = false;

        LeanTween.cancel(GameState.instance.uiFinger);

        UIBallPanelScript ballPanel = null;
        if (type == 1) {
            GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = GameSettings.instance.GetMessage("tutorial_upgrade_ball_step2");
            ballPanel = GameState.instance.uiBallScrollView.GetComponentsInChildren<UIBallPanelScript>()[0];
        }
        else {
            tutorial2Lock = true;
            GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = GameSettings.instance.GetMessage("tutorial_unlock_ball_step2");
            ballPanel = GameState.instance.uiBallScrollView.GetComponentsInChildren<UIBallPanelScript>()[1];
        }

        // The finger is moved onto the panel, shifted 140 units right and hidden until the first
        // delayed call below shows it.
        GameState.instance.uiFinger.GetComponent<RectTransform>().position = ballPanel.GetComponent<RectTransform>().position;
        GameState.instance.uiFinger.GetComponent<RectTransform>().anchoredPosition += new Vector2(140f, 0f);
        GameState.instance.uiFinger.SetActive(false);

        // Read after the shift, so the finger swings between this x and 30 units to the left.
        float fingerX = GameState.instance.uiFinger.GetComponent<RectTransform>().anchoredPosition.x;


        // Both delayed calls belong to uiTutorialUpgrade, so cancelling that object on completion
        // also stops the repeating click animation.
        LeanTween.delayedCall(GameState.instance.uiTutorialUpgrade, 1f, () => {
            GameState.instance.uiFinger.SetActive(true);

            LeanTween.moveX(GameState.instance.uiFinger.GetComponent<RectTransform>(), fingerX -30f, 1f).setEase(LeanTweenType.easeInCubic).setLoopPingPong();
        });

        // A repeat count of -1 plays the panel's click animation every two seconds until
        // cancelled.
        LeanTween.delayedCall(GameState.instance.uiTutorialUpgrade, 2f, () => {
            ballPanel.ClickAnimation();
        }).setRepeat(-1);

        // Runs on the first OnBallUpgrade after arming. It resumes play, clears every lock and
        // stops all tutorial animations.
        BallUpgradeMessage(() => {
            GameState.instance.state = GState.LevelPlaying;
            blockTap = false;
            onlyBallTab = false;
            tutorial2Lock = false;
            GameState.instance.uiBallScrollView.GetComponent<ScrollRect>().horizontal = true;

            LeanTween.cancel(GameState.instance.uiTutorialUpgrade);

            // The fade-in may still be running, so it is cancelled before the 0.5 second fade-out
            // to keep the two tweens from fighting.
            LeanTween.cancel(fadeTween);
            LeanTween.alpha(GameState.instance.uiFade.GetComponent<RectTransform>(), 0, 0.5f);

            LeanTween.cancel(GameState.instance.uiFinger);
            GameState.instance.uiFinger.SetActive(false);


            GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = string.Empty;
        });
    }


    /// <summary>
    /// Unlike the ball tutorial, this one does not pause the level or dim the screen.
    /// </summary>
    public void RunBoosterTutorial() {

        blockTap = true;
        onlyBoostTab = true;
        tutorialBoosterScoreLock = true;


        LeanTween.cancel(GameState.instance.uiTutorialUpgrade);
        GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().color = Color.white;
        LeanTween.alphaText(GameState.instance.uiTutorialUpgrade.GetComponent<RectTransform>(), 0, 1.5f).setFrom(1).setEase(LeanTweenType.easeInExpo).setLoopPingPong();

        GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = GameSettings.instance.GetMessage("tutorial_booster_step2");

        LeanTween.cancel(GameState.instance.uiFinger);
        LeanTween.delayedCall(GameState.instance.uiTutorialUpgrade, 1f, () => {
            GameState.instance.uiFinger.SetActive(true);
            // The finger sits at a fixed point and swings to x -150 and back.
            GameState.instance.uiFinger.GetComponent<RectTransform>().anchoredPosition = new Vector2(-120f, 140f);

            LeanTween.moveX(GameState.instance.uiFinger.GetComponent<RectTransform>(), -150f, 1f).setEase(LeanTweenType.easeInCubic).setLoopPingPong();
        });

        LeanTween.delayedCall(GameState.instance.uiTutorialUpgrade, 2f, () => {
            GameState.instance.uiBoosterScrollView.GetComponentsInChildren<UIBoosterPanelScript>()[0].ClickAnimation();
        }).setRepeat(-1);

        BoostMessage(() => {
            blockTap = false;
            onlyBoostTab = false;
            tutorialBoosterScoreLock = false;

            LeanTween.cancel(GameState.instance.uiTutorialUpgrade);

            LeanTween.cancel(GameState.instance.uiFinger);
            GameState.instance.uiFinger.SetActive(false);


            GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = string.Empty;
        });
    }


    /// <summary>
    /// The label pulses with the given text until the next OnTabOpen clears it.
    /// </summary>
    public void ShowTutorialMessage(string message) {
        LeanTween.cancel(GameState.instance.uiTutorialUpgrade);
        GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().color = Color.white;
        GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = message;
        LeanTween.alphaText(GameState.instance.uiTutorialUpgrade.GetComponent<RectTransform>(), 0, 1.5f).setFrom(1).setEase(LeanTweenType.easeInExpo).setLoopPingPong();

        TabOpenMessage(() => {
            LeanTween.cancel(GameState.instance.uiTutorialUpgrade);

            GameState.instance.uiTutorialUpgrade.GetComponentInChildren<Text>().text = string.Empty;
        });
    }



    /// <summary>
    /// Taps in the first two seconds are ignored, so the tap that raised the prompt cannot dismiss
    /// it.
    /// </summary>
    public void TapToContinue(System.Action onTap) {
        tapAction = onTap ;
        tapActive = Time.time + 2;

        GameState.instance.uiBottomMessage.GetComponent<Text>().text = GameSettings.instance.GetMessage("tap_to_continue");
    }

    public void OnClick() {
        // For example, armed at 10.0, a tap at 11.9 is ignored and a tap at 12.1 runs the action
        // once.
        if (tapActive > 0 && tapActive < Time.time) {
            tapActive = 0;
            GameState.instance.uiBottomMessage.GetComponent<Text>().text = string.Empty;
            GameState.instance.uiBigText.GetComponent<Text>().text = string.Empty;
            tapAction();
        }
    }


    public void TabOpenMessage(System.Action onTabOpen) {
        tabOpenAction = onTabOpen ;
        // Time.time stays the same within a frame. With the strict check in OnTabOpen, a tab
        // opened in the arming frame does not fire.
        tabOpenActive = Time.time;
    }

    public void OnTabOpen() {
        if (tabOpenActive > 0 && tabOpenActive < Time.time) {
            tabOpenActive = 0;
            GameState.instance.uiBottomMessage.GetComponent<Text>().text = string.Empty;
            GameState.instance.uiBigText.GetComponent<Text>().text = string.Empty;
            tabOpenAction();
        }
    }



    public void BallUpgradeMessage(System.Action onTabOpen) {
        ballUpgradeAction = onTabOpen ;
        ballUpgradeActive = Time.time;
    }

    public void OnBallUpgrade() {
        // Uses <=, unlike the other gates, so an upgrade in the same frame as arming already
        // completes the tutorial.
        if (ballUpgradeActive > 0 && (ballUpgradeActive <= Time.time)) {
            // Cleared before the call, so the action runs once and may arm the gate again.
            ballUpgradeActive = 0;
            ballUpgradeAction();
        }
    }


    public void BoostMessage(System.Action onTabOpen) {
        boostAction = onTabOpen ;
        boostActive = Time.time;
    }

    public void OnBoost() {
        if (boostActive > 0 && (boostActive < Time.time)) {
            boostActive = 0;
            boostAction();
        }
    }

    /// <summary>
    /// Each time the timer expires, the display alternates. A showing message is cleared first, and
    /// the next queued one starts on a later frame because the timer is not moved forward.
    /// </summary>
    private void UpdateMessages() {
        if (messagesShowingTime < Time.time) {
            if (messagesShowing) {
                messagesShowing = false;
                GameState.instance.messageText.text = string.Empty;
                currentMessageType = string.Empty;
            }
            else {
                if (messages.Count > 0) {
                    messagesShowing = true;
                    string nextMessage = messages[0];
                    currentMessageType = messageTypes[0];

                    messages.RemoveAt(0);
                    messageTypes.RemoveAt(0);
                    
                    // The alpha is reset so that every message fades in from invisible.
                    GameState.instance.uiMessageCanvasGroup.alpha = 0;
                    GameState.instance.messageText.text = nextMessage;

                    if (currentMessageType == "color") {
                        // Colored messages stay 7.5 seconds, pulse in and out in 0.7 second steps
                        // and clear their text when the loops end.
                        messagesShowingTime = Time.time + 7.5f;
                        LeanTween.alphaCanvas(GameState.instance.uiMessageCanvasGroup, 1, 0.7f).setEase(LeanTweenType.easeOutQuint).setOnComplete(() => {
                            GameState.instance.messageText.text = string.Empty;
                        }).setLoopPingPong(5);
                    }
                    else if (currentMessageType == "plain") {
                        // Plain messages fade in and back out once, 0.7 seconds each way, inside a
                        // two-second slot.
                        messagesShowingTime = Time.time + 2;
                        LeanTween.alphaCanvas(GameState.instance.uiMessageCanvasGroup, 1, 0.7f).setEase(LeanTweenType.easeOutQuint).setOnComplete(() => {
                            GameState.instance.messageText.text = string.Empty;
                        }).setLoopPingPong(1);
                    }
                    else { //tutorial
                        float tMessageTime = 10f;
                        messagesShowingTime = Time.time + tMessageTime;
                        LeanTween.alphaCanvas(GameState.instance.uiMessageCanvasGroup, 1, 0.7f).setEase(LeanTweenType.easeOutQuint);
                        // The fade-out starts at 10 - 0.7 = 9.3 seconds, so it ends when the
                        // ten-second slot ends.
                        LeanTween.alphaCanvas(GameState.instance.uiMessageCanvasGroup, 0, 0.7f).setDelay(tMessageTime - 0.7f).setEase(LeanTweenType.easeOutQuint).setOnComplete(() => {
                            GameState.instance.messageText.text = string.Empty;
                        });
                    }
                }
            }
        }
    }
}
