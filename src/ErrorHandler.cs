/*
 * Collects debug context and reports logged errors and exceptions through GameOpsUtils. It listens
 * to Unity's log callback and limits each kind to one report per 5 seconds. For an exception it
 * also shows a message whose button reboots the app. Each report carries errorDebugInfo, counter
 * values, screen and timing data, and the ten most recent clicked UI paths, which Update records
 * from the EventSystem selection. Init must run before IncrementCounter, because Init creates the
 * counter entries.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

public class ErrorHandler : Singleton<ErrorHandler> {
	private EventSystem eventSystem;
	private GameObject currentSelectedGameObject;
	/// <summary>
	/// Both times start far in the past so the first error and the first exception are always
	/// reported.
	/// </summary>
	private float lastExceptionTime = -1000;
	private float lastErrorTime = -1000;
	
	/// <summary>
	/// Context that other code, such as BootManager, sets; it is copied into every report and
	/// cleared by Init.
	/// </summary>
	public Dictionary<string, object> errorDebugInfo = new Dictionary<string, object>();
	
	private Dictionary<DebugInfoCounter, int> debugInfoCounters = new Dictionary<DebugInfoCounter, int>();

	private List<string> lastButtonsClicked = new List<string>();
	/// <summary>
	/// Object names that are left out of click paths.
	/// </summary>
	private List<string> transformPathBlacklist = new List<string>() {
		"UICamera",
		"UIRoot",
		"Canvas",
		"Scroll View",
		"Viewport",
		"Content"
	};

	void Awake() {
		Application.logMessageReceived += HandleLog;
	}

	/// <summary>
	/// Resets all per-session state. Every DebugInfoCounter value gets an entry of 0, which
	/// IncrementCounter depends on, because += through the indexer throws for a missing key.
	/// </summary>
	public void Init() {
		eventSystem = FindObjectOfType<EventSystem>();
		currentSelectedGameObject = null;

		debugInfoCounters.Clear();		
		errorDebugInfo.Clear();
		lastButtonsClicked.Clear();

		foreach (DebugInfoCounter counter in System.Enum.GetValues(typeof(DebugInfoCounter))) {
			debugInfoCounters[counter] = 0;
		}
	}

	/// <summary>
	/// Static so it can serve as the log callback; it forwards to the singleton instance.
	/// </summary>
	public static void HandleLog(string logString, string stackTrace, LogType type) {
		Singleton<ErrorHandler>.Instance.HandleLogImpl(logString, stackTrace, type);
	}

	private void HandleLogImpl(string logString, string stackTrace, LogType type) {
		// The app is flagged to wait for a reboot, and the message's OK button triggers it.
		if (type == LogType.Exception && Time.time - lastExceptionTime > 5) {
			lastExceptionTime = Time.time;

			GameOpsUtils.ReportEvent("error", PrepareDict("exception", logString, stackTrace));

			Singleton<AppStateManager>.Instance.WaitForReboot();
			Message.Display("error", "whoops_restart_requierd", "ok")
				.AddOnMainBtnClick(Singleton<AppStateManager>.Instance.Reboot);
		}
		
		if (type == LogType.Error && Time.time - lastErrorTime > 5) {
			lastErrorTime = Time.time;

			GameOpsUtils.ReportEvent("error", PrepareDict("error", logString, stackTrace));
		}
	}

	private Dictionary<string, object> PrepareDict(string errorType, string logString, string stackTrace) {
		// Starts from a copy of errorDebugInfo so later additions do not change the shared
		// dictionary.
		Dictionary<string, object> dictionaryToSend = new Dictionary<string, object>(errorDebugInfo);
		
		foreach (KeyValuePair<DebugInfoCounter, int> pair in debugInfoCounters) {
			dictionaryToSend.Add("debug_" + pair.Key, pair.Value.ToString());
		}
		
		dictionaryToSend["debug_current_screen"] = GameManager.Instance != null ? GameManager.Instance.currentScreen.ToString() : "null";
		dictionaryToSend["debug_start_screen"] = GameManager.Instance != null ? GameManager.Instance.startScreen.ToString() : "null";

		if (UserState.CurrentPlayer != null) {
			dictionaryToSend["debug_spins_refill_time"] = UserState.CurrentPlayer.spinsRefillTime;
		}

		if (GameState.Instance != null) {
			dictionaryToSend["debug_estimated_server_time"] = GameState.Instance.EstimatedServerTime;
		}

		StringBuilder result = new StringBuilder();
		// Joins the paths newest first, each followed by " ;; ".
		foreach (string s in lastButtonsClicked) {
			result.AppendFormat("{0} ;; ", s);
		}
		dictionaryToSend["debug_last_buttons_clicked"] = result.ToString();

		dictionaryToSend["error_type"] = errorType;
		// Regex.Escape turns newlines and regex metacharacters into escape sequences.
		dictionaryToSend["error_message"] = Regex.Escape(logString);
		dictionaryToSend["stack_trace"] = Regex.Escape(stackTrace);

		return dictionaryToSend;
	}

	public void IncrementCounter(DebugInfoCounter counter) {
		debugInfoCounters[counter] += 1;
	}

	/// <summary>
	/// Walks from the given transform up to the root, putting each kept name in front with
	/// "(Clone)" removed and a "|" after it. For example, Canvas/Shop/BuyButton(Clone) gives
	/// "Shop|BuyButton|".
	/// </summary>
	public string GetTransformPath(Transform t) {
		StringBuilder result = new StringBuilder();
		
		while (t != null) {
			if (!transformPathBlacklist.Contains(t.name)) {
				result.Insert(0, string.Format("{0}|", t.name.Replace("(Clone)", string.Empty)));
			}

			t = t.parent;
		}

		return result.ToString();
	}

	public void LogClick(Transform item) {
		// The newest path goes at index 0; past 10 entries the oldest is dropped.
		lastButtonsClicked.Insert(0, GetTransformPath(item));

		if (lastButtonsClicked.Count > 10) {
			lastButtonsClicked.RemoveAt(lastButtonsClicked.Count - 1);
		}
	}

	void Update() {
		// A click is logged only when the selection changes, so selecting the same object twice in
		// a row is recorded once.
		if (eventSystem != null && eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject != currentSelectedGameObject) {
			currentSelectedGameObject = eventSystem.currentSelectedGameObject;
			LogClick(currentSelectedGameObject.transform);
		}
	}

}
