// Stand-in for Unity's engine (UnityEngine): time, input, the log, the screen and the application.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    /// <summary>
    /// Engine state that EngineHost drives: each Step advances Time, flags fixed steps, reads keys
    /// into Input and clears its per-frame key sets, and Debug echoes each message to the console
    /// and to logMessageReceived.
    /// </summary>
    public static class Time {
        static float frameDelta;
        internal static bool inFixedStep;

        /// <summary>
        /// Inside FixedUpdate this keeps the frame's time, unlike Unity, which gives fixedTime
        /// there.
        /// </summary>
        public static float time { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get { return EngineHost.FrameCount; } }

        public static float deltaTime {
            get { return inFixedStep ? fixedDeltaTime : frameDelta; }
        }

        internal static void BeginFrame(float dt) {
            frameDelta = dt;
            time += dt;
        }

        internal static void Reset() {
            time = 0;
            fixedTime = 0;
            frameDelta = 0;
            timeScale = 1f;
        }
    }

    public enum KeyCode {
        None, Backspace, Tab, Return, Escape, Space,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public TouchPhase phase;
        public Vector2 deltaPosition;
        public Vector2 position;
    }

    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        /// <summary>
        /// This stub has no pointer input: the mouse stays at zero, no button is down and there are
        /// no touches, so GetTouch throws for every index; only keys set through EngineHost.Key are
        /// read.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index) {
            throw new ArgumentException("Index out of bounds.");
        }

        public static bool GetMouseButton(int button) { return false; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

        internal static void Set(KeyCode key, bool down) {
            if (down && held.Add(key)) pressed.Add(key);
            if (!down && held.Remove(key)) released.Add(key);
        }

        internal static void EndFrame() {
            pressed.Clear();
            released.Clear();
        }

        internal static void Reset() {
            held.Clear();
            EndFrame();
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }

        static void Write(object message, LogType type) {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Logged(text, type);
        }
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer, IPhonePlayer, Android }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Screen {
        public static int width = 1920;
        public static int height = 1080;

        /// <summary>
        /// The fullscreen argument is ignored here.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        // The player runs on the desktop, online, unless told otherwise: the setting MAKINGTRACKS_PLATFORM
        // names the platform it starts as (a RuntimePlatform name, e.g. Android).
        public static RuntimePlatform platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform),
            Environment.GetEnvironmentVariable("MAKINGTRACKS_PLATFORM") ?? "LinuxPlayer", true);
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate = -1;
        public static string version = "1.4.16";

        // The setting MAKINGTRACKS_DATA names the folder; by default it is per user.
        public static string persistentDataPath {
            get {
                string path = Environment.GetEnvironmentVariable("MAKINGTRACKS_DATA");
                if (string.IsNullOrEmpty(path)) {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MakingTracks");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isMobilePlatform {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }

        internal static void Logged(string text, LogType type) {
            // The stack trace is always empty here, unlike Unity, which passes one.
            if (logMessageReceived != null) logMessageReceived(text, string.Empty, type);
        }

        [Obsolete]
        public static void LoadLevel(int index) {
            SceneManagement.SceneManager.LoadScene(index);
        }

        public static void Quit() {
            Debug.Log("Application.Quit");
        }

        public static void OpenURL(string url) {
            Debug.Log("Application.OpenURL: " + url);
        }

        // Rendering draws nothing: the screenshot is a blank PNG of the screen's size, written after the frame
        // as the player does, not inside the call.
        [Obsolete]
        public static void CaptureScreenshot(string filename) {
            var tex = new Texture2D(Screen.width, Screen.height);
            string path = Path.Combine(persistentDataPath, filename);
            EngineHost.Post(() => File.WriteAllBytes(path, tex.EncodeToPNG()));
        }
    }
}
