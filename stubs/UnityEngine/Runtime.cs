// Stand-in for the Unity engine (not Unity itself): scenes, time, logging, the application, Resources and input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Provides scenes, time, logging, the application, Resources, screen size and input as static
    /// state that the host feeds, with scene loads queued for the next frame.
    /// </summary>
    public struct Scene
    {
        readonly string _name;
        internal Scene(string name) { _name = name; }
        public string name { get { return _name; } }
    }

    public enum LoadSceneMode { Single, Additive }

    /// <summary>Scenes are those that the host registered; a load happens at the next frame.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() { return Engine.activeScene; }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            if (sceneName == null || !Engine.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                operation.isDoneField = true;
                return operation;
            }
            Engine.sceneLoads.Add((sceneName, mode, operation));
            return operation;
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    public static class Time
    {
        /// <summary>
        /// The clock starts when Time is first used, so realtimeSinceStartup counts from then, not
        /// from program start as in Unity.
        /// </summary>
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type + ": " + text);
            Application.Raise(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static bool runInBackground { get; set; }

        internal static void Raise(string text, LogType type)
        {
            logMessageReceived?.Invoke(text, Environment.StackTrace, type);
        }

        /// <summary>
        /// Only sends OnApplicationQuit; unlike Unity, the program keeps running.
        /// </summary>
        public static void Quit()
        {
            foreach (var behaviour in Engine.LiveBehaviours())
                Engine.Call(behaviour, "OnApplicationQuit");
        }

        public static void LoadLevel(string name) { SceneManager.LoadScene(name, LoadSceneMode.Single); }
        public static AsyncOperation LoadLevelAsync(string name) { return SceneManager.LoadSceneAsync(name, LoadSceneMode.Single); }
        public static void LoadLevelAdditive(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive); }
    }

    /// <summary>Assets that the host added, else a .png from the Resources folder beside the running program.</summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out var asset) && type.IsInstanceOfType(asset))
                return asset;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!File.Exists(file))
                return null;
            var texture = Texture2D.FromPng(File.ReadAllBytes(file));
            texture.name = Path.GetFileName(path);
            if (type == typeof(Sprite))
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
            return type.IsInstanceOfType(texture) ? texture : null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size here, while Unity reports the real screen or window.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input that the host sets: the mouse position at once, button releases and touches for the next frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<int> nextButtonsUp = new HashSet<int>();
        internal static int nextTouchCount;
        internal static TouchPhase nextTouchPhase;
        static readonly HashSet<int> _buttonsUp = new HashSet<int>();
        static TouchPhase _touchPhase;

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount { get; private set; }
        public static bool GetMouseButtonUp(int button) { return _buttonsUp.Contains(button); }

        /// <summary>Every touch of the frame is in the phase that the host set.</summary>
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount) throw new ArgumentException("Index out of bounds.");
            return new Touch { phase = _touchPhase };
        }

        internal static void BeginFrame()
        {
            _buttonsUp.UnionWith(nextButtonsUp);
            nextButtonsUp.Clear();
            touchCount = nextTouchCount;
            _touchPhase = nextTouchPhase;
            nextTouchCount = 0;
        }

        internal static void EndFrame()
        {
            _buttonsUp.Clear();
            touchCount = 0;
        }
    }
}
