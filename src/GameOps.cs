/*
 * Collects gameplay analytics for a Unity game, fetches a remote game config, stores and fetches
 * saved game state and leaderboard scores, and bridges to optional plugins found by reflection. A
 * single lazily created GameOps component does all the work, and the public static methods only
 * forward to it. Init reads persisted data from PlayerPrefs, starts the session timer, and then
 * runs loadGameConfig as a coroutine; only a successful config response sets the status to
 * INITIALIZED. Each event is built by prepareEventObject and wrapped by getEventsStaticParams. It
 * is sent right away once initialized, deferred while initializing, and otherwise saved to
 * numbered PlayerPrefs batches that reportUnsentEvents sends after the next success. Timers, level
 * and move lists, and the two JSON stores are shared state that the level, move and session calls
 * update in order.
 */
using System;
using System.Text;
using System.Linq;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;
using System.Reflection;

using Random = System.Random;

public class GameOps : MonoBehaviour
{
	public enum GameOpsStatus
	{
		UNINITIALIZED,
		INITIALIZING,
		INITIALIZED,
		QUITTING
	}

	// The analytics service; the host (play/, tests) points it at the stand-in server.
	public static string apiURLPrefix = "https://tools.telnotix.com/";
	private const string gameOpsVersion = "0.6.0";
	private const string apiEventsLocation = "v2/events/";
	private const string apiTokensLocation = "v1/game_data/";
	private const string apiConfigLocation = "v1/config/";
	private const string apiSetUserEmailLocation = "v1/user_email_set/";
	private const string apiScoresLocation = "v1/scores/";

	private static GameOps _instance = null;
	private GameOpsStatus _status = GameOpsStatus.UNINITIALIZED;
	private string _domain;
	private string _gameVersion;
	private string _userId;
	private string _sessionId;
	private string _experimentId;
	private string _alternativeId;
	private string _platform;
	/// <summary>
	/// Level numbers in the order LevelStarted was called this run, repeats included; sessionEnd
	/// counts them and lists the distinct ones.
	/// </summary>
	private List<int> _levelsNumbers = new List<int>();
	/// <summary>
	/// Move durations in milliseconds from endMove, emptied each time levelEnded reports them.
	/// </summary>
	private List<double> _movesDuration = new List<double>();
	private string _fbId;
	/// <summary>
	/// Adds partial_data to every event packet; set when stored events were dropped or could not be
	/// parsed, and stays set because nothing in this class clears it.
	/// </summary>
	private bool _partialData;
	/// <summary>
	/// Timer key to {start timestamp in ms, accumulated ms}; a start of 0 marks a paused timer,
	/// whose time lives only in the accumulated slot.
	/// </summary>
	private Dictionary<string, double[]> _timers = new Dictionary<string, double[]>();
	private int _lastLevelNumber;
	private int _levelsWon;
	/// <summary>
	/// Number of the PlayerPrefs batch that queueEvents is filling, from 0 to
	/// MAX_SAVED_EVENTS_INDEX; it is persisted when it moves so a later launch resumes it.
	/// </summary>
	private int _unsentEventsIndex;
	/// <summary>
	/// Total play seconds stored before this run; event timestamps and the stored total add this
	/// run's session seconds to it.
	/// </summary>
	private int _elapsedGameTimeAtInit;
	private bool _firstSession;
	private bool _isDebugMode;
	/// <summary>
	/// Calls to reportEvent made during INITIALIZING, replayed once loadGameConfig finishes,
	/// whether it succeeded or not.
	/// </summary>
	private List<Action> _deferredReportEvents;
	private JSONObject _gameConfig;
	/// <summary>
	/// Data kept under the "GameOps" PlayerPrefs key (user id, install date, versions, config,
	/// experiment ids, email, store keys), written back by persistData.
	/// </summary>
	private JSONObject _gameOpsData;
	/// <summary>
	/// Summary kept under "GameOps-GameState" (play time, install date, progress, purchases) and
	/// sent with the config request as game_ops_data.
	/// </summary>
	private JSONObject _gameStateGameOpsData;
	private JSONObject _appsflyerConversionData = new JSONObject();
	const int gameTimeUpdateFreq = 5;
	/// <summary>
	/// A batch that reaches this many events closes, and queueEvents moves to the next batch
	/// number.
	/// </summary>
	const int MAX_SAVED_EVENTS_PER_INDEX = 10;
	/// <summary>
	/// Highest batch number; going past it wraps to 0 and deletes every stored batch.
	/// </summary>
	const int MAX_SAVED_EVENTS_INDEX = 99;		

	public delegate void onConfigLoadEvent(JSONObject config);
	private GameOps() { }

	/// <summary>
	/// Creates the component on first use, on a new GameObject kept across scene loads, and adds
	/// GameOpsExtras.EventManager as well when that type exists in Assembly-CSharp. Any static
	/// call, even Status, can therefore create the object.
	/// </summary>
	private static GameOps Instance {
		get {
			if (_instance == null) {
				GameObject obj = new GameObject(typeof(GameOps).Name);
				_instance = obj.AddComponent<GameOps>();
				DontDestroyOnLoad(_instance);

				Type EventManager = Type.GetType("GameOpsExtras.EventManager, Assembly-CSharp");
				if(EventManager != null)
				{
					_instance.gameObject.AddComponent(EventManager);
				}
			}
			return _instance;
		}
	}
	/// <summary>
	/// Shared by GenerateRandomString for session and fallback user ids; seeded from the tick
	/// count, so two instances made in the same tick give the same sequence.
	/// </summary>
	private static Random _random = new Random(Environment.TickCount);

	public static event onConfigLoadEvent onConfigLoad;
	
	public JSONObject GameConfig
	{
		get { return _gameConfig; }
	}
	
	public static GameOpsStatus Status
	{
		get { return Instance._status; }
	}
	
	/// <summary>
	/// Both strings are parsed as JSON before the JSONObject overload runs.
	/// </summary>
	public static void Init(string domain, string gameVersion, string defaultConfig, string gameState)
	{
		Init(domain, gameVersion, JSONObject.Parse(defaultConfig), JSONObject.Parse(gameState));
	}
	
	public static void Init(string domain, string gameVersion, JSONObject defaultConfig, JSONObject gameState)
	{
		// A repeat Init once initialized does no work again and only raises onConfigLoad with the
		// current config; any other status runs init.
		if(Instance._status == GameOpsStatus.INITIALIZED)
		{
			if(onConfigLoad != null)
				onConfigLoad(Instance.GameConfig);
		}else
		{
			Instance.init(domain, gameVersion, defaultConfig, gameState);
		}
	}

	public static void ReportEvent(string eventType, params object[] list)
	{
		Instance.reportEvent(eventType, list);
	}

	public static void SessionEnd(params object[] list)
	{
		Instance.sessionEnd(list);
	}
	
	public static void SetLastLevelNumber(int lastLevelNumber)
	{
		Instance.setLastLevelNumber(lastLevelNumber);
	}

	public static void SetFbId(string fbId)
	{
		Instance.setFbId(fbId);
	}

	public static void SetUserEmail(string email)
	{
		Instance.callSetUserEmail(email);
	}

	//game state should be a valid JSON string
	public delegate void saveGameStateCallback(string token);
	/// <summary>
	/// The string goes to the server as it is, with no parsing here.
	/// </summary>
	public static void SaveGameState(string gameStateJSON, string key=null, saveGameStateCallback callback=null, int usesNum=1, int expiryDays=7)
	{
		Instance.callSaveGameState(gameStateJSON, key, callback, usesNum, expiryDays);
	}

	//game state should be a JSONObject object
	public static void SaveGameState(JSONObject gameStateJSON, string key=null, saveGameStateCallback callback=null, int usesNum=1, int expiryDays=7)
	{
		// Converts the object to its JSON text and then follows the string path.
		Instance.callSaveGameState(gameStateJSON.ToString(), key, callback, usesNum, expiryDays);
	}

	public delegate string gameStateResolveConflict(string localGameState, string serverGameState);
	public delegate void loadGameStateCallback(string gameState);
	/// <summary>
	/// The callback runs only after a successful fetch; when key is null, the id from a finished
	/// FBLogin is used instead.
	/// </summary>
	public static void LoadGameState(string key, loadGameStateCallback callback, string localGameState=null, gameStateResolveConflict onConflict=null)
	{
		Instance.callLoadGameState(key, callback, localGameState, onConflict);
	}

	//for local game state as a JSONObject
	public static void LoadGameState(string key, loadGameStateCallback callback, JSONObject localGameState=null, gameStateResolveConflict onConflict=null)
	{
		// A null local state stays null, so the server copy is used with no conflict check.
		Instance.callLoadGameState(key, callback, localGameState != null ? localGameState.ToString() : null, onConflict);
	}
	public delegate void getScoresCallback(List<KeyValuePair<string, int>> scores);
	public static void GetScores(string board_id, List<string> user_ids, getScoresCallback callback)
	{
		Instance.callGetScores(board_id, user_ids, callback);
	}

	public static void ReportScore(string board_id, int score, string user_id, string board_type="max")
	{
		Instance.callReportScore(board_id, score, user_id, board_type);
	}

	public static void LevelStarted(int levelNumber, params object[] list)
	{
		Instance.levelStarted(levelNumber, list);
	}

	public static void LevelEnded(int levelNumber, bool won, params object[] list)
	{
		Instance.levelEnded(levelNumber, won, list);
	}

	public static void StartMove(int moveIndex)
	{
		Instance.startMove(moveIndex);
	}

	public static void EndMove(int moveIndex)
	{
		Instance.endMove(moveIndex);
	}

	public static void ItemPurchased(string itemName, double amount, double price, string currency, string receipt, string signature, params object[] list)
	{
		Instance.itemPurchased(itemName, amount, price, currency, receipt, signature, list);
	}
	
	public delegate void fbCallback();
	public delegate void fbCallbackWithObj(object result);
	public static void FBLogin(string permissions="")
	{
		Instance.fbLogin(permissions);
	}

	public static void FBLogout()
	{
		Instance.fblogout();
	}

	public static void ReportAppsFlyerEvent(string eventName, string eventValue)
	{
		Instance.reportAppsFlyerEvent(eventName, eventValue);
	}

	/// <summary>
	/// Calls CBBinding.showInterstitial by reflection when that type is present, with an argument
	/// array holding one null, and does nothing when it is absent.
	/// </summary>
	public static void ShowInterstitial()
	{
		Type chartboostType = Type.GetType("Chartboost.CBBinding, Assembly-CSharp-firstpass");
		if(chartboostType != null)
		{
			MethodInfo showInterstitialMethod= chartboostType.GetMethod("showInterstitial");
			showInterstitialMethod.Invoke(null, new string[1]);
			Instance.debugMethodCalled("chartboost_show_interstitial");
		}
	}
	
	/// <summary>
	/// Each character is picked on its own from 62 letters and digits, so strlen 20 gives a
	/// 20-character string; zero or a negative length gives an empty string.
	/// </summary>
	public static string GenerateRandomString(int strlen)
	{
		const string chrs = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		string rstr = string.Empty;
		
		for(int i = 0; i < strlen; i++)
		{
			rstr += chrs[_random.Next(chrs.Length)];
		}
		return rstr;
	}

	//private:
	private void init(string domain, string gameVersion, JSONObject defaultConfig, JSONObject gameState)
	{
		// INITIALIZING makes reportEvent defer calls until loadGameConfig ends, so first_run and
		// session_start below wait in _deferredReportEvents.
		_status = GameOpsStatus.INITIALIZING;
		_deferredReportEvents = new List<Action>();
		
		_domain = domain;
		_gameVersion = gameVersion;
		
		// Starts the session clock at once, because prepareEventObject reads it for
		// elapsed_play_time.
		startTimer("session");
		
		_levelsWon = 0;

		switch(Application.platform)
		{
		case RuntimePlatform.Android:
			_platform = "Android";
			break;
		case RuntimePlatform.IPhonePlayer:
			_platform = "iOS";
			break;
		case RuntimePlatform.WebGLPlayer:
			_platform = "webGL";
			break;
		default:
			_platform = "other";
			break;
		}
		
		if(PlayerPrefs.HasKey("GameOps"))
		{
			_gameOpsData = JSONObject.Parse(PlayerPrefs.GetString("GameOps"));
		}
		else
		{
			_gameOpsData = new JSONObject();
		}
		if (PlayerPrefs.HasKey ("GameOps-UnsentEventsIndex")) {
			_unsentEventsIndex = PlayerPrefs.GetInt ("GameOps-UnsentEventsIndex");
		}
		if (PlayerPrefs.HasKey ("GameOps-UnsentEventsPartialData")) {
			_partialData = true;
		}

		// A new 20-character session id is made on every init, and every event carries it.
		_sessionId = GenerateRandomString(20);

		if(PlayerPrefs.HasKey("GameOps-GameState"))
		{
			_gameStateGameOpsData = JSONObject.Parse(PlayerPrefs.GetString("GameOps-GameState"));
		}
		else
		{
			_gameStateGameOpsData = new JSONObject();
		}
		
		if(_gameOpsData["userId"] != null)
		{
			_userId = _gameOpsData["userId"].Str;
		}

		// originalVersion is written only the first time and never replaced, so it keeps the first
		// game version seen on this device.
		if(_gameOpsData["originalVersion"] == null)
		{
			_gameOpsData["originalVersion"] = _gameVersion;
		}
		
		if(PlayerPrefs.HasKey("GameOps-ElapsedPlayTime"))
		{
			_elapsedGameTimeAtInit = PlayerPrefs.GetInt("GameOps-ElapsedPlayTime");
		}
		else
		{
			PlayerPrefs.SetInt("GameOps-ElapsedPlayTime", 0);
			_elapsedGameTimeAtInit = 0;
		}
		
		// A stored config is used only when its recorded version is missing or matches; otherwise
		// the default config given by the caller is used and replaces it in storage.
		if(_gameOpsData["gameConfig"] != null)
		{
			//check we have config for this app version
			if(_gameOpsData["gameConfigForVersion"] == null || _gameOpsData["gameConfigForVersion"].Str == _gameVersion)
			{	
				_gameConfig = _gameOpsData["gameConfig"].Obj;
				log("local game config found:" + _gameConfig.ToString());
			}else
			{
				log("Local game config found but for another game version, using supplied default config");
				_gameOpsData.Add("gameConfig", defaultConfig);
				_gameConfig = defaultConfig;
			}
		}else
		{
			log("No local game config found, using supplied default config");
			
			_gameOpsData.Add("gameConfig", defaultConfig);
			_gameConfig = defaultConfig;
		}		
		
		if(_gameOpsData.ContainsKey("experimentId"))
		{
			_experimentId = _gameOpsData["experimentId"].Str;
		}
		if(_gameOpsData.ContainsKey("alternativeId"))
		{
			_alternativeId = _gameOpsData["alternativeId"].Str;
		}
		
		// The stored total here does not yet include this run, since sessionEnd adds this run's
		// time.
		_gameStateGameOpsData.Add("elapsed_game_time", (double)PlayerPrefs.GetInt("GameOps-ElapsedPlayTime"));
		
		// No install date means a first launch: it records Unix seconds (for example 1700000000123
		// ms rounds to "1700000000") and marks the session as first.
		if(!_gameOpsData.ContainsKey("installDate"))
		{
			_gameOpsData.Add("installDate", Math.Round(getTimestamp()/1000).ToString());
			_firstSession = true;
			reportEvent("first_run");
		}

		_gameStateGameOpsData.Add("install_date", _gameOpsData["installDate"].Str);

		// A session_end event left from an earlier run is parsed as a one-element array; because
		// the status is still INITIALIZING, reportEvents stores it in the unsent batches, and it
		// is sent after a successful config load.
		if(PlayerPrefs.HasKey("GameOps-SessionEndEvent"))
		{
			JSONArray array = JSONArray.Parse("[" + PlayerPrefs.GetString("GameOps-SessionEndEvent") + "]");
			if (array != null)
			{
				reportEvents(array);	

			}
			PlayerPrefs.DeleteKey("GameOps-SessionEndEvent");
		}

		reportEvent("session_start");

		// The caller's gameState is changed in place and then sent with the config request.
		gameState.Add("game_ops_data", _gameStateGameOpsData);		
		persistData();
		
		StartCoroutine(loadGameConfig(gameState.ToString()));
	}
	
	/// <summary>
	/// POSTs the identity and game state to the config endpoint and applies the reply. On success
	/// it persists the new state and flushes the stored events; on failure it falls back to a local
	/// user id. Either way it then replays deferred events, starts the optional plugins and raises
	/// onConfigLoad.
	/// </summary>
	private IEnumerator loadGameConfig(string gameStateJSON)
	{
		WWWForm request = new WWWForm();
		request.AddField("domain", _domain);
		
		request.AddField("game_state", gameStateJSON);
		request.AddField("game_ops_version", gameOpsVersion);
		request.AddField("game_version", _gameVersion);
		request.AddField("platform_name", _platform);
		request.AddField("compress", "lzf");

		if( _userId != null )
		{
			request.AddField("user_id", _userId);
		}
		if( _gameOpsData.ContainsKey("userEmail") )
		{
			request.AddField("user_email", _gameOpsData["userEmail"].Str);
		}
		if(_experimentId != null)
		{
			request.AddField("experiment_id", _experimentId);
		}
		if(_alternativeId != null)
		{
			request.AddField("alternative_id", _alternativeId);
		}
		
		WWW w = new WWW(apiURLPrefix + apiConfigLocation, request);
		yield return w;
		
		var gotResponse = false;
		if (w.error == null)
		{
			string result = w.text;
			
			JSONObject response = JSONObject.Parse(result);
			if(response != null)
			{
				// A compressed reply holds base64 LZF bytes in "data"; they are decoded to UTF-8
				// text and parsed again, and the fields below are read from that inner object.
				if(response.ContainsKey("compressed"))
				{
					log("decompressing config with lzf");
					result = Encoding.UTF8.GetString(CLZF.Decompress(Convert.FromBase64String(response["data"].Str)));
					response = JSONObject.Parse(result);
				}
				
				gotResponse = true;
				log("Config successfuly loaded: " + result);
				
				if(response.ContainsKey("error_msg"))
				{
					error("Error caught:" + response["error_msg"].Str);
				}
				
				if(response.ContainsKey("user_id"))
				{
					_gameOpsData.Add("userId", response["user_id"].Str);
					_userId = _gameOpsData["userId"].Str;
				}
				
				if(response.ContainsKey("is_debug_mode"))
				{
					_isDebugMode = response["is_debug_mode"].Boolean;
				}			
				
				// The server decides experiment membership on each load: a missing id clears both
				// the field and the stored copy, so later events no longer carry it.
				if(response.ContainsKey("experiment_id"))
				{
					_experimentId = response["experiment_id"].Number.ToString();
					_gameOpsData.Add("experimentId", _experimentId);
				}else
				{
					_experimentId = null;
					_gameOpsData.Remove("experimentId");
				}
				
				if(response.ContainsKey("alternative_id"))
				{
					_alternativeId = response["alternative_id"].Number.ToString();
					_gameOpsData.Add("alternativeId", _alternativeId);
				}else
				{
					_alternativeId = null;
					_gameOpsData.Remove("alternativeId");
				}

				if(response.ContainsKey("install_date"))
				{
					_gameOpsData.Add("installDate", response["install_date"].Str);
				}
				
				if(response.ContainsKey("config"))
				{
					_gameConfig = response["config"].Obj;
				}else
				{
					_gameConfig = new JSONObject();
				}
				
				_gameOpsData.Add("gameConfig", _gameConfig);
				// Recording the version lets the next init reject this config after an app update.
				_gameOpsData.Add("gameConfigForVersion", _gameVersion);
				
				if(response.ContainsKey("google_public_key"))
				{
					_gameOpsData.Add("googlePublicKey", response["google_public_key"].Str);
				}else
				{
					_gameOpsData.Add("googlePublicKey", "YOUR_GOOGLE_PLAY_PUBLIC_KEY");
				}
				
				if(response.ContainsKey("appstore_id"))
				{
					_gameOpsData.Add("appstoreId", response["appstore_id"].Str);
				}else
				{
					_gameOpsData.Add("appstoreId", string.Empty);
				}
				
				persistData();

				// INITIALIZED must be set before reportUnsentEvents, since reportEvents would
				// otherwise put the collected events back into storage.
				_status = GameOpsStatus.INITIALIZED;

				reportUnsentEvents();
			}
		}
		
		// Covers both an HTTP error and a body that did not parse.
		if(!gotResponse)
		{
			_status = GameOpsStatus.UNINITIALIZED;
			error ("Error loading config: " + w.error + " - " + w.text);
			
			// Only a device with no user id yet gets a new random 12-character one; an id from an
			// earlier launch is kept.
			if(_userId == null)
			{
				_gameOpsData.Add("userId", GenerateRandomString(12));
				persistData();
				_userId = _gameOpsData["userId"].Str;
			}
		}

		// After a failed load the status is UNINITIALIZED, so the deferred events are queued
		// locally and go out after the next successful load.
		log("Executing " + _deferredReportEvents.Count + " deferred event report calls");
		foreach (var action in _deferredReportEvents)
		{
			action();
		}
		_deferredReportEvents.Clear();
		log("clearing _deferredReportEvents");
		
		// init IAP
		Type usingInAppPurchase = Type.GetType("GameOpsExtras.InAppPurchase");
		
		if(usingInAppPurchase != null)
		{
			MethodInfo usingInAppPurchaseInitMethod = usingInAppPurchase.GetMethod("Init");		
			// Passes the stored Google Play public key and false to InAppPurchase.Init.
			object[] parameters = new object[] {_gameOpsData["googlePublicKey"].Str, false};
			usingInAppPurchaseInitMethod.Invoke(null, parameters);
		}
		
		Type usingAdvertisingId = Type.GetType("GameOpsExtras.AdvertisingId");
		if(usingAdvertisingId != null)
		{
			MethodInfo advertisingIdGetAdvertisingIdMethod = usingAdvertisingId.GetMethod("GetAdvertisingId");		
			advertisingIdGetAdvertisingIdMethod.Invoke(null, new object[] {});
		}
		
		// notify that config is loaded
		if(onConfigLoad != null)
		{
			onConfigLoad(_gameConfig);
		}		
		
		log("GameOps init done");
	}

	private void callSaveGameState(string gameStateJSON, string key, saveGameStateCallback callback, int usesNum, int expiryDays)
	{
		StartCoroutine (saveGameState(gameStateJSON, key, callback, usesNum, expiryDays));
	}
	
	/// <summary>
	/// The key is chosen in order: the caller's key, then a non-empty Facebook id, and only with
	/// neither is uses_num sent. On success the server's version string is stored so that
	/// loadGameState can later tell whether the server copy changed.
	/// </summary>
	private IEnumerator saveGameState(string gameStateJSON, string key, saveGameStateCallback callback, int usesNum, int expiryDays)
	{
		WWWForm request = new WWWForm();
		request.AddField("domain", _domain);
		request.AddField("game_state", gameStateJSON);
		request.AddField("user_id", _userId);
		request.AddField("expiry_days", expiryDays);
		if (key != null)
		{
			request.AddField("key", key);
		}
		else if(_fbId != null && _fbId != string.Empty)
		{
			request.AddField("key", _fbId);
		}
		else
		{
			request.AddField("uses_num", usesNum);
		}

		WWW w = new WWW(apiURLPrefix + apiTokensLocation, request);
		yield return w;
		
		if (w.error == null)
		{	
			JSONObject response = JSONObject.Parse(w.text);
			if(response.ContainsKey("error_msg"))
			{
				error ("Error caught:" + response["error_msg"].Str);
			}
			else
			{
				log("Game state saved under key: " + response["token"].Str);
				
				string location = string.Empty;
				if(Application.isWebPlayer)
				{
					location = Application.absoluteURL;
				}

				// location is the page URL only in a web player and empty elsewhere.
				reportEvent("saved_game_state", "url", location);

				PlayerPrefs.SetString("GameOps-gameStateVersion", response["version"].Str);
				PlayerPrefs.Save();

				if(callback!= null)
				{
					callback(response["token"].Str);
				}
			}
		}else
		{
			error ("Error getToken: " + w.error);
		}
	}

	private void callLoadGameState(string key, loadGameStateCallback callback, string localGameState, gameStateResolveConflict onConflict)
	{
		StartCoroutine(loadGameState(key, callback, localGameState, onConflict));
	}
	
	/// <summary>
	/// A GET for the key, then a choice between the local and server copies. If the version stored
	/// by the last save or load equals the server's, the local copy wins; if not, onConflict
	/// chooses, and without it the server copy is kept. If an HTTP error occurs, the callback is
	/// never called.
	/// </summary>
	private IEnumerator loadGameState(string key, loadGameStateCallback callback, string localGameState, gameStateResolveConflict onConflict)
	{
		if(key == null)
		{
			if(_fbId == null)
			{
				log("Calling loadGameState() without a key is only possible after calling successfully logging in to FB via FBLogin()");
				yield break;
			}
			key = _fbId;
		}

		log ("Fetching game state for key: " + key);
		
		WWW w = new WWW(apiURLPrefix + apiTokensLocation + key + "?domain=" + _domain);
		yield return w;
		
		if (w.error == null)
		{	
			log ("Fetched game state: " + w.text);
			
			JSONObject response = JSONObject.Parse(w.text);
			
			string gameState = null;

			if(response.ContainsKey("game_state"))
			{
				gameState = response["game_state"].Str;
				//check for conflict
				if(localGameState != null)
				{
					if(PlayerPrefs.GetString("GameOps-gameStateVersion") == response["version"].Str)
					{
						gameState = localGameState;
					}else
					{
						if(onConflict != null)
						{
							log("Game state conflict");
							gameState = onConflict(localGameState, gameState);
							log("conflict resolved: " + gameState);
						}
					}
				}

				// The server version is stored whatever copy won, so the next load compares
				// against it.
				PlayerPrefs.SetString("GameOps-gameStateVersion", response["version"].Str);
				PlayerPrefs.Save();
			}else
			{	//no server state
				// With no saved server state the result is localGameState, which may be null.
				gameState = localGameState;
			}

			string previousUUID = string.Empty;
			if(response.ContainsKey("user_id"))
			{
				previousUUID = response["user_id"].Str;
			}
			reportEvent("load_game_state", "previous_uuid", previousUUID);

			callback(gameState);
		}
	}
	
	/// <summary>
	/// Adds amount to purchases.items_count in the game-state summary (2 bought over 3 stored gives
	/// 5) and then reports an IAP event. auth_data is attached only on Android, with the signature,
	/// or on iOS; the caller's pairs come before the built-in ones.
	/// </summary>
	private void itemPurchased(string itemName, double amount, double price, string currency, string receipt, string signature, params object[] list)
	{		
		JSONObject purchases;
		if(_gameStateGameOpsData.ContainsKey("purchases"))
		{
			purchases = _gameStateGameOpsData["purchases"].Obj;
		}else
		{
			purchases = new JSONObject();
		}
		if(! purchases.ContainsKey("items_count") )
		{
			purchases["items_count"] = 0.0;
		}
		purchases["items_count"] = purchases["items_count"].Number + amount;
		
		_gameStateGameOpsData.Add("purchases", purchases);
		// This only sets the PlayerPrefs value; the write to disk happens at a later
		// PlayerPrefs.Save.
		PlayerPrefs.SetString("GameOps-GameState", _gameStateGameOpsData.ToString());

		object[] deviceParams = new object[] {"item_name", itemName, "amount", amount, "price", price, "currency", currency};

		JSONObject authdata = new JSONObject();
		authdata.Add("receipt", receipt);

		if(_platform == "Android")
		{
			authdata.Add("market", "gplay");
			authdata.Add("signature", signature);
			object[] androidParams = new object[] {"auth_data", authdata};
			deviceParams = deviceParams.Concat(androidParams).ToArray();
		}
		else if(_platform == "iOS")
		{
			authdata.Add("market", "appstore");
			object[] iOSParams = new object[] {"auth_data", authdata};
			deviceParams = deviceParams.Concat(iOSParams).ToArray();
		}
		
		if(list != null)
		{
			deviceParams = list.Concat(deviceParams).ToArray();
		}		
		reportEvent("IAP", deviceParams);
	}

	/// <summary>
	/// Restarts the single level timer, so a second start with no end discards the first timing.
	/// top_level keeps the highest level started, e.g. starting level 4 after 7 leaves it at 7.
	/// </summary>
	private void levelStarted(int levelNumber, params object[] list)
	{
		startTimer("level");
		
		_levelsNumbers.Add(levelNumber);

		JSONObject progress;
		if(_gameStateGameOpsData.ContainsKey("progress"))
		{
			progress = _gameStateGameOpsData["progress"].Obj;
		}else
		{
			progress = new JSONObject();
		}
		if(! progress.ContainsKey("top_level") || progress["top_level"].Number < levelNumber)
		{
			progress.Add("top_level", (double)levelNumber);
		}

		_gameStateGameOpsData.Add("progress", progress);
		PlayerPrefs.SetString("GameOps-GameState", _gameStateGameOpsData.ToString());

		object[] deviceParams = new object[] {"level", levelNumber};
		if(list != null)
		{
			deviceParams = list.Concat(deviceParams).ToArray();
		}		
		reportEvent("level_started", deviceParams);
	}
	
	/// <summary>
	/// Stops the level timer and returns early when none was running. level_duration is whole
	/// seconds, truncated, so 4999 ms gives 4.
	/// </summary>
	private void levelEnded(int levelNumber, bool won, params object[] list)
	{		
		double duration = stopTimer("level");
		
		if(duration == -1)
		{
			error("levelEnded was called without a matching levelStart!");
			return;
		}
		
		if(won)
		{
			_levelsWon ++;
		}
		
		List<object> defaultParams = new List<object>(new object[] {"level", levelNumber, "level_duration", (int)(duration/1000), "won", won.ToString().ToLower()});
		
		if(_movesDuration.Count > 0)
		{
			// Each move is shown in seconds with two decimals in the invariant culture, e.g. 1234
			// and 850 ms give "1.23,0.85".
			defaultParams.AddRange(new object[] {"moves_duration", string.Join(",", _movesDuration.ConvertAll(new Converter<double, string>(delegate(double x) { return Math.Round(x/1000, 2).ToString(System.Globalization.CultureInfo.InvariantCulture); })).ToArray())});
			_movesDuration.Clear();
		}
		
		if(list != null)
		{
			defaultParams = list.Concat(defaultParams).ToList();
		}		
		
		reportEvent("level_ended", defaultParams.ToArray());
		
		// game_completion needs SetLastLevelNumber first; until it is called _lastLevelNumber is
		// 0.
		if(won && levelNumber == _lastLevelNumber)
		{
			reportEvent("game_completion");
		}
	}

	/// <summary>
	/// Reports session totals without stopping the session timer, so a later call covers the whole
	/// run so far. levels_count counts every start while levels_numbers lists distinct levels:
	/// starts 3,3,4 with two won give count 3, "3,4" and won_percent 66.67.
	/// </summary>
	private void sessionEnd(params object[] list)
	{
		double duration = sampleTimer("session", false);
		if(duration == -1)
		{
			error("sessionEnd was called without a matching sessionStart");
			return;
		}
		
		int levelsCount = _levelsNumbers.Count;
		double wonPercent = 0;
		if(levelsCount > 0)
		{
			wonPercent = (double)_levelsWon/(double)levelsCount*100;
		}
		
		string levelsList = string.Empty;
		foreach (int levelNumber in _levelsNumbers.Distinct().ToArray())
		{
			levelsList += levelNumber + ",";
		}
		if(levelsList.Length > 0)
		{
			levelsList = levelsList.Substring(0, levelsList.Length - 1);
		}
		
		// Stores the total from init plus this run, e.g. 120 s stored and 30 s played gives 150; a
		// second call in the same run writes a new total and does not add on top of the first.
		updateTotalElapsedTime((int)(duration/1000));
		
		object[] defaultParams = new object[] {"session_duration", (int)(duration/1000), "levels_count", levelsCount, "levels_numbers", levelsList, "won_percent", wonPercent, "levels_won", _levelsWon, "sent_by", "application"};
		if(list != null)
		{
			defaultParams = list.Concat(defaultParams).ToArray();
		}
		var sessionEndJSON = prepareEventObject("session_end", defaultParams);

		// save the event to local storage as a fallback in case the service won't send
		log("writing session end event to local storage");
		// The stored copy is sent by the next init, even if the service below also sends one.
		PlayerPrefs.SetString("GameOps-SessionEndEvent", sessionEndJSON.ToString());

		// start the event sending service
		Type eventsSender = Type.GetType("GameOpsExtras.EventsSender");
	    if(eventsSender!=null)
		{
	        MethodInfo startMethod = eventsSender.GetMethod("StartService");
		    // Only the copy handed to EventsSender.StartService is marked sent_by "service", along
		    // with the endpoint URL and session id.
		    sessionEndJSON.Add("sent_by", "service");
	        JSONArray events = new JSONArray();
	        events.Add(sessionEndJSON);
	        string eventsPacket = getEventsStaticParams(events).ToString();
	        object[] startArgs = new object[] {apiURLPrefix + apiEventsLocation, _sessionId, eventsPacket};
	        startMethod.Invoke(null, startArgs);
		}
	}
	
	private void startMove(int moveIndex)
	{
		startTimer("move_" + moveIndex);
	}

	/// <summary>
	/// Each move index has its own timer, so moves can overlap; an end with no start logs and
	/// records nothing.
	/// </summary>
	private void endMove(int moveIndex)
	{
		double duration = stopTimer("move_" + moveIndex);
		if(duration == -1)
		{
			error("endMove() was called without a matching startMove() before it!");
			return;				
		}else
		{
			_movesDuration.Add(duration);
		}
	}
	

	private void debugMethodCalled(string method) {
		if (_isDebugMode)
		{
			reportEvent("method_called", "method", method);
		}
	}

	/// <summary>
	/// Builds one event with the common fields and then the caller's key/value pairs. The list must
	/// hold pairs with a string key at each even position; an odd count reads past the end and
	/// throws. Values of string, bool, JSONObject, int, double or float are stored; other types are
	/// skipped and null becomes the string "null".
	/// </summary>
	private JSONObject prepareEventObject(string eventType, params object[] list)
	{
		JSONObject eventObject = new JSONObject();
		eventObject.Add("event_type", eventType);
		// The format is local time plus the hour part of the UTC offset followed by a literal
		// "00", e.g. "2024-01-05 9:03:07 +0200" for UTC+2, whatever the device's culture. Half-hour
		// offsets lose their minutes.
		eventObject.Add("date", DateTime.Now.ToString("yyyy-MM-dd H:mm:ss zz00", System.Globalization.CultureInfo.InvariantCulture));
		// Stored total seconds plus this run's session seconds; with no session timer the sample
		// is -1 ms, which truncates to 0 extra.
		eventObject.Add("elapsed_play_time", (double)(_elapsedGameTimeAtInit + (int)(sampleTimer("session", false)/1000)));
		eventObject.Add("session_id", _sessionId);
		eventObject.Add("game_ops_version", gameOpsVersion);
		eventObject.Add("game_version", _gameVersion);
		eventObject.Add("device", SystemInfo.deviceModel);

		if (_firstSession)
		{
			eventObject.Add("first_session", true);
		}
		if(_experimentId != null)
		{
			eventObject.Add("experiment_id", _experimentId);
		}
		if(_alternativeId != null)
		{
			eventObject.Add("alternative_id", _alternativeId);
		}
		if(_fbId != null)
		{
			eventObject.Add("fb_id", _fbId);
		}
		
		for(int i=0; i< list.Length; i+=2)
		{
			if(list[i+1] == null)
			{
				eventObject.Add((string)list[i], "null");
			}
			else if(list[i+1].GetType() == typeof(string))
			{
				eventObject.Add((string)list[i], list[i+1].ToString());
			}
			else if(list[i+1].GetType() == typeof(bool))
			{
				eventObject.Add((string)list[i], list[i+1].ToString());
			}
			else if(list[i+1].GetType() == typeof(JSONObject))
			{
				eventObject.Add((string)list[i], (JSONObject)list[i+1]);
			}
			else if(list[i+1].GetType() == typeof(int))
			{
				eventObject.Add((string)list[i], (double)((int)list[i+1]));
			}
			else if(list[i+1].GetType() == typeof(double))
			{
				// NaN and Infinity are stored as strings, since JSON has no literal for them.
				if(Double.IsNaN((double)list[i+1]))
				{
					eventObject.Add((string)list[i], "NaN");
				}else if(Double.IsInfinity((double)list[i+1]))
				{
					eventObject.Add((string)list[i], "Infinity");
				}else
				{
					eventObject.Add((string)list[i], (double)list[i+1]);
				}
			}
			else if(list[i+1].GetType() == typeof(float))
			{
				if(Single.IsNaN((float)list[i+1]))
				{
					eventObject.Add((string)list[i], "NaN");
				}else if(Single.IsInfinity((float)list[i+1]))
				{
					eventObject.Add((string)list[i], "Infinity");
				}else
				{
					eventObject.Add((string)list[i], (double)((float)list[i+1]));
				}
			}
		}		

		return eventObject;
	}

	/// <summary>
	/// While initializing, the call and its arguments are kept in a closure to be replayed later;
	/// once replayed the status is no longer INITIALIZING, so it goes on to send or store.
	/// </summary>
	private void reportEvent(string eventType, params object[] list)
	{
		if(_status == GameOps.GameOpsStatus.INITIALIZING)
		{
			log("GameOps is in the process of initialized, deferring event report of type " + eventType + " call for later");

			//queue this call, will be executed at the end of loadGameConfig
			_deferredReportEvents.Add(() => {
				reportEvent(eventType, list);
			});
			return;
		}

		var eventObject = prepareEventObject(eventType, list);

		JSONArray events = new JSONArray();
		events.Add(eventObject);
		
		reportEvents(events);
	}
	
	/// <summary>
	/// Wraps events in the packet shared by every send: user id, domain, platform, install date,
	/// original version and the partial-data flag. campaign_name comes from the attribution data's
	/// "campaign_name" or, failing that, "c".
	/// </summary>
	private JSONObject getEventsStaticParams(JSONArray events)
	{
		JSONObject apiPacket = new JSONObject();
		apiPacket.Add("uuid", _userId);
		apiPacket.Add("domain", _domain);
		apiPacket.Add("platform", _platform);
		if(_gameOpsData.ContainsKey("installDate"))
			apiPacket.Add("install_date", _gameOpsData["installDate"].Str);
		
		if(_gameOpsData.ContainsKey("originalVersion"))
			apiPacket.Add("original_version", _gameOpsData["originalVersion"].Str);
		
		if(_partialData)
			apiPacket.Add("partial_data", "true");
		
		if(_appsflyerConversionData.ContainsKey("campaign_name"))
		{
			apiPacket.Add("campaign_name", _appsflyerConversionData.GetString("campaign_name"));
		}else if(_appsflyerConversionData.ContainsKey("c"))
		{
			apiPacket.Add("campaign_name", _appsflyerConversionData.GetString("c"));
		}
		
		apiPacket.Add("events", events);
		return apiPacket;
	}
	
	/// <summary>
	/// Any status other than INITIALIZED, including a failed init, stores the events in PlayerPrefs
	/// instead of sending them.
	/// </summary>
	private void reportEvents(JSONArray events, reportEventCallback callback=null)
	{	
		if(_status != GameOpsStatus.INITIALIZED)
		{
			queueEvents(events);
		}else
		{	
			JSONObject apiPacket = getEventsStaticParams(events);
			
			StartCoroutine(sendEventsJson(apiPacket, callback));
		}			
	}
	
	/// <summary>
	/// -1 stands for the batch currently being filled.
	/// </summary>
	private string unsentEventsKey(int index = -1){
		if (index == -1){
			index = _unsentEventsIndex;
		}
		return "GameOps-UnsentEvents:" + index;
	}

	public delegate void reportEventCallback(WWW www);

	private IEnumerator sendEventsJson(JSONObject events, reportEventCallback callback)
	{		
		WWWForm request = new WWWForm();
		request.AddField("data", events.ToString());
		WWW w = new WWW(apiURLPrefix + apiEventsLocation, request);
		yield return w;
		
		// Events are stored again on any error except a 500; a 500 drops them. A success first
		// flushes stored events, and the callback then receives the WWW in both cases.
		if (w.error != null)
		{
			error("Error reporting events:" + w.error);
			
			//server threw an internal error - no point trying to resend data
			if (w.error.IndexOf("500 Internal Server Error") == -1)
			{
				queueEvents(events.GetArray("events"));
			}
		}else
		{
			reportUnsentEvents();
		}

		if(callback != null)
		{
			callback(w);
		}
	}

	/// <summary>
	/// Appends events to the current batch in PlayerPrefs. A batch that fails to parse is replaced
	/// by an empty one and partial data is flagged. When a batch reaches 10 events the index
	/// advances, e.g. 8 stored plus 2 new closes batch 3 and opens batch 4.
	/// </summary>
	private void queueEvents(JSONArray events)
	{
		JSONArray combinedEvents;
		
		if(PlayerPrefs.HasKey(unsentEventsKey()))
		{
			combinedEvents = JSONArray.Parse(PlayerPrefs.GetString(unsentEventsKey()));
			if(combinedEvents == null)
			{
				combinedEvents = new JSONArray();
				this.setPartialDataTrue();
			}
			foreach (JSONValue item in events)
			{
				combinedEvents.Add(item);
			}
		}else
		{
			// With no stored batch the given array itself is written.
			combinedEvents = events;
		}
		
		PlayerPrefs.SetString(unsentEventsKey(), combinedEvents.ToString());
		
		log("Queuing " + events.Length + " events to index: " + _unsentEventsIndex);
		
		if (combinedEvents.Length >= MAX_SAVED_EVENTS_PER_INDEX)
		{
			//time to open a new events index
			_unsentEventsIndex ++;
			if (_unsentEventsIndex > MAX_SAVED_EVENTS_INDEX)
			{
				//overwriting old saved events, new index wrapping(!)
				_unsentEventsIndex = 0;
				setPartialDataTrue();
				for (int i = 0; i <= MAX_SAVED_EVENTS_INDEX; i++)
				{
					PlayerPrefs.DeleteKey(unsentEventsKey(i));
				}
			}
			PlayerPrefs.SetInt("GameOps-UnsentEventsIndex", _unsentEventsIndex);
		}

		PlayerPrefs.Save();	
	}

	/// <summary>
	/// Reads and deletes batches 0 to the current index, resets the index to 0 and sends everything
	/// in one packet. If that send fails, reportEvents or sendEventsJson writes the whole set back
	/// into batch 0.
	/// </summary>
	private void reportUnsentEvents()
	{
		JSONArray combined = new JSONArray();
		
		//collect all events from all saved event indices
		for (int i = 0; i <= _unsentEventsIndex; i++)
		{
			if(PlayerPrefs.HasKey(unsentEventsKey(i)))
			{
				JSONArray currentIndexEvents = JSONArray.Parse(PlayerPrefs.GetString(unsentEventsKey(i)));
				if(currentIndexEvents == null)
				{
					currentIndexEvents = new JSONArray();
					setPartialDataTrue();
				}
				
				log ("Collecting " + currentIndexEvents.Length + " unsent events from index: " + i);
				
				PlayerPrefs.DeleteKey(unsentEventsKey(i));
				
				foreach (JSONValue item in currentIndexEvents)
				{
					combined.Add(item);
				}
			}
		}
		
		_unsentEventsIndex = 0;
		PlayerPrefs.SetInt("GameOps-UnsentEventsIndex", _unsentEventsIndex);
		
		if(combined.Length > 0)
		{
			log ("Reporting " + combined.Length + " unsent events.");
			
			reportEvents(combined);
		}
		
		PlayerPrefs.Save();	
	}

	/// <summary>
	/// Milliseconds since the Unix epoch, in UTC.
	/// </summary>
	private double getTimestamp() {
		return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
	}
	
	private void updateTotalElapsedTime(int sessionDuration)
	{
		PlayerPrefs.SetInt("GameOps-ElapsedPlayTime", _elapsedGameTimeAtInit + sessionDuration);		
	}

	private void setLastLevelNumber(int lastLevelNumber)
	{
		_lastLevelNumber = lastLevelNumber;
	}

	private void setFbId(string fbId)
	{
		_fbId = fbId;
	}

	private void callSetUserEmail(string email)
	{
		StartCoroutine(setUserEmail(email));
	}

	private IEnumerator setUserEmail(string email)
	{
		JSONObject gameOpsData;
		// Email is written into the stored data and, once Init has run, into _gameOpsData in
		// memory, so the next persistData keeps it and later config requests send it.
		if(PlayerPrefs.HasKey("GameOps"))
		{
			gameOpsData = JSONObject.Parse(PlayerPrefs.GetString("GameOps"));
		}
		else
		{
			gameOpsData = new JSONObject();
		}
		gameOpsData.Add("userEmail", email);
		PlayerPrefs.SetString("GameOps", gameOpsData.ToString());
		if(_gameOpsData != null)
		{
			_gameOpsData.Add("userEmail", email);
		}

		WWWForm request = new WWWForm();
		request.AddField("domain", _domain);
		request.AddField("user_id", _userId);
		request.AddField("email", email);

		WWW w = new WWW(apiURLPrefix + apiSetUserEmailLocation, request);
		yield return w;
		
		if (w.error == null)
		{	
			JSONObject response = JSONObject.Parse(w.text);
			if(response.ContainsKey("error_msg"))
			{
				error ("Error caught: " + response["error_msg"].Str);
			}
		}else
		{
			error ("Error user_set_email: " + w.error);
		}
	}

	private void persistData()
	{
		PlayerPrefs.SetString("GameOps", _gameOpsData.ToString());
	}

	/// <summary>
	/// Calls FB.PublishInstall by reflection with one null argument and reports it in debug mode.
	/// </summary>
	private void onFBInitComplete()
	{
		log ("FB Init onFBInitComplete");	
		
		Type FBType = Type.GetType("FB"); 
		MethodInfo PublishInstallMethod = FBType.GetMethod("PublishInstall");
		PublishInstallMethod.Invoke(null, new object[1]);					
		
		debugMethodCalled("facebook_publish_install");
	}
	
	/// <summary>
	/// Wraps fbAuthCallback in a Facebook.FacebookDelegate by reflection and passes it, with the
	/// permissions, to FB.Login; nothing happens when the FB type is absent.
	/// </summary>
	private void fbLogin(string permissions="")
	{
		Type FBType = Type.GetType("FB");
		if(FBType != null)
		{
			Type FBDelegate = Type.GetType("Facebook.FacebookDelegate, IFacebook");
			
			MethodInfo authCallbackMethodInfo =  typeof(GameOps).GetMethod("fbAuthCallback", BindingFlags.NonPublic | BindingFlags.Instance);
			Delegate dele = Delegate.CreateDelegate(FBDelegate, this, authCallbackMethodInfo);

			MethodInfo LoginMethodInfo = FBType.GetMethod("Login");
			object[] parameters = new object[] {permissions, dele};
			LoginMethodInfo.Invoke(null, parameters);
			
			debugMethodCalled("facebook_login");
		}
	}

	private void fblogout()
	{
		Type FBType = Type.GetType("FB");
		if(FBType != null)
		{
			MethodInfo logoutMethodInfo = FBType.GetMethod("Logout");
			logoutMethodInfo.Invoke(null, new object[] {});
		}
	}
	
	/// <summary>
	/// On a logged-in result, the user_id parsed from the result text becomes _fbId, which events
	/// then carry and which save and load use as the default key. An error or cancelled login
	/// leaves _fbId unchanged.
	/// </summary>
	private void fbAuthCallback(object result)
	{
		Type FBResultClass = Type.GetType("FBResult, IFacebook"); 
		Type FBClass = Type.GetType("FB"); 

		if(FBResultClass != null)
		{
			PropertyInfo errorProp = FBResultClass.GetProperty("Error");
			PropertyInfo textProp = FBResultClass.GetProperty("Text");
			
			PropertyInfo isLoggedInProp = FBClass.GetProperty("IsLoggedIn");

			log ("FBResult: " + (string)textProp.GetValue(result, new object[]{}));
			if (errorProp.GetValue(result, null) != null)
			{
				error ("Error Response from FB:\n");
			}
			else if (!(bool)isLoggedInProp.GetValue(null, new object[]{}))
			{
				log ("Login FB cancelled by Player");
			}
			else if ((bool)isLoggedInProp.GetValue(null, new object[]{}))
			{
				string resultText = (string)textProp.GetValue(result, new object[]{});
				
				log ("Logged in FB successfully: " + resultText);
				
				JSONObject fbAuthResult = JSONObject.Parse(resultText);
				_fbId = fbAuthResult["user_id"].Str;
			}
		}
	}

	public void reportAppsFlyerEvent(string eventName, string eventValue)
	{
	}

	
	private void setPartialDataTrue()
	{
		_partialData = true;
		PlayerPrefs.SetInt("GameOps-UnsentEventsPartialData", 1);
	}

	/// <summary>
	/// Only debug builds write to the log.
	/// </summary>
	private void log(string msg)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log("[" + DateTime.UtcNow + "][GameOps]: " + msg);
		}
	}

	private void error(string msg)
	{
		if(Debug.isDebugBuild)
		{
			Debug.LogError("[GameOps]: " + msg);
		}
	}

	/// <summary>
	/// Pausing ends the session before the timers freeze, so session_end includes time up to the
	/// pause; resuming restarts every paused timer.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			SessionEnd();
		}
		
		pauseTimers(paused);
	}
	private void OnAppsflyerConversionDataReceived(string data)
	{
		// The parsed attribution data replaces the old data completely, and getEventsStaticParams
		// reads its campaign fields.
		_appsflyerConversionData = JSONObject.Parse(data);
	}

	//timer

	void startTimer(string key)
	{
		log ("Timer '" + key + "' started.");
		_timers.Remove(key);
		_timers.Add(key, new double[] {getTimestamp(), 0});
	}
	
	// Returns the current elapsed time in milliseconds
	double sampleTimer(string key, bool remove = false)
	{
		if(!_timers.ContainsKey(key))
		{
			return -1;
		}
		
		double elapsed = _timers[key][1];
		if(_timers[key][0] != 0)
		{
			elapsed += getTimestamp() - _timers[key][0];
		}
		
		if(remove)
		{
			_timers.Remove(key);
		}
		
		log ("Timer '" + key + "' sampled. Current elapsed time is " + elapsed);
		
		return elapsed;
	}
	
	// Returns the final elapsed time in milliseconds
	double stopTimer(string key)
	{
		log ("Timer '" + key + "' stopped");
		return sampleTimer(key, true);
	}

	/// <summary>
	/// Pausing moves the running span into the accumulated slot and zeroes the start; resuming sets
	/// a new start. A repeat in the same direction only logs.
	/// </summary>
	void pauseTimers(bool state)
	{
		foreach (string key in _timers.Keys)
		{
			double[] timer = _timers[key];
			if(state)
			{
				if(timer[0] != 0)
				{
					timer[1] += getTimestamp() - timer[0];
					timer[0] = 0;
					log ("Timer '" + key + "' paused at " + timer[1] + " ms");
				}else
				{
					log ("NOTE: Timer '" + key + "' attempt to pause at " + timer[1] + " **but was already paused**");
				}
			}else
			{
				if(timer[0] == 0)
				{
					timer[0] = getTimestamp();
					log ("Timer '" + key + "' unpaused at " + timer[1] + " ms");
				}else
				{
					log ("NOTE: Timer '" + key + "' attempt to unpause at " + timer[1] + " **but was already unpaused**");
				}
			}
		}	
	}
	
	//leaderboards
	void callReportScore(string board_id, int score, string user_id, string board_type)
	{
		StartCoroutine(reportScore(board_id, score, user_id, board_type));
	}
	
	/// <summary>
	/// POSTs one score to the scores "set" endpoint; board_type is sent as given, "max" by default.
	/// </summary>
	private IEnumerator reportScore(string board_id, int score, string user_id, string board_type)
	{
		
		WWWForm request = new WWWForm();
		request.AddField("domain", _domain);
		request.AddField("board_id", board_id);
		request.AddField("value", score);
		request.AddField("user_id", user_id);
		request.AddField("board_type", board_type);
		
		WWW w = new WWW(apiURLPrefix + apiScoresLocation + "set", request);
		yield return w;
		
		if (w.error == null)
		{
			log (" reported score successfuly");
		}else
		{
			error("Error reportScore: " + w.error);
		}
	}
	
	private void callGetScores(string board_id, List<string> user_ids, getScoresCallback callback)
	{
		StartCoroutine(getScores(board_id, user_ids, callback));
	}

	/// <summary>
	/// POSTs the board and a comma-joined list of user ids. The reply must be an array of [user id,
	/// score] pairs, and each score is cast to int. The callback runs only on success.
	/// </summary>
	private IEnumerator getScores(string board_id, List<string> user_ids, getScoresCallback callback)
	{		
		WWWForm request = new WWWForm();
		request.AddField("domain", _domain);
		request.AddField("board_id", board_id);
		if(user_ids != null)
		{
			request.AddField("user_ids", string.Join(",", user_ids.ToArray()));
		}

		WWW w = new WWW(apiURLPrefix + apiScoresLocation + "get", request);
		yield return w;
		
		if (w.error == null)
		{
			log (" got scores successfuly: " + w.text);
			
			var result = JSONArray.Parse(w.text);
			var scores = new List<KeyValuePair<string, int>>();
			foreach (JSONValue items in result)
			{
				JSONArray items_arr = items.Array;
				scores.Add(new KeyValuePair<string, int>(items_arr[0].Str, (int)items_arr[1].Number));
			}
			
			if(callback != null)
			{
				callback(scores);
			}
		}else
		{
			error("Error getScores: " + w.error);
		}
	}
}
