/*
 * Plays one-shot sounds through the AudioSource on the same object, each only when sound is
 * enabled in storage. PlayWin uses the first world's clip for world 1 and the planets clip for any
 * other world.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public AudioClip UIPanelTouch = null;

    public AudioClip[] Win;
    
    private AudioSource audioSource;
        
    void Start() {
        audioSource = GetComponent<AudioSource>();
    }

    public void PlayUIPanelTouch() {
        if (GameState.instance.storage.soundEnabled) {
            audioSource.PlayOneShot(UIPanelTouch);
        }
    }

    public void PlayWin(int world) {
        if (GameState.instance.storage.soundEnabled) {
            if (world == 1) {
                audioSource.PlayOneShot(GameWorldObjects.instance.firstWin);
            }
            else {
                audioSource.PlayOneShot(GameWorldObjects.instance.planetsWin);
            }
        }
    }
}
