/*
 * Turns a full-screen press into a Messages click unless taps are blocked, resetting ad video
 * state first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIFullscreenButton : MonoBehaviour, IPointerDownHandler {

	public void OnPointerDown(PointerEventData eventData) {
        if (Messages.instance.blockTap) return;
		AdsManager.ResetVideoShowing ();
        Messages.instance.OnClick();
    }
}
