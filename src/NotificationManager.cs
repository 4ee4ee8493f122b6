/*
 * Notification hooks: ClearNotifications does nothing and the Start coroutine ends at once.
 */
using System.Collections;
using UnityEngine;

public class NotificationManager {
	static bool tokenSent = false;

	public NotificationManager() {
		
	}

	public static void ClearNotifications() {
	}

	public static IEnumerator Start()
	{
		yield break;
	}
}
