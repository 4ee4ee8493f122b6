/*
 * Builds analytics events stamped with device, app version and current world state, and queues
 * them in a shared static list. BackgroundTask, run as a coroutine, wakes each second, adds a ping
 * every 30 seconds, serializes each queued event as one JSON line, clears the list and posts the
 * batch to the endpoint, logging when the reply text is not "ok".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class GameEvent
{
    /// <summary>
    /// Shared counter, so each constructed event takes the next id, starting at 1.
    /// </summary>
    private static ulong _id = 1;
    public ulong id;
    public string client_time;
    public string device_id;
    public string device_os;
    public string device_name;
    public string version;
    public string eventName;
    public int world;
    public int level;
    public int ball;
    public string score = "0";
    public string goal = "0";

    public GameEvent(string name)
    {
        id = _id++;
        eventName = name;
        client_time = DateTime.Now.ToString(GameConstants.timeFormat);
        device_id = SystemInfo.deviceUniqueIdentifier;
        device_os = SystemInfo.operatingSystem;
        device_name = SystemInfo.deviceModel;
        version = Application.version;

        // Without a current world, world and level stay 0 and score stays "0".
        if(GameState.instance.world != null)
        {
            world = GameState.instance.world.id;
            score = GameState.instance.world.Score().ToString();
            level = GameState.instance.world.Level();
        }
    }

    // SHORTCUTS

    public static void DefaultCommit(string name)
    {
        GameEvent ev = new GameEvent(name);
        ev.Commit();
    }

    public void Commit()
    {
        GameEventsPool.Add(this);
    }

    private static float lastPing;

    public static IEnumerator BackgroundTask(string endpoint)
    {
        while(true)
        {
            yield return new WaitForSeconds(1);

            // lastPing starts at 0, so the first ping is sent once Time.time reaches 30 seconds.
            if(Time.time - lastPing >= 30)
            {
                GameEvent.DefaultCommit("ping");
                lastPing = Time.time;
            }

            if(GameEventsPool.pool.Count == 0)
                continue;

            Debug.Log("Sending events to " + endpoint);
            string data = string.Empty;

            foreach(GameEvent ev in GameEventsPool.pool)
            {
                data += JsonUtility.ToJson(ev) + "\n";
            }

            // The list is cleared before the post, so a failed send does not requeue the batch.
            GameEventsPool.pool.Clear();
            if(data == string.Empty)
            {
                Debug.Log("Empty events buffer");
                continue;
            }

            var www = new WWW(endpoint, Encoding.UTF8.GetBytes(data));
            yield return www;

            if(www.text != "ok")
            {
                Debug.Log("Bad response from analytics backend");
            }
            www.Dispose();
        }
    }
}

public class GameEventsPool
{
    public static List<GameEvent> pool = new List<GameEvent>();
    public static void Add(GameEvent ev)
    {
        pool.Add(ev);
    }
}
