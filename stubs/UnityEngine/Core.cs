// Stand-in for Unity's small engine services: Time, Debug and the log event, Application,
// PlayerPrefs (kept in a file in the working directory), Screen, Input (set by the host),
// SceneManager, yield instructions, attributes, and the platform calls, which only log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
    public static class Time {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float sceneStart;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns deltaTime unchanged, whereas Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return time - sceneStart; } }
        /// <summary>
        /// Time moves only when the host calls Engine.Frame, by a step the host chooses. Unity
        /// instead measures each frame's real duration. deltaTime is that step times timeScale, and
        /// time adds up those scaled steps.
        /// </summary>
        internal static void Advance(float dt) {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void SceneLoaded() { sceneStart = time; }
        internal static void Reset() { time = deltaTime = unscaledDeltaTime = sceneStart = 0; timeScale = 1; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug {
        /// <summary>
        /// This is always true here, whereas Unity gives false in a release player.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static void Write(LogType type, object message, string stackTrace = null) {
            string text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine("[" + type + "] " + text.Replace("\n", " | ") + (type == LogType.Exception ? " | " + stackTrace.Replace(Environment.NewLine, " | ") : ""));
            Application.Raise(text, stackTrace ?? Environment.StackTrace, type);
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public static event LogCallback logMessageReceived;
        static bool raising;
        internal static void Raise(string text, string stackTrace, LogType type) {
            if (raising) return;   // a handler's own logs are not fed back to it
            raising = true;
            try { logMessageReceived?.Invoke(text, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("[Exception] in log handler: " + e); }
            finally { raising = false; }
        }
        static Application() { Engine.Resetting += () => { platform = RuntimePlatform.LinuxPlayer; }; }
        /// <summary>This machine's player; a test may set the web build's (WebGLPlayer) after the start.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// This is always true here, whereas Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isWebPlayer { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string absoluteURL { get { return ""; } }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        public static void ExternalCall(string functionName, params object[] args) { Debug.Log("Application.ExternalCall " + functionName); }
        public static void ExternalEval(string script) { Debug.Log("Application.ExternalEval " + script); }
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback) { return false; }
    }

    /// <summary>
    /// Each write rewrites the whole file at once, and that covers a set, a key that was removed,
    /// and DeleteAll. Unity keeps such changes in memory until Save is called or the app quits
    /// normally.
    /// </summary>
    public static class PlayerPrefs {
        static Dictionary<string, JsonElement> values;
        /// <summary>The file that keeps the prefs; the host may point it elsewhere before the first use.</summary>
        public static string FilePath = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values {
            get {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        /// <summary>Forgets what was read, so the next use reads the file again (a new start).</summary>
        public static void Reload() { values = null; }
        public static IEnumerable<KeyValuePair<string, string>> All() { return Values.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString())); }

        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Screen {
        /// <summary>
        /// These can be set so that the host can change the size, whereas Unity's Screen.width and
        /// Screen.height are read-only.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        /// <summary>
        /// The dpi is always 320, so Touch's DragThreshold works out to 16 pixels. Unity reports
        /// the device's own dpi instead, or 0 when it is unknown.
        /// </summary>
        public static float dpi { get { return 320; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    /// <summary>Input as the host sets it from typed commands (a touch is the left mouse button).</summary>
    public static class Input {
        /// <summary>
        /// The host sets the position and the button flags directly. In Unity, mousePosition is
        /// read-only and the buttons come from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static bool MouseHeld, MouseDown, MouseUp;
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static bool GetMouseButton(int button) { return button == 0 && MouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && MouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && MouseUp; }
        public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
    }

    public static class SystemInfo {
        public static string deviceModel { get { return "stand-in"; } }
        public static int systemMemorySize { get { return 4096; } }
    }

    public static class Caching {
        public static int expirationDelay { get; set; }
    }

    public static class LayerMask {
        static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "UIPerspective", "Glow" };
        public static int NameToLayer(string name) { int i = layers.IndexOf(name); return i; }
    }

    public class AndroidJavaObject : IDisposable {
        public AndroidJavaObject(string className, params object[] args) { throw new Exception("AndroidJavaObject: not on Android (" + className + ")"); }
        public T Call<T>(string method, params object[] args) { throw new Exception("AndroidJavaObject: not on Android"); }
        public T GetStatic<T>(string field) { throw new Exception("AndroidJavaObject: not on Android"); }
        public T CallStatic<T>(string method, params object[] args) { throw new Exception("AndroidJavaObject: not on Android"); }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : System.Collections.IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public string name { get; internal set; }
    }
    public static class SceneManager {
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveScene }; }
    }
}
