// Stand-in for the Unity engine: Time, Input, Screen, Camera, Cursor, Debug, SystemInfo and the immediate GUI (its labels are kept, not drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_time, s_unscaledTime, s_delta = 1f / 30f, s_unscaledDelta = 1f / 30f, s_scale = 1f;
        public static float deltaTime => s_delta;
        public static float time => s_time;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDelta;
        public static float realtimeSinceStartup => s_unscaledTime;   // simulated clock: frames stepped so far
        public static float timeScale { get => s_scale; set => s_scale = value; }
    }

    public enum KeyCode { Escape = 27, Space = 32 }

    public static class Input
    {
        internal static Vector3 s_mouse;
        internal static bool s_button, s_buttonDown, s_buttonUp;
        internal static readonly HashSet<KeyCode> s_keyDown = new HashSet<KeyCode>(), s_keyUp = new HashSet<KeyCode>();
        public static Vector3 mousePosition => s_mouse;
        /// <summary>
        /// Buttons other than 0 always read false here, unlike Unity, which reports every mouse
        /// button.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_button;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_buttonDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_buttonUp;
        public static bool GetKeyDown(KeyCode key) => s_keyDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_keyUp.Contains(key);
        /// <summary>
        /// s_keyDown holds only keys pressed this frame, so a key counts for anyKey just in the
        /// frame it goes down, unlike Unity, where anyKey stays true while a key is held.
        /// </summary>
        public static bool anyKey => s_keyDown.Count > 0 || s_button;
        public static bool anyKeyDown => s_keyDown.Count > 0 || s_buttonDown;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 720x1280 and dpi at 320, whatever display is in use.
        /// </summary>
        internal static int s_width = 720, s_height = 1280;
        public static int width => s_width;
        public static int height => s_height;
        public static float dpi => 320f;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Cursor { public static bool visible { get; set; } = true; }

    public class Camera : Behaviour
    {
        // Half the view height in world units (orthographic); 1 like NGUI's UI camera.
        [SerializeField] float m_orthographicSize = 1f;
        const float NearClip = 0.3f;

        // The first active camera named "MainCamera" or "Main Camera", else the first active camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Engine.objects)
                {
                    if (!go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.m_name == "MainCamera" || go.m_name == "Main Camera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * m_orthographicSize * aspect,
                                    (position.y / Screen.height * 2f - 1f) * m_orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClip));
            return new Ray(origin, transform.rotation * new Vector3(0, 0, 1));
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in device";
        public static string operatingSystem => "Android OS (stand-in)";
        public static int systemMemorySize => 2048;
    }

    public enum TextAnchor { UpperLeft = 0 }

    public class GUIStyleState { public Color textColor { get; set; } }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>The labels drawn by OnGUI this frame (nothing is rendered; the player prints them).</summary>
        public static readonly System.Collections.Generic.List<string> labels = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The position and style are ignored; only the text is stored.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
    }
}
