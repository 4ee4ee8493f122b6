// Stand-in for the game engine's host values (UnityEngine): time, screen, application, input, camera, log and device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime = 1f / 60;
        public static float fixedDeltaTime = 1f / 60;
        public static int frameCount;
    }

    public enum SleepTimeout
    {
        NeverSleep = -1
    }

    public static class Screen
    {
        public static int width = 750;
        public static int height = 1334;
        public static SleepTimeout sleepTimeout;
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        IPhonePlayer,
        Android
    }

    public enum SystemLanguage
    {
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        English,
        French,
        German,
        Italian,
        Japanese,
        Korean,
        Portuguese,
        Russian,
        Spanish
    }

    public static class Application
    {
        private static string dataPath;
        public static string identifier = "";
        public static string version = "1.0";
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static int targetFrameRate;

        public static string persistentDataPath
        {
            get { return dataPath; }
            set
            {
                dataPath = value;
                Directory.CreateDirectory(value);
            }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToString("N"); }
        }

        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string deviceModel { get { return "stand-in"; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize)
        {
            Debug.Log("CaptureScreenshot " + filename);
        }
    }

    public enum TouchPhase
    {
        Began,
        Stationary
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum KeyCode
    {
        Space = 32
    }

    public static class Input
    {
        private static readonly List<Touch> touches = new List<Touch>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static int touchCount { get { return touches.Count; } }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>Holds a touch at each screen point until the next call; none lifts every finger.</summary>
        public static void SetTouches(params Vector2[] positions)
        {
            touches.Clear();
            foreach (var position in positions)
            {
                touches.Add(new Touch { position = position, phase = TouchPhase.Began });
            }
        }

        /// <summary>GetKeyDown answers true for the key during the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        internal static void NextFrame()
        {
            keysDown.Clear();
            for (var i = 0; i < touches.Count; i++)
            {
                var t = touches[i];
                t.phase = TouchPhase.Stationary;
                touches[i] = t;
            }
        }

        internal static void Reset()
        {
            touches.Clear();
            keysDown.Clear();
        }
    }

    public class Camera : Behaviour
    {
        private static Camera current;
        public float orthographicSize = 6.67f;

        public static Camera main
        {
            get
            {
                if (current == null)
                {
                    current = Engine.All().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>())
                        .FirstOrDefault(c => c != null);
                }
                return current;
            }
        }

        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

        float UnitsPerPixel { get { return orthographicSize * 2 / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * UnitsPerPixel,
                p.y + (position.y - Screen.height / 2f) * UnitsPerPixel, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - p.x) / UnitsPerPixel,
                Screen.height / 2f + (position.y - p.y) / UnitsPerPixel, position.z);
        }
    }
}
