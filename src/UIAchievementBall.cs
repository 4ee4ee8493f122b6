/*
 * Colors one ball icon in the achievement popup from a ball's settings: child Image 0 gets the
 * ball color, and child Image 1 starts as a transparent copy that is filled when the ball is
 * owned. For the just-opened ball, after 1.5 s the fill fades in and both images pop to 1.2× and
 * back once.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementBall : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {   
    }
    
    public void Init(BallSettings bs,bool lastOpened) {
        Image[] images = GetComponentsInChildren<Image>();

        Color semi = bs.Color();
        semi.a = 0;

        images[0].color = bs.Color();
        images[1].color = semi;

        int ballLevel = GameState.instance.world.BallLevel(bs.id);
        if(ballLevel > 0 && !lastOpened) {
            images[1].color = bs.Color();
        }
        
        if(lastOpened) {
            LeanTween.alpha(images[1].GetComponent<RectTransform>(),1,0.5f).setDelay(1.5f);
            LeanTween.scale(images[1].GetComponent<RectTransform>(),Vector3.one * 1.2f, 0.5f).setDelay(1.5f).setEase(LeanTweenType.easeOutBack).setLoopPingPong(1);
            LeanTween.scale(images[0].GetComponent<RectTransform>(),Vector3.one * 1.2f, 0.5f).setDelay(1.5f).setEase(LeanTweenType.easeOutBack).setLoopPingPong(1);
        }
    }
    
}
