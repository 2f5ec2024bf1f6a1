/*
 * Runs app startup. Awake sets up services, rebuilds the boot UI and prepares stored user and
 * device data, and then Update advances a BootState machine one step per frame. On WebGL the
 * machine first waits until the page has reported its Facebook and Syranor status. It then starts
 * GameOps, sends the network initialize request and waits up to 10 seconds for the reply. A
 * successful reply loads the game config, store prices and restore data, starts purchasing and
 * ads, and then loads the "planet" scene no sooner than 3 seconds after Awake. A failure shows a
 * localized status and retries after a countdown, unless the failure reason blocks the retry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using TMPro;
using Boomlagoon.JSON;
using Firebase.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using KZUI;
using UnityEngine.SocialPlatforms;

using Facebook.Unity; // FB

public class BootManager : MonoBehaviour {
	/// <summary>
	/// Set in every Awake, so after a reboot it refers to the newest BootManager.
	/// </summary>
	public static BootManager Instance { get; private set; }

	/// <summary>
	/// A redirect host received from the server takes priority over the host chosen in the
	/// inspector; a null or empty redirect falls back to serverPath.
	/// </summary>
	public static string ServerPath {
		get {
			return string.IsNullOrEmpty(redirectServerPath) ? serverPath : redirectServerPath;
		}
	}

	public static string ClientVersion { get { return clientVersion; } }

	/// <summary>
	/// Both values come from the initialize response and are reset to null when the response lacks
	/// the key, so data from an earlier boot is not kept in these statics.
	/// </summary>
	public static JSONObject RestoredStealData { get { return restoredStealData; } }
	public static JSONObject RestoredAttackData { get { return restoredAttackData; } }

	[DllImport("__Internal")]
	private static extern void _EnableLocalNotificationIOS8();

	/// <summary>
	/// When set, Awake wipes all PlayerPrefs before any of them are read.
	/// </summary>
	public bool resetUser;
	/// <summary>
	/// When non-empty, Awake stores this id as the user and shows a warning label; after it is
	/// cleared again, the next boot wipes all PlayerPrefs once.
	/// </summary>
	public string loadUserId;

	public ServerName server;
	public string customServer;
	public string version;

	private TextMeshProUGUI status;
	private TextMeshProUGUI tips;
	/// <summary>
	/// Tip keys run from boot_tip_0 to boot_tip_{tipsAmount-1}.
	/// </summary>
	private int tipsAmount = 3;
	/// <summary>
	/// Count of trailing dots on screen, from 0 to 3; StatusText and UpdateStatusText both use it.
	/// </summary>
	private int currStatusTextDots = 0;
	private GameObject updateButton;

	private string failureReason;
	private string serverMessage;
	/// <summary>
	/// Realtime deadline: in ServerConnecting it ends the wait for a reply, and in
	/// ServerErrorOccured it ends the countdown to the next retry.
	/// </summary>
	private float retryTimestamp;

	private bool loadPlanetSceneStarted;
	/// <summary>
	/// timeoutOccured records that a timeout has happened at all; firstTimeout stays true only
	/// while the latest timeout is the first one.
	/// </summary>
	private bool firstTimeout;
	private bool timeoutOccured;

	/// <summary>
	/// Time.time at Awake, used to keep the boot screen up for at least 3 seconds.
	/// </summary>
	private float awakeTime;

	/// <summary>
	/// Drives Update; it is NonSerialized so the inspector never sets it.
	/// </summary>
	[NonSerialized]
	public BootState bootState;

	/// <summary>
	/// The Custom entry is added in Awake from customServer.
	/// </summary>
	Dictionary<ServerName, string> serverPaths = new Dictionary<ServerName, string>() {
		{ ServerName.Local, "http://localhost:9292/" },
		{ ServerName.Dev, "http://greedygodsdev.example/" },
		{ ServerName.Prod, "http://greedygodsprod.example/" },
	};
	static string serverPath;
	static string redirectServerPath = null;

	/// <summary>
	/// True from the moment the initialize request is sent until its callback runs; a timeout in
	/// that window waits again instead of sending a duplicate request.
	/// </summary>
	bool isInitializeRequestInProcess = false;
	static string clientVersion;
	static JSONObject restoredStealData;
	static JSONObject restoredAttackData;

	/// <summary>
	/// Set by SetIsFB and SyranorInitDone from the web page; as statics they keep their values
	/// across reboots.
	/// </summary>
	public static bool IsSyranor = false;
	public static string SyranorUserID = null;
	public static string SyranorSessionKey = null;
	public static string SyranorSessionID = null;
	public static bool IsFB = false;
	/// <summary>
	/// Boot restarts from GameOps only when this list has no pending JS responses left. The web page
	/// sends each one once, at the first boot, so the list outlives a reboot.
	/// </summary>
	static List<BootJSResponse> m_jsResponseBeforeInitialize = new List<BootJSResponse>() { BootJSResponse.IsFB, BootJSResponse.SyranorInit };
	
	/// <summary>
	/// ErrorHandler.Init runs first so its counters and debug info are reset before anything else
	/// can log.
	/// </summary>
	void Awake() {
		Singleton<ErrorHandler>.Instance.Init();

		bootState = BootState.GameOpsReadyToConnect;
		// On WebGL the machine idles until both page responses arrive; on a reboot the list is
		// already empty, so boot continues straight away.
		if (Application.platform == RuntimePlatform.WebGLPlayer && m_jsResponseBeforeInitialize.Count > 0) {
			bootState = BootState.WaitingForJSResponses;
		}

		Instance = this;

		clientVersion = version;

		// This must run before the lookup so that server = Custom resolves to customServer.
		serverPaths[ServerName.Custom] = customServer;
		serverPath = serverPaths[server];

		FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

		new GameObject("FabricInit").AddComponent<Fabric.Internal.FabricInit>();

		new GameObject("CrashlyticsInit").AddComponent<Fabric.Internal.Crashlytics.CrashlyticsInit>();

		GameObject appsFlyer = new GameObject("AppsFlyerTrackerCallbacks");
		appsFlyer.AddComponent<AppsFlyerTrackerCallbacks>();
		appsFlyer.AddComponent<AppsFlyerTracker>();

		Instantiate(Resources.Load("Boot/BranchIO"));

		// Cached downloads expire after 7 days: 7 × 24 × 3600 = 604800 seconds.
		Caching.expirationDelay = 7 * 24 * 3600;
		
		// A BootContainer kept alive from an earlier boot by DontDestroyOnLoad is destroyed here,
		// so only one copy exists.
		GameObject bootContainer = GameObject.Find("BootContainer");
		if (bootContainer != null) {
			Utils.Destroy(bootContainer);
		}
		bootContainer = Instantiate(Resources.Load("Boot/BootContainer")) as GameObject;
		bootContainer.name = "BootContainer";
		DontDestroyOnLoad(bootContainer);

		GameObject loadUserIdWarning = bootContainer.transform.Find("Canvas/LoadUserIdWarning").gameObject;
		loadUserIdWarning.SetActive(false);

		// The update message, tips and status labels are found by fixed child paths in the prefab.
		updateButton = bootContainer.transform.Find("UpdateMessage").gameObject;
		updateButton.SetActive(false);
		updateButton.GetComponent<Message>().AddOnMainBtnClick(OnUpdateClicked);

		tips = bootContainer.transform.Find("Canvas/TipsMessage").gameObject.GetComponent<TextMeshProUGUI>();
		status = bootContainer.transform.Find("Canvas/StatusMessage").gameObject.GetComponent<TextMeshProUGUI>();

		if (resetUser) {
			PlayerPrefs.DeleteAll();
		}

		bool loadUserIdOnce = PlayerPrefsX.GetBool("userIdLoaded");

		// Once loadUserId has been cleared after a debug user was loaded, the whole store is wiped
		// so that user's data is not carried over.
		if (String.IsNullOrEmpty(loadUserId) && loadUserIdOnce) {
			PlayerPrefsX.SetBool("userIdLoaded", false);
			PlayerPrefs.DeleteAll();
		}

		if (!String.IsNullOrEmpty(loadUserId)) {
			PlayerPrefsX.SetBool("userIdLoaded", true);
			PlayerPrefs.SetString("userID", loadUserId);
			PlayerPrefs.SetString("userToken", "YOUR_DEBUG_USER_TOKEN");
			loadUserIdWarning.SetActive(true);
		}

		Screen.orientation = ScreenOrientation.Landscape;
		Screen.orientation = ScreenOrientation.Portrait;

		awakeTime = Time.time;
		// Random.Range with int arguments excludes the maximum, so with tipsAmount 3 it picks 0, 1
		// or 2, for example boot_tip_1.
		tips.text = Localize.Get("boot_tip_" + Mathf.RoundToInt(UnityEngine.Random.Range(0, tipsAmount)));

		// The device id is read once and then kept; if the Android Java bridge call throws, "-1"
		// is stored instead.
		if (!PlayerPrefs.HasKey("deviceID")) {
			try {
				AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");

				AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
				string android_id = secure.CallStatic<string>("getString", contentResolver, "android_id");

				PlayerPrefs.SetString("deviceID", android_id);
			}
			catch {
				Debug.LogError("Can't get device id");
				PlayerPrefs.SetString("deviceID", "-1");
			}
		} 

		// The push manager is created only if no earlier boot made one; DontDestroyOnLoad keeps it
		// alive, so a reboot does not add a second one.
		if(GameObject.Find("PushNotificationsManager") == null) {
			GameObject pushManager = new GameObject("PushNotificationsManager");
			DontDestroyOnLoad(pushManager);

			CrossPlatformPushNotificationController crossPlatformPushNotificationController = pushManager.AddComponent<CrossPlatformPushNotificationController>();
			crossPlatformPushNotificationController.Init();
			
			PushNotifications pushNotifications = pushManager.AddComponent<PushNotifications>();
			pushNotifications.Init();
		}
		
		Singleton<AppStateManager>.Instance.Init();

		// MasterAudio prefab loader
		GameObject masterAudio = Instantiate(Resources.Load("Boot/MasterAudio")) as GameObject;
		DontDestroyOnLoad(masterAudio);

		// The setter resizes the status label, so this must come after the label lookup above.
		StatusText = Localize.Get("loading");

		loadPlanetSceneStarted = false;
	}

	/// <summary>
	/// Only the exact string "true" sets IsFB. The IsFB entry is removed from the pending list when
	/// Facebook init finishes (plus login, if the user was not logged in), or at once when not on
	/// Facebook. The login callback continues boot whatever the login result.
	/// </summary>
	public void SetIsFB(string isFB) {
		IsFB = isFB == "true";

		System.Action onFBInitDone = () => {
			m_jsResponseBeforeInitialize.Remove(BootJSResponse.IsFB);
			if (m_jsResponseBeforeInitialize.Count == 0) {
				bootState = BootState.GameOpsReadyToConnect;
			}
		};

		if (IsFB) {
			FacebookConnect.Init(() => {
				if (FB.IsLoggedIn) {
					onFBInitDone();
				}
				else {
					FB.LogInWithReadPermissions(FacebookConnect.Permissions, r => {
						onFBInitDone();
					});
				}
			});
		}
		else {
			onFBInitDone();
		}
	}

	/// <summary>
	/// Expects fields joined by "!@!": a flag, then user id, session key and session id. When the
	/// flag is "true", at least four fields must be present. For example, "false" splits into one
	/// field and leaves IsSyranor false.
	/// </summary>
	public void SyranorInitDone(string syranorDataString) {
		Singleton<ErrorHandler>.Instance.errorDebugInfo["syranor_wrapper_call_from"] = "SyranorWrapper.init";
		string[] syranorDataSplit = syranorDataString.Split(new string[] { "!@!" }, StringSplitOptions.None);
		IsSyranor = syranorDataSplit[0] == "true";
		if (IsSyranor) {
			SyranorUserID = syranorDataSplit[1];
			SyranorSessionKey = syranorDataSplit[2];
			SyranorSessionID = syranorDataSplit[3];
		}
		
		// Whichever of the two page callbacks arrives last moves boot on to GameOps.
		m_jsResponseBeforeInitialize.Remove(BootJSResponse.SyranorInit);
		if (m_jsResponseBeforeInitialize.Count == 0) {
			bootState = BootState.GameOpsReadyToConnect;
		}
	}



	/// <summary>
	/// A new value is first written with three dots so the label's widest form can be measured. The
	/// width is then fixed to that size, and the text is rewritten with the current dot count so it
	/// does not shift as the dots animate. Assigning the same value again does nothing.
	/// </summary>
	private string StatusText {
		get { return statusText; }
		set {
			if (statusText != value) {
				statusText = value;
				status.text = statusText + "...";
				var textWidth = LayoutUtility.GetPreferredWidth(status.rectTransform);
				status.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textWidth + 1); // +1 to avoid initial 3 dots
				StringBuilder newStatusText = new StringBuilder(statusText);
				for (int i = 0; i < currStatusTextDots; i++) {
					newStatusText.Append(".");
				}
				status.text = newStatusText.ToString();
			}
		}
	}
	private string statusText;
	
	void Start() {
		Singleton<SoundManager>.Instance.Init();
	}

	void OnUpdateClicked() {
		// The click is reported only when GameOps is ready; the store page opens either way.
		if (GameOps.Status == GameOps.GameOpsStatus.INITIALIZED) {
			GameOps.ReportEvent("update_client_clicked");
		}
		Application.OpenURL("market://details?id=com.telnotix.greedygods");
	}

	/// <summary>
	/// On a reboot GameOps is already initialized, so the config handler is called directly;
	/// otherwise it subscribes to onConfigLoad. Either way the state moves to ServerReadyToConnect
	/// at once, without waiting for the config.
	/// </summary>
	void InitGameOps() {
		Debug.Log(Time.time + " BootManager::InitGameOps");
		if (GameOps.Status == GameOps.GameOpsStatus.INITIALIZED) {
			OnGameConfigLoaded(null);
		}
		else {
			GameOps.Init(
				"tiny_islands",
				ClientVersion,
				"{}",
				"{}"
			);
			GameOps.onConfigLoad += OnGameConfigLoaded;
		}
		bootState = BootState.ServerReadyToConnect;
	}

	void OnGameConfigLoaded(JSONObject config) {
		Debug.Log(Time.time + " BootManager::OnGameConfigLoaded");
	}

	/// <summary>
	/// Update calls this once per connection attempt; HandleTimeout checks the 10-second deadline
	/// while the state is ServerConnecting.
	/// </summary>
	void InitializeNetwork() {
		Debug.Log(Time.time + " BootManager::InitializeNetwork");
		bootState = BootState.ServerConnecting;
		retryTimestamp = Time.realtimeSinceStartup + 10f;

		Debug.Log($"user id: {UserState.CurrentPlayer.userID}\npush token {Singleton<PushNotifications>.Instance.GetPushToken()}\ndevice id {PlayerPrefs.GetString("deviceID")}");

		// The callback stores its result in PlayerPrefs; the Initialize call below sends whatever
		// value is stored at the moment it runs.
		Application.RequestAdvertisingIdentifierAsync(
			(string advertisingID, bool trackingEnabled, string errorMsg) => {
				if(advertisingID != null && advertisingID != string.Empty) {
					PlayerPrefs.SetString("advertisingID", advertisingID);
				}
			}
		);
		
		string haveAdRewardID = null;
		string haveAdRewardTime = null;
		// A pending ad reward saved earlier is sent with the request and cleared after a
		// successful reply.
		if (PlayerPrefsX.GetBool("haveAdReward")) {
			haveAdRewardID = PlayerPrefs.GetString("haveAdRewardID");
			haveAdRewardTime = PlayerPrefs.GetInt("haveAdRewardTime").ToString();
		}

		isInitializeRequestInProcess = true;
		
		Singleton<NetworkManager>.Instance.Initialize(
			"0",
			Singleton<PushNotifications>.Instance.GetPushToken(),
			PlayerPrefs.GetString("deviceID"),
			PlayerPrefs.GetString("advertisingID"),
			haveAdRewardID,
			haveAdRewardTime,
			PlayerPrefsX.GetBool("StealInProgress", false),
			PlayerPrefsX.GetBool("AttackInProgress", false),
			OnNetworkInitialized
		);
	}

	/// <summary>
	/// Handles the initialize reply and moves the machine to Done, back to ServerReadyToConnect on
	/// a redirect, or to ServerErrorOccured.
	/// </summary>
	void OnNetworkInitialized(NetworkResponse response) {
		Debug.Log(Time.time + " BootManager::OnNetworkInitialized");
		
		if (response.IsSuccessful) {
			if (response.ResponseData.ContainsKey("serverPath")) {
				string newServerPath = response.ResponseData.GetString("serverPath");
				// A different host in the reply makes Update send a fresh request to it on the
				// next frame. A reply naming the inspector host clears the redirect. This path
				// returns before the boot event is reported.
				if (!string.IsNullOrEmpty(newServerPath) && newServerPath != ServerPath) {
					redirectServerPath = (newServerPath == serverPath ? null : newServerPath);
					bootState = BootState.ServerReadyToConnect;
					return;
				}
			}

			Debug.Log("User successfully loaded, ID: " + UserState.CurrentPlayer.userID);
			
			PlayerPrefsX.SetBool("haveAdReward", false);
			PlayerPrefs.DeleteKey("haveAdRewardID");
			PlayerPrefs.DeleteKey("haveAdRewardTime");
			
			if (response.ResponseData.ContainsKey("rewarded_extra_data")) {
				JSONObject data = response.ResponseData.GetObject("rewarded_extra_data");
				int productAmount = data.GetInt("productAmount");
				// productType must be the name of a PrizeType member, or Enum.Parse throws.
				PrizeType productType = (PrizeType)Enum.Parse(typeof(PrizeType), data.GetString("productType"));
				FreeOffer.SetAnimationFromInitialized(productAmount, productType);
			}

			GameConfig.Instance.Init(response.ResponseData.GetObject("gameConfig"));
			// For each store item whose productId appears in the extra data, priceUSD is copied,
			// and the localized price string too when it is present.
			if (response.ResponseData.ContainsKey("iapStoreExtraData")) {
				JSONObject extraData = response.ResponseData.GetObject("iapStoreExtraData");
				foreach (StoreItemConfig iapItemConfig in GameConfig.Instance.storeItems.Values) {
					if (extraData.ContainsKey(iapItemConfig.productId)) {
						JSONObject priceInfo = extraData.GetObject(iapItemConfig.productId);
						if (priceInfo.ContainsKey("localizedPriceString")) {
							iapItemConfig.localizedPriceString = priceInfo.GetString("localizedPriceString");
						}
						iapItemConfig.priceUSD = priceInfo.GetFloat("priceUSD");
					}
				}
			}

			// On the Facebook web path, SetIsFB has already initialized the SDK; otherwise it is
			// initialized now and the follow-up runs from the init callback.
			if (IsFB) {
				FacebookConnect.AfterInitAndNetworkInitialized();
			}
			else {
				FacebookConnect.Init(FacebookConnect.AfterInitAndNetworkInitialized);
			}

			bootState = BootState.Done;
			StatusText = Localize.Get("loading");

			AppsFlyerTracker.instance.SendConversionDataToServer();
			BranchTracker.instance.SendConversionDataToServer();

			if (Purchaser.IsSupported) {
				// Gathers every product id from the store config to register with purchasing.
				string[] allStoreProductIds = new string[GameConfig.Instance.storeItems.Keys.Count];
				GameConfig.Instance.storeItems.Keys.CopyTo(allStoreProductIds, 0);
				Singleton<Purchaser>.Instance.InitializePurchasing(allStoreProductIds);
			}

			HeyzapAdsWrapper.Start("YOUR_HEYZAP_PUBLISHER_ID");
			HZIncentivizedAdWrapper.Fetch();

			if (response.ResponseData.ContainsKey("restoreStealData")) {
				restoredStealData = response.ResponseData.GetObject("restoreStealData");
			}
			else {
				restoredStealData = null;
			}

			if (response.ResponseData.ContainsKey("restoreAttackData")) {
				restoredAttackData = response.ResponseData.GetObject("restoreAttackData");
			}
			else {
				restoredAttackData = null;
			}

			SocialManager.Create();
		}
		else {
			bootState = BootState.ServerErrorOccured;
			failureReason = response.FailureReason;
			// Starts a 10-second countdown; HandleErrorOccurred retries once 1 second or less
			// remains, about 9 seconds from now.
			retryTimestamp = Time.realtimeSinceStartup + 10f;

			if (response.ResponseData != null && response.ResponseData.ContainsKey("message")) {
				serverMessage = response.ResponseData.GetString("message");
			}
		}

		isInitializeRequestInProcess = false;

		Dictionary<string, object> eventArgs = new Dictionary<string, object>();
		eventArgs["success"] = response.IsSuccessful;
		eventArgs["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		GameOpsUtils.ReportEvent("boot", eventArgs);
	}

	void Update() {
		// The WaitingForJSResponses state has no branch, so while waiting only the dots animate.
		if (bootState == BootState.GameOpsReadyToConnect) { InitGameOps(); }
		else if (bootState == BootState.ServerReadyToConnect) { InitializeNetwork(); }
		else if (bootState == BootState.ServerConnecting) { HandleTimeout(BootState.ServerErrorOccured); }
		else if (bootState == BootState.ServerErrorOccured) { HandleErrorOccurred(); }
		else if (bootState == BootState.Done) { HandleDone(); }
		
		UpdateStatusText();
	}

	/// <summary>
	/// Acts only once the deadline has passed. The first timeout sets both flags; later timeouts
	/// clear firstTimeout.
	/// </summary>
	void HandleTimeout(BootState errorBootState) {
		if (Time.realtimeSinceStartup > retryTimestamp) {
			bootState = errorBootState;
			failureReason = "connection_timeout";
			if (!timeoutOccured) {
				timeoutOccured = firstTimeout = true;
			}
			else {
				firstTimeout = false;
			}
		}
	}

	/// <summary>
	/// Runs every frame in the error state: it shows a message for the failure reason and retries
	/// once at most 1 second of the countdown remains. Reasons that reset remainingTime to 10 on
	/// every frame never reach that point, so boot stays on their message.
	/// </summary>
	void HandleErrorOccurred() {
		float remainingTime = Mathf.Max(0.0f, retryTimestamp - Time.realtimeSinceStartup);

		if (failureReason == "session_invalid") {
			StatusText = Localize.Get("invalid_token_message");
		}
		else if (failureReason == "user_not_found") {
			StatusText = Localize.Get("error_user_not_found_message");
		}
		else if (failureReason == "client_obsolete") {
			remainingTime = 10f;
			updateButton.transform.Find("Canvas/Frame/Content").GetComponent<KZText>().text = Localize.Get("update_required_content");
			updateButton.transform.Find("Canvas/Frame/Button/Text").GetComponent<KZText>().text = Localize.Get("update");
			updateButton.SetActive(true);

			StatusText = Localize.Get("update_required");
		}
		else if (failureReason == "more_islands_then_max_on_web") {
			remainingTime = 10f;
			Transform transform = updateButton.transform.Find("Canvas/Frame/Content");
			transform.localPosition = Vector3.down * 20f;
			transform.GetComponent<KZText>().text = Localize.Get("more_islands_then_max_on_web_content");
			updateButton.transform.Find("Canvas/Frame/Button").gameObject.SetActive(false);

			StatusText = Localize.Get("update_required");
			updateButton.SetActive(true);
		}
		else if (failureReason == "game_config_changed") {
			// The stored config hash is cleared before the automatic retry.
			GameConfig.Instance.configHash = null;

			StatusText = Localize.Get("applying_changes");
		}
		else if (failureReason == "connection_failure") {
			StatusText = Localize.Get("cant_connect_to_server");
		}
		else if (failureReason == "server_shutdown") {
			remainingTime = 10f;
			StatusText = string.IsNullOrEmpty(serverMessage) ? Localize.Get("server_down_message") : serverMessage;
		}
		else if (failureReason == "connection_timeout" && (!timeoutOccured || firstTimeout)) {
		}
		else {
			StatusText = Localize.Get("cant_connect_to_server");
		}

		// Example: a failure at realtime 100 sets retryTimestamp to 110; at 109.2, remainingTime
		// is 0.8 and the retry starts.
		if (remainingTime <= 1.0f) {
			// If the earlier request is still outstanding, boot waits another 10 seconds for it
			// instead of sending a duplicate.
			if (isInitializeRequestInProcess) {
				bootState = BootState.ServerConnecting;
				retryTimestamp = Time.realtimeSinceStartup + 10f;
			}
			else {
				bootState = BootState.ServerReadyToConnect;
			}
		}
	}

	void HandleDone() {
		// Update calls this on every frame in Done; the flag makes sure the scene load is
		// scheduled only once.
		if (!loadPlanetSceneStarted) {
			loadPlanetSceneStarted = true;

			// AllDoneMessageShown is reset unless the player's current island is the last one in
			// islandOrder.
			if (PlayerPrefs.GetInt("AllDoneMessageShown") != 0 && GameConfig.Instance.islandOrder[GameConfig.Instance.islandOrder.Count - 1] != UserState.CurrentPlayer.currIsland.islandName) {
				PlayerPrefs.SetInt("AllDoneMessageShown", 0);
			}

			// Keeps the boot screen up for at least 3 seconds after Awake: if 1.2 seconds have
			// passed, the delay is 1.8 seconds, and after 3 seconds it is 0.
			float timeToCoverBoot = Mathf.Max(0, 3.0f - Time.time + awakeTime);

			Utils.DelayedCall(transform, timeToCoverBoot, GoToIslandScene);
		}
	}

	void GoToIslandScene() {
		Debug.Log("Loading to planet scene");

		// Counts the launches that reach the island scene.
		int countSessions = PlayerPrefs.GetInt("SessionCount", 0);
		PlayerPrefs.SetInt("SessionCount", countSessions + 1);

		SceneManager.LoadScene("planet");
	}

	void UpdateStatusText() {
		// Cycles through 0, 1, 2 and 3 dots, one step every half second. For example, at Time.time
		// 1.7 the value is 3, and at 2.1 it wraps to 0. The text is rebuilt only when the count
		// changes.
		int newDots = Mathf.FloorToInt(Time.time * 2) % 4;
		if (newDots != currStatusTextDots) {
			currStatusTextDots = newDots;
			StringBuilder newStatusText = new StringBuilder(statusText);
			for (int i = 0; i < currStatusTextDots; i++) {
				newStatusText.Append(".");
			}
			status.text = newStatusText.ToString();
		}
	}
}
