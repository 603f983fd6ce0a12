// Stand-in for the Unity engine: the player itself. The example program and the tests drive the game through this
// class: they register scene and prefab builders, load a scene, feed input and step frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Player
    {
        static Vector3 s_mouse;
        static bool s_mouseDown;
        static readonly List<KeyCode> s_keys = new List<KeyCode>();

        /// <summary>Length of one frame in unscaled seconds (default 1/30).</summary>
        public static float FrameTime = 1f / 30f;

        /// <summary>Which field types auto-fill treats as engine/plugin component types (default: types of the
        /// UnityEngine assembly). GameObject and Transform fields are always filled.</summary>
        public static Func<Type, bool> IsPluginType { get => Engine.isPluginType; set => Engine.isPluginType = value; }

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool QuitRequested => Engine.quitRequested;

        /// <summary>Registers the builder that creates a scene's GameObjects. While it runs Awake/OnEnable wait; when it
        /// returns, null engine/plugin reference fields are auto-filled, then Awake+OnEnable run in hierarchy order.</summary>
        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;

        /// <summary>Registers a prefab for Resources.Load(path). It is built on first load, auto-filled and kept as an
        /// inactive template that never gets messages; Instantiate copies it.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) => Engine.prefabBuilders[path] = build;

        /// <summary>Loads a scene at once (to start): destroys the scene's objects (not DontDestroyOnLoad ones) and builds it.</summary>
        public static void LoadScene(string name) => Engine.LoadSceneNow(name);

        /// <summary>Runs one frame of FrameTime seconds: Start, FixedUpdate, triggers, Update, coroutines and Invoke,
        /// LateUpdate, end-of-frame coroutines, Destroy, a requested scene load; then time advances.</summary>
        public static void Step()
        {
            bool was = Input.s_button;
            Input.s_mouse = s_mouse;
            Input.s_button = s_mouseDown;
            Input.s_buttonDown = s_mouseDown && !was;
            Input.s_buttonUp = !s_mouseDown && was;
            Input.s_keyUp.Clear();
            Input.s_keyUp.UnionWith(Input.s_keyDown);
            Input.s_keyDown.Clear();
            Input.s_keyDown.UnionWith(s_keys);
            s_keys.Clear();
            Engine.Step(FrameTime);
        }

        /// <summary>Steps ceil(seconds / FrameTime) frames (unscaled time).</summary>
        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < n; i++) Step();
        }

        /// <summary>Sets the pointer (screen pixels) and whether button 0 is held, from the next frame on;
        /// Step derives GetMouseButtonDown/Up from the change.</summary>
        public static void SetMouse(Vector3 screenPos, bool down) { s_mouse = screenPos; s_mouseDown = down; }

        /// <summary>The key is down in the next frame and up in the frame after.</summary>
        public static void PressKey(KeyCode key) => s_keys.Add(key);

        /// <summary>Sends OnApplicationPause(paused) to every active, enabled MonoBehaviour (app sent to or back from background).</summary>
        public static void SendApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);

        /// <summary>Forgets every object (no messages), scene and prefab registrations, time, input, the quit flag and
        /// the cached PlayerPrefs (the file stays). IsPluginType and FrameTime are kept.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Time.s_time = Time.s_unscaledTime = 0f;
            Time.s_delta = Time.s_unscaledDelta = FrameTime;
            Time.s_scale = 1f;
            s_mouse = Vector3.zero; s_mouseDown = false; s_keys.Clear();
            Input.s_mouse = Vector3.zero; Input.s_button = Input.s_buttonDown = Input.s_buttonUp = false;
            Input.s_keyDown.Clear(); Input.s_keyUp.Clear();
            PlayerPrefs.ClearCache();
        }
    }
}
