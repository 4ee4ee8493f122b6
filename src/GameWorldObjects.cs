/*
 * Scene singleton that holds the sprites and win sounds for each world. It registers itself in
 * Awake so that GameWorld and SoundManager can reach it.
 */
using UnityEngine;

public class GameWorldObjects : MonoBehaviour {
    public static GameWorldObjects instance;

    public Sprite firstBackground = null;
    public AudioClip firstWin = null;

    public Sprite planetsBackground = null;
    public AudioClip planetsWin = null;
    public Sprite[] planets;
    public Sprite planetLocked;

    private void Awake() {
        instance = this;
    }

    public Sprite getPlanetSprite(int ball) {
        // Ball numbers start at 1, so ball 1 uses planets[0].
        return planets[ball-1];
    }
}
