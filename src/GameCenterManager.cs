/*
 * Signs in to Google Play Games through Unity's Social API and reports scores and achievements or
 * opens the platform UIs. Init activates the platform, starts authentication and then waits as a
 * coroutine until the callback has answered. The shared static loginSuccessful flag is set only in
 * that callback, so every report or UI call does nothing until Init has run and the sign-in has
 * succeeded. A failed sign-in leaves the flag false, and later calls are then silently skipped.
 */
using UnityEngine;
using System.Collections;

public class GameCenterManager {
	static bool loginSuccessful = false;

	/// <summary>
	/// Init sets this to false and the authentication callback sets it back to true; the wait in
	/// Init polls it.
	/// </summary>
	static bool initDone = true;

	public GameCenterManager() {
	}


	public static IEnumerator Init()
	{
		Debug.Log ("GameCenterManager: Init Android");
		initDone = false;

		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
        GooglePlayGames.OurUtils.Logger.WarningLogEnabled = false;

		GooglePlayGames.PlayGamesPlatform.Activate();
		Social.localUser.Authenticate((bool success) => {
			if (success) {
				loginSuccessful=true;
				Debug.Log ("GameCenterManager: Login Successful");
			}
			else {
				Debug.Log ("GameCenterManager: Failed to authenticate");
			}
			initDone = true;
		});
		// The coroutine resumes only after the callback has run, whatever the result, and then
		// waits two more seconds before it completes.
		yield return new WaitWhile(() => initDone == false);
		yield return new WaitForSeconds(2.0f);
	}

	/// <summary>
	/// Without a login the score is dropped, not queued for later.
	/// </summary>
	public static void SaveScore(string board, int score) {
        if (loginSuccessful) {
			Debug.Log ("saving board score " + board);
            Social.ReportScore(score, board, (bool success) => {
                if (success) {
					Debug.Log("GameCenterManager: submit score progress ok");
                }
                else {
					Debug.Log("GameCenterManager: submit score error");
                }
            });
        }
    }

	public static void SaveAchievement(string achievement) {
		Debug.Log ("GameCenterManager: submit achievement " + achievement);
        if (loginSuccessful) {
            // The progress value is a percentage, so 100 reports the achievement as fully
            // complete.
            Social.ReportProgress(achievement, 100.0, (bool success) => {
                if (success) {
						Debug.Log ("GameCenterManager: submit achievement " + achievement + " ok");
                	}
                else {
						Debug.Log ("GameCenterManager: submit achievement " + achievement + " error");
                }
            });
        }
    }

	public static void Reset() {
	}

	public static void Show() {
		Debug.Log ("GameCenterManager: show Achievements");
        if (loginSuccessful) {
            Social.ShowLeaderboardUI();
        }
	}

	public static void ShowLeaderboard() {
        if (loginSuccessful) {
            Social.ShowLeaderboardUI();
        }
	}

	public static void ShowAchievements() {
        if (loginSuccessful) {
            Social.ShowAchievementsUI();
        }
	}
}
