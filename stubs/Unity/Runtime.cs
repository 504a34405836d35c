// Stand-in for Unity (headless): Debug, Time, Application, Input, Cursor, AudioListener, PlayerPrefs,
// Resources, yield instructions, AsyncOperation, Gizmos and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception)
        {
            string where = exception.StackTrace?.Split('\n')[0].Trim();
            LogError($"{exception.GetType().Name}: {exception.Message}" + (string.IsNullOrEmpty(where) ? "" : " " + where));
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition, object message = null) { if (!condition) LogError("Assertion failed" + (message == null ? "" : ": " + message)); }
    }

    public static class Time
    {
        public static float time => Engine.time;
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// The unscaled values here are the same as time and deltaTime, unlike Unity, where they
        /// ignore timeScale.
        /// </summary>
        public static float unscaledTime => Engine.time;
        public static float unscaledDeltaTime => deltaTime;
        /// <summary>
        /// Not reset when a scene loads, and not real time either, unlike Unity: timeSinceLevelLoad
        /// counts from the last load and realtimeSinceStartup is wall-clock time.
        /// </summary>
        public static float timeSinceLevelLoad => Engine.time;
        public static float realtimeSinceStartup => Engine.time;
        public static int frameCount => Engine.frameCount;
        public static float timeScale { get; set; } = 1f;
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        /// <summary>Set by the host: the build's version string.</summary>
        public static string version { get; set; } = "1.0";
        /// <summary>Set by the host: a Windows player by default, Android for the mobile paths.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isMobilePlatform { get; set; }
        /// <summary>False in the host, true under the tests (Unity's test runner plays in the editor).</summary>
        public static bool isEditor { get; set; }
        public static bool isPlaying => true;
        public static string productName { get; set; } = "EvdaVo";
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-headless");
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Sends OnApplicationQuit and asks the host to end its loop; ignored in the editor.</summary>
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (isEditor || HeadlessHost.QuitRequested) return;
            Engine.SendToAll("OnApplicationQuit");
            HeadlessHost.QuitRequested = true;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly object gate = new object();
        static HashSet<KeyCode> queuedPress = new HashSet<KeyCode>(), queuedHold = new HashSet<KeyCode>(), queuedRelease = new HashSet<KeyCode>();
        static HashSet<string> queuedTouch = new HashSet<string>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), lastPressed = new HashSet<KeyCode>();
        static HashSet<string> touches = new HashSet<string>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKeyDown => down.Count > 0;
        public static bool anyKey => held.Count > 0 || pressed.Count > 0;
        /// <summary>
        /// Always 0, whatever the name, unlike Unity, which reads the configured axis and throws
        /// ArgumentException for a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;

        internal static void Press(KeyCode k) { lock (gate) queuedPress.Add(k); }
        internal static void Hold(KeyCode k) { lock (gate) queuedHold.Add(k); }
        internal static void Release(KeyCode k) { lock (gate) queuedRelease.Add(k); }
        internal static void Touch(string button) { lock (gate) queuedTouch.Add(button); }
        internal static bool TouchDown(string button) => touches.Contains(button);

        /// <summary>Queued input becomes this frame's: a press is down for exactly this frame.</summary>
        internal static void BeginFrame()
        {
            lock (gate)
            {
                down = new HashSet<KeyCode>(queuedPress); up = new HashSet<KeyCode>();
                foreach (var k in queuedHold) if (held.Add(k)) down.Add(k);
                foreach (var k in queuedRelease) if (held.Remove(k)) up.Add(k);
                // A key that was only pressed, not held, reports up one frame later: Press(k)
                // gives GetKeyDown and GetKey in frame n, then GetKeyUp in frame n+1.
                foreach (var k in lastPressed) if (!held.Contains(k)) up.Add(k);
                lastPressed = pressed = new HashSet<KeyCode>(queuedPress);
                touches = queuedTouch;
                queuedPress = new HashSet<KeyCode>(); queuedHold = new HashSet<KeyCode>(); queuedRelease = new HashSet<KeyCode>(); queuedTouch = new HashSet<string>();
            }
        }

        internal static void ResetAll()
        {
            lock (gate) { queuedPress.Clear(); queuedHold.Clear(); queuedRelease.Clear(); queuedTouch.Clear(); }
            held.Clear(); down.Clear(); up.Clear(); pressed.Clear(); lastPressed.Clear(); touches.Clear();
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this process's memory and Save does nothing, unlike Unity, which
        /// stores them on disk across sessions.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        public static void Save() { }
    }

    public static class Resources
    {
        /// <summary>Nothing to unload headless: completes at the next frame.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            Engine.CompleteNextFrame(op);
            return op;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Yieldable while keepWaiting is true (an IEnumerator: the coroutine runner asks it each frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitStart;
        internal int waitFrame;
        internal bool done;
    }

    /// <summary>A yieldable operation; completed is raised once when done, and at once for a subscriber that comes later.</summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> _completed;
        public bool isDone { get; private set; }
        /// <summary>
        /// Only ever 0 or 1, unlike Unity, which reports intermediate progress while the operation
        /// runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) Engine.OnLoop(() => value(this)); else _completed += value; }
            remove { _completed -= value; }
        }
        /// <summary>Marks the operation done and raises completed (for stand-ins that run operations).</summary>
        protected internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            var handlers = _completed;
            _completed = null;
            if (handlers != null) Engine.OnLoop(() => handlers(this));
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    /// <summary>
    /// The required type is discarded, so AddComponent adds nothing extra, unlike Unity, which adds
    /// the required component automatically.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
}
