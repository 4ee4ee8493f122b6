/*
 * Displays one world card inside the world popup. Init caches child Text and Image components by
 * hierarchy order, hooks the card's Button to Click and sets the artwork for its 1-based id.
 * Refresh resets the card, then shows it as current, unlocked or locked. Click plays a short press
 * animation, and when that ends it asks the popup either to close or to switch to this world.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIWorldPanel : MonoBehaviour
{

	public int world;

	public Sprite[] sprites;

	Text title;
	Text unlock;
	Text selected;
	Text status;
	Text buttonText;

	Image worldImg;
	Image buttonImg;
	Image lockImg;

	Button button;

	public void Init(int id)
	{
		title = GetComponentsInChildren<Text>()[0];
		unlock = GetComponentsInChildren<Text>()[1];
		selected = GetComponentsInChildren<Text>()[2];
		buttonText = GetComponentsInChildren<Text>()[3];
		status = GetComponentsInChildren<Text>()[4];

		worldImg = GetComponent<Image>();
		buttonImg = GetComponentsInChildren<Image>()[2];
		lockImg = GetComponentsInChildren<Image>()[3];

		button = GetComponent<Button>();
		button.onClick.AddListener(this.Click);

		this.world = id;

		// Ids start at 1, so id must lie between 1 and sprites.Length.
		worldImg.sprite = sprites[id - 1];
	}

	public void Refresh()
	{
		// Undoes the 0.95 press scale that Click leaves behind.
		gameObject.GetComponent<RectTransform>().localScale = Vector3.one;

		title.text = GameSettings.instance.GetMessage("world" + this.world + "_title");
		unlock.text = GameSettings.instance.GetMessage("world" + this.world + "_unlocked");
		buttonText.text = GameSettings.instance.GetMessage("world_popup_select");

		worldImg.color = Color.white;

		// Everything is first reset to hidden and disabled, so each branch below only turns on
		// what its state needs, whatever the card showed before.
		button.interactable = false;
		buttonImg.gameObject.SetActive(false);
		lockImg.gameObject.SetActive(false);
		status.gameObject.SetActive(false);
		selected.gameObject.SetActive(false);

		if (GameState.instance.world.id == world)
		{
			button.interactable = true;
			selected.gameObject.SetActive(true);
			selected.text = GameSettings.instance.GetMessage("world_selected");
		} else
		if (GameWorldManager.IsUnlocked(world))
		{
			buttonImg.gameObject.SetActive(true);
			button.interactable = true;
		} else
		{
			worldImg.color = new Color(1f, 1f, 1f, 0.5f);
			lockImg.gameObject.SetActive(true);
			status.gameObject.SetActive(true);
			unlock.text = GameSettings.instance.GetMessage("world" + this.world + "_unlock");

			// Locked worlds numbered above 2 get the coming-soon status instead of the locked one.
			if (this.world > 2)
			{
				status.text = GameSettings.instance.GetMessage("world_coming_soon");
			} else
			{
				status.text = GameSettings.instance.GetMessage("world_locked");
			}
		}
	}

	void Click()
	{
		GameState.instance.GetComponent<SoundManager>().PlayUIPanelTouch();
		// The decision is made when the 0.2 s shrink finishes, using the world that is current at
		// that moment.
		LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one * 0.95f, 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
		{
			if (GameState.instance.world.id == world)
			{
				GameState.instance.uiWorldPopup.GetComponent<UIWorldPopup>().Close();
			} else
			{
				GameState.instance.uiWorldPopup.GetComponent<UIWorldPopup>().SelectWorld(world);
			}
		});
	}

}
