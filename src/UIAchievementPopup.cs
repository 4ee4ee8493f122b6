/*
 * Shows a reward popup for the ball group that contains the highest owned primary ball, with the
 * matching booster panel and one icon per ball in that group. Show picks the group, rebuilds the
 * booster and ball icons from prefabs, and slides and fades the content in. When the group's last
 * ball is owned, the OK button stays disabled while a finger hint and a repeating booster click
 * animation run. The callback passed to Messages.instance.BoostMessage stops them and re-enables
 * closing. The static showed flag tracks whether the popup is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementPopup : MonoBehaviour
{
    public static bool showed = false;
    
    public GameObject ballPrefab;
    public GameObject panel;
    public GameObject booster;
    
    GameObject lastBooster;

    /// <summary>
    /// Set while the booster hint runs; Close returns without hiding anything until the
    /// BoostMessage callback clears it.
    /// </summary>
    bool lockedOK = false;
    
    public void Close() {
        if(lockedOK) {
            return;
        }
        gameObject.SetActive(false);
        showed = false;
    }
    
    public void Show() {
        
        
        // Highest id among primary balls whose level is above 0; stays 0 if none is owned.
        int maxBall = 0;
        Array.ForEach(GameState.instance.world.GetPrimaryBalls(),
        delegate(BallSettings ball) {
            if(GameState.instance.world.BallLevel(ball.id) > 0) {
                maxBall = Mathf.Max(maxBall,ball.id);
            }
        });
        Booster booster_config = null;
        int defaultBallFrom = 0;
        int defaultBallTo = 0;
        // Boost ids start at 1, and GetBoostBallsSum(boost) serves as the last ball id of that
        // boost's group; the first boost whose sum reaches maxBall wins. Example: sums 5 and 10,
        // settings.balls 5 for boost 2 and maxBall 7 give balls 6 to 10.
        for(int boost=1;boost<=GameSettings.instance.boosts.Length;boost++) {
            if(maxBall <= GameSettings.instance.GetBoostBallsSum(boost)) {
                booster_config = BoostManager.GetBoosterByID(boost);
                defaultBallTo = GameSettings.instance.GetBoostBallsSum(boost);
                defaultBallFrom = defaultBallTo - booster_config.settings.balls + 1;
                break;
            }
        }
        
        
        // With no matching booster the popup stays inactive and showed is left unchanged.
        if(booster_config != null) {
            gameObject.SetActive(true);
            showed = true;
            
            GetComponentsInChildren<Text>()[0].text = GameSettings.instance.GetMessage("popup_reward");
            GetComponentsInChildren<Text>()[1].text = GameSettings.instance.GetMessage("popup_reward2");
            
            GetComponentInChildren<CanvasGroup>().alpha = 0;
            GameObject ui_main = GetComponentInChildren<CanvasGroup>().gameObject;
            ui_main.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,-1000);
            
            LeanTween.move(ui_main.GetComponent<RectTransform>(),Vector2.zero,1.0f).setEase(LeanTweenType.easeOutCubic);
            LeanTween.alphaCanvas(ui_main.GetComponent<CanvasGroup>(),1,0.8f);
            
            // Icons and booster panels from an earlier Show are destroyed before new ones are
            // made, so repeated calls do not stack them.
            Array.ForEach(panel.GetComponentsInChildren<UIAchievementBall>(),delegate(UIAchievementBall item) {
                Destroy(item.gameObject);
            });
            Array.ForEach(booster.GetComponentsInChildren<UIBoosterPanelScript>(),delegate(UIBoosterPanelScript item) {
                Destroy(item.gameObject);
            });
            lastBooster = Instantiate(GameState.instance.uiBoosterPanelPrefab,booster.GetComponent<RectTransform>());
            lastBooster.GetComponent<UIBoosterPanelScript>().Init(booster_config);
            lastBooster.GetComponent<UIBoosterPanelScript>().firstRun = true;
            lastBooster.GetComponent<RectTransform>().localPosition = Vector2.zero;
            
            int balls = defaultBallTo - defaultBallFrom + 1;
            
            float ballSize = 90;
            float ballSpace = 15;
            // Total row width; each icon is shifted by half of it so the row is centred. Example:
            // 5 balls give 5*90+4*15=510, so index 0 sits at 0-255+45=-210 and index 4 at
            // 420-255+45=210.
            float startLeftPos = ballSize*balls + ballSpace*(balls-1);
            for(int ball=defaultBallFrom;ball<=defaultBallTo;ball++) {
                GameObject go = Instantiate(ballPrefab,panel.GetComponent<RectTransform>());
                
                int ball_index = ball - defaultBallFrom;
                
                go.GetComponent<UIAchievementBall>().Init(GameState.instance.world.GetBall(ball),(maxBall == ball));
                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(ball_index*(ballSize+ballSpace)-(startLeftPos/2) + (ballSize / 2),0);
            }
            
            Button okButton = GetComponentInChildren<Button>();
            
            // Only owning the group's last ball starts the locked hint; otherwise lockedOK is
            // cleared so Close works at once.
            if(maxBall == defaultBallTo) {
                lockedOK = true;
                okButton.interactable = false;
                int animFinger = LeanTween.delayedCall(1,delegate() {
                    LeanTween.cancel(GameState.instance.uiFinger);
                    GameState.instance.uiFinger.SetActive(true);
                    GameState.instance.uiFinger.GetComponent<RectTransform>().localPosition = booster.GetComponent<RectTransform>().localPosition;
                    GameState.instance.uiFinger.GetComponent<RectTransform>().anchoredPosition += new Vector2(140,0);
                    LeanTween.move(GameState.instance.uiFinger.GetComponent<RectTransform>(),GameState.instance.uiFinger.GetComponent<RectTransform>().anchoredPosition + new Vector2(-30,0),1).setEase(LeanTweenType.easeInCubic).setLoopPingPong();
                }).id;
                int anim1 = LeanTween.delayedCall(2,delegate() {
                    lastBooster.GetComponent<UIBoosterPanelScript>().ClickAnimation();
                }).setRepeat(-1).id;
                // The stored tween ids let this callback cancel both delayed calls before
                // restoring the button, scroll position and bottom bar; one of them repeats
                // endlessly.
                Messages.instance.BoostMessage(delegate() {
                    
                    LeanTween.cancel(animFinger);
                    LeanTween.cancel(anim1);
                    LeanTween.cancel(GameState.instance.uiFinger);
                    GameState.instance.uiFinger.SetActive(false);
                    okButton.interactable = true;
                    lockedOK = false;
                    
                    GameState.instance.uiBallScrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0;
                    GameState.instance.UIInitBottomBar(false);
                    
                });
            } else {
                lockedOK = false;
            }
        }
    }
}
