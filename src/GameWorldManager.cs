/*
 * Decides whether world 2 is unlocked and tracks which worlds the player has opened. Together
 * these drive a notification that shows while world 2 is unlocked but not yet played. The unlock
 * holds once world 1's configured unlock ball has a level above zero. Opened flags live in
 * storage, are extended as needed and are saved at once.
 */
using UnityEngine;
using System;

public class GameWorldManager {
	const int WORLD_FIRST = 1;
	const int WORLD_PLANETS = 2;

	/// <summary>
	/// Indexed by world number; only the world 2 entry is ever rewritten.
	/// </summary>
	static bool[] isUnlocked = new bool[]{false, true, false, false};

	public static bool IsUnlocked(int world) {
		return isUnlocked[world];
	}

	public static void UpdateUnlocked(bool initRun = false) {
		GameWorld gw = new GameWorld(WORLD_FIRST);
		
		bool unlocked = gw.BallLevel(gw.Settings().world2_unlock_ball) > 0;

		// A message is shown only when the unlock state changes outside the initial run, so a
		// first check at startup stays silent.
		if ((!initRun) && (isUnlocked[WORLD_PLANETS] != unlocked)) {
			Messages.instance.AddColoredMessage(GameSettings.instance.GetMessage("world_unlocked"), "ffffff");
		}
		
		isUnlocked[WORLD_PLANETS] = unlocked;

		UpdateUI();
	}
	
	public static void UpdateUI() {
		// The notification disappears once world 2 is opened, through UpdatePlayed, or if it stops
		// being unlocked.
		GameState.instance.uiWorldNotification.SetActive(isUnlocked[WORLD_PLANETS] && (!IsPlayed(WORLD_PLANETS)));
	}

	static bool IsPlayed(int world) {
		// World numbers past the stored array count as not yet played.
		if (GameState.instance.storage.worlds_opened.Length > world) {
			if (GameState.instance.storage.worlds_opened[world]) {
				return true;
			}
		}
		return false;
	}
	public static void UpdatePlayed(int world) {
		if (IsPlayed(world)) {
			return;
		}

		if (world == WORLD_PLANETS) {
			GameCenterManager.SaveAchievement("ACHIEVEMENT_WORLD2_OPENED_ID");
		}

		// The array grows to hold this index when it must; the flag is then written and saved.
		if (GameState.instance.storage.worlds_opened.Length <= world) {

			Array.Resize(ref GameState.instance.storage.worlds_opened, world + 1);
		}
		GameState.instance.storage.worlds_opened[world] = true;
		GameState.instance.storage.Save();

		UpdateUI();
	}
}
