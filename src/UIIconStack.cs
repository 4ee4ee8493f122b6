/*
 * Keeps an ordered list of sprites and mirrors it onto the child Images: the first slots show the
 * sprites in order and the rest become transparent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIIconStack : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake; booster panels reach the stack through it.
    /// </summary>
    public static UIIconStack instance;

    private List<Sprite> sprites = new List<Sprite>();

    private Color colorEnabled = Color.white;
    private Color colorAlpha = new Color(1, 1, 1, 0);

    // Use this for initialization
    void Awake () {
        instance = this;
    }
	
	void Start () {
        Refresh();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void AddSprite(Sprite sprite) {
        // Removing first keeps each sprite in the list at most once and moves a re-added sprite to
        // the end.
        sprites.Remove(sprite);
        sprites.Add(sprite);
        Refresh();
    }

    public void RemoveSprite(Sprite sprite)
    {
        sprites.Remove(sprite);
        Refresh();
    }

    /// <summary>
    /// Images past the sprite count keep their old sprite but get zero alpha, so they are hidden
    /// rather than cleared.
    /// </summary>
    void Refresh() {
        Image[] uiImages = gameObject.GetComponentsInChildren<Image>();
        for (var i = 0; i < uiImages.Length; i++) {
            if (sprites.Count > i) {
                uiImages[i].sprite = sprites[i];
                uiImages[i].color = colorEnabled;
            } else {
                uiImages[i].color = colorAlpha;
            }
        }
    }
}
