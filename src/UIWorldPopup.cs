/*
 * Holds the world cards and animates in and out like the other slide-up dialogs. Init numbers the
 * UIWorldPanel children from 1 in hierarchy order and must run before Show, which uses the
 * backdrop and panel that Init caches.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWorldPopup : MonoBehaviour
{
	public static bool showed = false;

	Image fadeBackgroud;
	RectTransform popup;

	private const float bottomY = -1200f;
	private const float animDuration = 0.4f;

	public void Init()
	{
		fadeBackgroud = GetComponent<Image>();
		popup = GetComponentsInChildren<RectTransform>()[1];

		int id = 1;
		// includeInactive is true, so hidden cards still get an id and each number stays tied to
		// its hierarchy position.
		foreach (UIWorldPanel element in GetComponentsInChildren<UIWorldPanel>(true))
		{
			element.Init(id);
			id++;
		}
	}

	void Refresh()
	{
		foreach (UIWorldPanel element in GetComponentsInChildren<UIWorldPanel>())
		{
			element.Refresh();
		}
	}

	public void Show()
	{
		GetComponentsInChildren<Text>()[0].text = GameSettings.instance.GetMessage("world_popup_title");

		fadeBackgroud.color = new Color(0f, 0f, 0f, 0f);

		LeanTween.color(fadeBackgroud.rectTransform, new Color(0f, 0f, 0f, 0.7f), animDuration).setOnComplete(() =>
		{
			showed = true;
		});

		popup.anchoredPosition = new Vector2(0f, bottomY);
		LeanTween.moveY(popup, 0f, animDuration).setEase(LeanTweenType.easeOutCubic);

		// Refresh must come after SetActive(true), because it only finds active children and
		// everything under an inactive popup counts as inactive.
		gameObject.SetActive(true);
		this.Refresh();
	}

	public void Close()
	{
		showed = false;
		LeanTween.color(fadeBackgroud.rectTransform, new Color(0f, 0f, 0f, 0f), animDuration).setOnComplete(() =>
		{
			gameObject.SetActive(false);
		});

		LeanTween.moveY(popup, bottomY, animDuration).setEase(LeanTweenType.easeInCubic);
	}

	public void SelectWorld(int world)
	{
		GameState.instance.InitWorld(world);
		GameWorldManager.UpdatePlayed(world);
		this.Close();
	}
}
