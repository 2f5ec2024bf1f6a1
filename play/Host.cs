// The engine's part that Unity's player and a phone's screen would play: registers the three scenes,
// runs frames, turns typed commands into touches and prints what the screen holds.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs the game headless on top of the engine. Start resets the engine and prefs, registers three
/// scenes as builders of their root objects, and loads "preboot". Run and Frame advance the engine
/// in fixed 1/60-second steps and clear the one-frame input flags after each step. Execute parses a
/// typed command and routes it to Find, Press, Drag or Show, which all work on the static Input
/// fields and the engine's active roots. Press and Drag set those fields before running frames and
/// clear them afterwards, so game code sees a down, then held, then up sequence in order.
/// </summary>
public static class Host {
    /// <summary>
    /// Every frame advances game time by this fixed step. Run and Drag turn seconds into frames
    /// with it, so 0.5 seconds is 30 frames.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    /// <summary>A new start of the game: the scenes, the server (null: BootManager's Local path), "preboot".</summary>
    public static void Start(string serverUrl = null) {
        // Runs before the scene registrations below, so they are made on a freshly reset engine.
        Engine.Reset();
        PlayerPrefs.Reload();
        // With no URL given, requests go to this localhost prefix. The boot scene below uses the
        // same null test to pick Local, so the two settings agree.
        GameOps.apiURLPrefix = serverUrl ?? "http://localhost:9292/";
        Engine.RegisterScene("preboot", () => {
            new GameObject("PreBoot").AddComponent<PreBoot>();
            new GameObject("FPSCounter").AddComponent<FPSCounter>();   // keeps itself across scenes
        });
        Engine.RegisterScene("boot", () => {
            BootManager boot = new GameObject("BootManager").AddComponent<BootManager>();
            boot.server = serverUrl == null ? ServerName.Local : ServerName.Custom;
            boot.customServer = serverUrl;
            boot.version = "1.0";
        });
        Engine.RegisterScene("planet", () => {
            Camera world = new GameObject("Camera").AddComponent<Camera>();
            world.tag = "MainCamera";
            // SpriteGlow renders the attack targets' glow through it with its blur.
            world.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
            Camera ui = new GameObject("UICamera").AddComponent<Camera>();
            ui.orthographic = true;
            new GameObject("UIPerspectiveCamera").AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("UIRoot");
            new GameObject("GloryParticlesDestination");
            new GameObject("PlanetSceneLoader").AddComponent<PlanetSceneLoader>();
        });
        // Only preboot is built here. Boot and planet stay registered under their names for later
        // loads.
        Engine.LoadNow("preboot");
    }

    /// <summary>Runs frames for the given seconds of game time, in real time or as fast as they go.</summary>
    public static void Run(float seconds, bool realTime) {
        Stopwatch clock = Stopwatch.StartNew();
        // At least one frame always runs: 0.001 seconds rounds to 0 and is raised to 1 frame,
        // while 1 second gives 60 frames.
        for (int i = 0; i < Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)); i++) {
            Frame();
            if (realTime) {
                // How many milliseconds frame i+1's scheduled end is still ahead of the wall
                // clock. After 3 frames (50 ms due) with 40 ms elapsed, it sleeps 10 ms. When the
                // loop is behind, it does not sleep, so frames catch up.
                int ahead = (int)((i + 1) * FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }
    }

    static void Frame() {
        Engine.Frame(FrameTime);
        // Down, up and key presses last exactly one frame. MouseHeld is left alone here, so a
        // press stays held across the frames in between.
        Input.MouseDown = Input.MouseUp = false;
        Input.KeysDown.Clear();
    }

    /// <summary>Runs one typed command and returns what it prints.</summary>
    public static string Execute(string line, bool realTime) {
        // Splits only at the first space, so the argument keeps its own spaces for paths, held
        // seconds and typed text.
        string[] parts = line.Trim().Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0]) {
            case "": return "";
            // Seconds throws on text that is not a number, including an empty argument.
            case "wait": Run(Seconds(arg), realTime); return "";
            case "show": return Show();
            case "prefs": return string.Concat(PlayerPrefs.All().Select(p => p.Key + " = " + p.Value + "\n"));
            case "key":
                if (arg != "escape") return "unknown key: " + arg + "\n";
                Input.KeysDown.Add(KeyCode.Escape);
                // One frame lets game code see Escape, and Frame then clears KeysDown again.
                Frame();
                return "";
            case "tap": return Press(arg, 0, realTime);
            case "drag": {
                // All five numbers go through Seconds, so they are parsed with the invariant
                // culture.
                float[] v = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Seconds).ToArray();
                return v.Length != 5 ? "drag X1 Y1 X2 Y2 SECONDS\n" : Drag(new Vector3(v[0], v[1]), new Vector3(v[2], v[3]), v[4], realTime);
            }
            case "hold": {
                // The last space splits off the seconds, so the path itself may contain spaces.
                int space = arg.LastIndexOf(' ');
                return space < 0 ? "hold PATH SECONDS\n" : Press(arg.Substring(0, space), Seconds(arg.Substring(space + 1)), realTime);
            }
            case "type": {
                GameObject target = Find(arg, out string text);
                InputField field = target == null ? null : target.GetComponent<InputField>();
                if (field == null) return "no input field at " + arg + "\n";
                field.text = text;
                return "";
            }
            default: return "unknown command: " + parts[0] + "\n";
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any system locale.
    /// </summary>
    static float Seconds(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Joins names from the root down, as in Canvas/Panel/OK, with no leading slash.
    /// </summary>
    public static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    static IEnumerable<Transform> Active() {
        // A root that is not active in the hierarchy is left out together with all of its
        // children.
        return Engine.Roots().Where(r => r.activeInHierarchy).SelectMany(r => r.GetComponentsInChildren<Transform>());
    }

    /// <summary>The active object whose path ends with path (the last in scene order when several do; PATH#N: the Nth, from 1).</summary>
    public static GameObject Find(string path) {
        string[] parts = path.Split('#');
        // A slash is put before both sides so that only whole names match: "OK" matches Panel/OK
        // but not Panel/NotOK.
        IEnumerable<Transform> found = Active().Where(t => ("/" + PathOf(t)).EndsWith("/" + parts[0]));
        // N counts from 1, so #0 or an N past the number of matches gives null. A part after #
        // that is not a number falls back to the last match.
        return (parts.Length > 1 && int.TryParse(parts[1], out int n) ? found.ElementAtOrDefault(n - 1) : found.LastOrDefault())?.gameObject;
    }

    // For `type PATH TEXT`: the longest leading words that name an object; the rest is the text.
    static GameObject Find(string arg, out string text) {
        string[] words = arg.Split(' ');
        // Tries the longest prefix first. For "Form/Name Ann Lee" it tries all three words, then
        // two, then "Form/Name", which finds the field and leaves "Ann Lee" as the text.
        for (int n = words.Length; n > 0; n--) {
            GameObject go = Find(string.Join(" ", words.Take(n)));
            if (go != null) { text = string.Join(" ", words.Skip(n)); return go; }
        }
        text = "";
        return null;
    }

    static string Press(string path, float seconds, bool realTime) {
        GameObject target = Find(path);
        if (target == null) return "nothing active at " + path + "\n";
        // Objects with pointer handlers or a Graphic count as UI and keep the current mouse
        // position. Other objects move the mouse to their world position's screen point under the
        // main camera.
        bool ui = target.GetComponents<IEventSystemHandler>().Any() || target.GetComponents<Graphic>().Any();
        var data = new PointerEventData(EventSystem.current) { pointerPress = target };
        Camera cam = Camera.main;
        if (!ui && cam != null) Input.mousePosition = cam.WorldToScreenPoint(target.transform.position);
        Input.MouseDown = Input.MouseHeld = true;
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target);
        // Pointer handlers run first, then every MonoBehaviour on the target gets the matching
        // OnMouse message.
        Send<IPointerDownHandler>(target, h => h.OnPointerDown(data), "OnMouseDown");
        // Holds for at least one frame, so a tap with 0 seconds still has a frame between down and
        // up.
        Run(Mathf.Max(seconds, FrameTime), realTime);
        Input.MouseHeld = false;
        Input.MouseUp = true;
        Send<IPointerUpHandler>(target, h => h.OnPointerUp(data), "OnMouseUp");
        // The click is skipped when handling the release has deactivated the target.
        if (target.activeInHierarchy) Send<IPointerClickHandler>(target, h => h.OnPointerClick(data), "OnMouseUpAsButton");
        // One more frame lets code that polls MouseUp see it before Frame clears it.
        Frame();
        return "";
    }

    // A touch pressed at from (screen pixels), moved evenly to `to` over the seconds and released there.
    static string Drag(Vector3 from, Vector3 to, float seconds, bool realTime) {
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
        Input.MouseDown = Input.MouseHeld = true;
        // Gives frames+1 positions, from "from" at i=0 to exactly "to" at i=frames. For 0.05
        // seconds that is 3 frames and positions at 0, 1/3, 2/3 and 1.
        for (int i = 0; i <= frames; i++) {
            Input.mousePosition = Vector3.Lerp(from, to, (float)i / frames);
            // Each step runs one frame. MouseDown is cleared after the first, so only that frame
            // sees the press begin.
            Run(FrameTime, realTime);
        }
        Input.MouseHeld = false;
        Input.MouseUp = true;
        Frame();
        return "";
    }

    static void Send<T>(GameObject target, Action<T> handle, string message) {
        foreach (T h in target.GetComponents<T>()) {
            // A throwing handler is logged, and the remaining handlers and the message still run.
            try { handle(h); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
        foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>()) Engine.Call(mb, message);
    }

    /// <summary>Every active object carrying text (path = text), then the active buttons and toggles.</summary>
    public static string Show() {
        var sb = new StringBuilder();
        var controls = new StringBuilder();
        foreach (Transform t in Active()) {
            foreach (Component c in t.GetComponents<Component>()) {
                // Disabled behaviours are skipped; components that are not a Behaviour are always
                // looked at.
                if (c is Behaviour b && !b.enabled) continue;
                string text = c is Text ui ? ui.text : c is TMPro.TMP_Text tmp ? tmp.text : c is InputField f ? f.text : null;
                // Newlines are written as \n, so each text stays on one output line.
                if (!string.IsNullOrEmpty(text)) sb.Append(PathOf(t)).Append(" = ").Append(text.Replace("\n", "\\n")).Append('\n');
                if (c is Toggle tg) controls.Append("[toggle ").Append(tg.isOn ? "on" : "off").Append(tg.IsInteractable() ? "" : ", not interactable").Append("] ").Append(PathOf(t)).Append('\n');
                else if (c is Button bt) controls.Append("[button").Append(bt.IsInteractable() ? "" : ", not interactable").Append("] ").Append(PathOf(t)).Append('\n');
            }
        }
        // All texts come first, then all the controls, each group in scene order.
        return sb.Append(controls).ToString();
    }
}
