/*
 * Sends light or medium haptic feedback through TapticPlugin, only while vibration is enabled in
 * storage.
 */
using UnityEngine;

public class VibrationManager {
    public VibrationManager() {
    }

	public static void LightFeedback() {
        if (GameState.instance.storage.vibroEnabled) {
            TapticPlugin.LightFeedback();
        }
	}

    public static void MediumFeedback() {
        if (GameState.instance.storage.vibroEnabled) {
            TapticPlugin.MediumFeedback();
        }
	}
}
