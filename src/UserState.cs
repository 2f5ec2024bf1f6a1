/*
 * Holds one player's profile as public fields, filled from a server JSON object by InitFromJson.
 * That method copies only the keys that are present, so a partial object updates the fields it
 * names and leaves the rest as they were. A lazily created static CurrentPlayer seeds its id and
 * token from PlayerPrefs. Other instances can be built for other users with isMe set to false.
 * Derived members read GameConfig tables, ToDictionary flattens a subset of fields into prefixed
 * keys, and lastAvailableIsland caches the furthest island the client version allows.
 * islandHistory and currIsland are set only when the JSON includes "islands", so members that read
 * them need such a call first.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Boomlagoon.JSON;
using UnityEngine;

public class UserState {
    /// <summary>
    /// Backing field for CurrentPlayer, created on first access and then reused.
    /// </summary>
    private static UserState currentPlayer;
    /// <summary>
    /// These two flags start true and stay so unless the JSON sends them.
    /// </summary>
    public bool IsWrathStealNotificationsEnabled = true;
    public bool IsGeneralNotificationsEnabled = true;
    public string stateHash;
    public string userName;
    public List<IslandState> islandHistory;
    /// <summary>
    /// The inbox starts as an empty list, so its count can be read before any JSON has arrived.
    /// </summary>
    public List<JSONObject> inboxMessages = new List<JSONObject>();
    public int gemsBalance;
    public int goldBalance;
    public int spinsBalance;
    public int spinsRefillTime;
    public int lastActiveTime;
    public int firstIslandCompleteTime;
    public bool neverShowRatePopup;
	public int RatePopupState;
    public int LikePopupState;
    public int spinCount;
    public int spinPacks;
    public bool isLoginDialogShown;
    public int buildingsPurchased;
    public int stealsCompleted;
    public long leaderboardGold;
    public JSONArray newFbFriends = new JSONArray();
    public Dictionary<string, int> canWatchRewardedVideoTimes;

    public string userToken;
    public IslandState currIsland;
    public JSONObject counters = new JSONObject();
    public JSONObject specialOffer = new JSONObject();
    public JSONObject tutorialState = new JSONObject();
    public string userID;
    public string fbUserID;
    public List<string> fbFriendIds;
    public int syranorPendingPurchasesAmount;
    public int gloryPoints;
    public int activeChargedTile;
    public int activeRouletteGoldTiles;
    public int activeStealMinMaxGold;
    public int activeStealBonusMultiplier;

    public int boosterLevel;
    public int shields;
    public int rank;
    public int ChargedTileCount {
        get {
            // Worked example: with gloryPoints 250 and a divisor of 100 the result is 2 + 1 = 3.
            // The + 1 means a player with no glory still counts one charged tile.
            return Mathf.FloorToInt(gloryPoints / GameConfig.Instance.rouletteChargedTileGlory) + 1;
        }
    }
    public int giftsPendingAmount;
    public bool gotFreeSpins;
    public bool gotInstallFromWebReward;
    public Dictionary<string, object> cachedValues = new Dictionary<string, object>();
    private int estimatedMaxSpinsTime;
    public RouletteTileState rouletteChargedTile;

    private bool isMe;
	public bool IsMe
	{
		get
		{
			return isMe;
		}
	}

    public IslandConfig currIslandConfig {
        // Throws a NullReferenceException while currIsland is unset.
        get { return GameConfig.Instance.islands[currIsland.islandName]; }
    }

    public static UserState CurrentPlayer {
		get {
			// The first read creates the player and fills userID and userToken from PlayerPrefs
			// only when those keys exist. Later reads return the same object.
			if (currentPlayer == null)
			{
				currentPlayer = new UserState();
				Debug.Log("User id in player prefs: " + PlayerPrefs.GetString("userID"));
				if (PlayerPrefs.HasKey("userID")) {
					currentPlayer.userID = PlayerPrefs.GetString("userID");
				};
				if (PlayerPrefs.HasKey("userToken")) {
					currentPlayer.userToken = PlayerPrefs.GetString("userToken");
				};
			}
			
			return currentPlayer;
			
		}
	}

    /// <summary>
    /// Each field is overwritten only when its key is present, so missing keys keep earlier or
    /// default values, while isMe is set on every call. Some JSON keys differ from the field names:
    /// loginDialogShown maps to isLoginDialogShown and isNeverShowRatePopup to neverShowRatePopup.
    /// </summary>
    public void InitFromJson(JSONObject json, bool isMe) {
        this.isMe = isMe;

        if (json.ContainsKey("id")) {
            this.userID = json.GetString("id");
        }
        if (json.ContainsKey("stateHash")) {
            this.stateHash = json.GetString("stateHash");
        }
        if (json.ContainsKey("spinPacks")) {
            this.spinPacks = json.GetInt("spinPacks");
        }
        if (json.ContainsKey("userName")) {
            this.userName = json.GetString("userName");
        }
        if (json.ContainsKey("fbUserID")) {
            this.fbUserID = json.GetString("fbUserID");
        }
        if (json.ContainsKey("goldBalance")) {
            this.goldBalance = json.GetInt("goldBalance");
        }
        if (json.ContainsKey("gemsBalance")) {
            this.gemsBalance = json.GetInt("gemsBalance");
        }
        if (json.ContainsKey("spinsBalance")) {
            this.spinsBalance = json.GetInt("spinsBalance");
        }
        if (json.ContainsKey("spinsRefillTime")) {
            this.spinsRefillTime = json.GetInt("spinsRefillTime");
        }
        if (json.ContainsKey("lastActiveTime")) {
            this.lastActiveTime = json.GetInt("lastActiveTime");
        }
        if (json.ContainsKey("firstIslandCompleteTime")) {
            this.firstIslandCompleteTime = json.GetInt("firstIslandCompleteTime");
        }
        if (json.ContainsKey("tutorialState")) {
            this.tutorialState = json.GetObject("tutorialState");
        }
        if (json.ContainsKey("gloryPoints")) {
            this.gloryPoints = json.GetInt("gloryPoints");
        }
        if (json.ContainsKey("activeChargedTile")) {
            this.activeChargedTile = json.GetInt("activeChargedTile");
        }
        if (json.ContainsKey("activeRouletteGoldTiles")) {
            this.activeRouletteGoldTiles = json.GetInt("activeRouletteGoldTiles");
        }
        if (json.ContainsKey("activeStealMinMaxGold")) {
            this.activeStealMinMaxGold = json.GetInt("activeStealMinMaxGold");
        }
        if (json.ContainsKey("activeStealBonusMultiplier")) {
            this.activeStealBonusMultiplier = json.GetInt("activeStealBonusMultiplier");
        }
        if (json.ContainsKey("boosterLevel")) {
            this.boosterLevel = json.GetInt("boosterLevel");
        }
        if (json.ContainsKey("shields")) {
            this.shields = json.GetInt("shields");
        }
        if (json.ContainsKey("spinCount")) {
            this.spinCount = json.GetInt("spinCount");
        }
        if (json.ContainsKey("loginDialogShown")) {
            this.isLoginDialogShown = json.GetBoolean("loginDialogShown");
        }
        if (json.ContainsKey("isWrathStealNotificationsEnabled")) {
            this.IsWrathStealNotificationsEnabled = json.GetBoolean("isWrathStealNotificationsEnabled");
        }
        if (json.ContainsKey("isGeneralNotificationsEnabled")) {
            this.IsGeneralNotificationsEnabled = json.GetBoolean("isGeneralNotificationsEnabled");
        }
        if (json.ContainsKey("isNeverShowRatePopup")) {
            this.neverShowRatePopup = json.GetBoolean("isNeverShowRatePopup");
        }
        if (json.ContainsKey("ratePopupState")) {
            this.RatePopupState = json.GetInt("ratePopupState");
        }
        if (json.ContainsKey("likePopupState")) {
            this.LikePopupState = json.GetInt("likePopupState");
        }
        if (json.ContainsKey("syranorPendingPurchasesAmount")) {
            this.syranorPendingPurchasesAmount = json.GetInt("syranorPendingPurchasesAmount");
        }

        // The dictionary is rebuilt from scratch rather than merged, so entries missing from this
        // JSON are dropped.
        if (json.ContainsKey("canWatchRewardedVideoTimes")) {
            this.canWatchRewardedVideoTimes = new Dictionary<string, int>();
            JSONObject dict = json.GetObject("canWatchRewardedVideoTimes");
            foreach (var pair in dict) {
                this.canWatchRewardedVideoTimes[pair.Key] = pair.Value.Int;
            }
        }

        // The whole counters object is replaced. The two cached counts change only when their
        // sub-keys are present and otherwise keep their previous values.
        if (json.ContainsKey("counters")) {
            counters = json.GetObject("counters");
            if (counters.ContainsKey("BuildingsPurchased")) {
                this.buildingsPurchased = counters.GetInt("BuildingsPurchased");
            }
            if (counters.ContainsKey("StealsCompleted")) {
                this.stealsCompleted = counters.GetInt("StealsCompleted");
            }
        }
        if (json.ContainsKey("leaderboardGold")) {
            this.leaderboardGold = json.GetLong("leaderboardGold");
        }
        if (json.ContainsKey("rank")) {
            // Stored one higher than the server's value, so a server rank of 0 becomes 1.
            // ToDictionary reports this shifted value.
            this.rank = json.GetInt("rank") + 1;
        }

        if (json.ContainsKey("giftsPendingAmount"))
        {
            this.giftsPendingAmount = json.GetInt("giftsPendingAmount");
        }
        if (json.ContainsKey("gotFreeSpins"))
        {
            this.gotFreeSpins = json.GetBoolean("gotFreeSpins");
        }
        if (json.ContainsKey("gotInstallFromWebReward"))
        {
            this.gotInstallFromWebReward = json.GetBoolean("gotInstallFromWebReward");
        }

        // The inbox is replaced, not appended to.
        if (json.ContainsKey("inboxMessages")) {
            inboxMessages = new List<JSONObject>();
            var inbox = json.GetArray("inboxMessages");
            foreach (JSONValue message in inbox) {
                this.inboxMessages.Add(message.Obj);
            }
        }

        if (json.ContainsKey("newFbFriends")) {
            this.newFbFriends = json.GetArray("newFbFriends");
        }

        // The offer is stored before the roulette is told to refresh, so InitSpecialOffer sees the
        // new data. The null checks skip the refresh when the GameManager or its roulette does not
        // exist yet.
        if (json.ContainsKey("specialOffer")) {
            this.specialOffer = json.GetObject("specialOffer");
            if (GameManager.Instance != null && GameManager.Instance.roulette != null) {
                GameManager.Instance.roulette.InitSpecialOffer();
            }
        }

        // The last entry of the array becomes the current island. An empty array throws, because
        // index Count - 1 is then -1.
        if (json.ContainsKey("islands")) {
            JSONArray islands = json.GetArray("islands");
            islandHistory = new List<IslandState>();
            foreach (JSONValue island in islands) {
                var islandJson = island.Obj;
                var s = new IslandState(islandJson, isMe);
                islandHistory.Add(s);
            }

            currIsland = islandHistory[islandHistory.Count - 1];
        }

        if (json.ContainsKey("fbFriendIds")) {
            fbFriendIds = new List<string>();
            JSONArray fbUserIdsArray = json.GetArray("fbFriendIds");
            foreach (JSONValue fbUserId in fbUserIdsArray) {
                fbFriendIds.Add(fbUserId.Str);
            }
        }

        // Only the last charged tile in the array is kept, and an empty array clears it to null. A
        // missing key leaves the previous tile in place.
        if (json.ContainsKey("rouletteChargedTiles")) {
            var chargedTilesJsonArray = json.GetArray("rouletteChargedTiles");
            if (chargedTilesJsonArray.Length > 0) {
                rouletteChargedTile = new RouletteTileState(chargedTilesJsonArray[chargedTilesJsonArray.Length - 1].Obj);
            }
            else {
                rouletteChargedTile = null;
            }
        }
    }

    /// <summary>
    /// Adds the upgrade level of every zone type on every island in the history. Each zone is
    /// indexed directly, unlike ToDictionary, which checks ContainsKey first. This property needs
    /// islandHistory to have been loaded.
    /// </summary>
    public int TotalZoneUpgradesPurchased {
        get {
            int result = 0;
            foreach (var islandState in islandHistory) {
                foreach (ZoneType zone in Enum.GetValues(typeof(ZoneType))) {
                    result += islandState.UpgradeLevels[zone];
                }
            }
            return result;
        }
    }

    public int SpinsMax {
        get {
            // The booster level is used directly as an index into spinsMaxes, so level 0 reads the
            // first entry.
            return GameConfig.Instance.spinsMaxes[boosterLevel];
        }
    }

    /// <summary>
    /// Matches on the island's config name and returns the first hit; Find yields the type's
    /// default when nothing matches.
    /// </summary>
    public IslandState GetIslandState(string islandName) {
        return islandHistory.Find(islandState => islandState.IslandConfig.islandName == islandName);
    }

    /// <summary>
    /// The prefix is normalised first: null becomes empty, and a non-empty prefix gets a trailing
    /// underscore. "player" therefore gives keys like "player_user_id", and no prefix gives
    /// "user_id".
    /// </summary>
    public Dictionary<string, object> ToDictionary(string prefix = null) {
        if (prefix == null) {
            prefix = String.Empty;
        }

        if (prefix.Length > 0 && !prefix.EndsWith("_")) {
            prefix += "_";
        }


        var dict = new Dictionary<string, object>();
        dict[prefix + "user_id"] = userID;
        dict[prefix + "fb_user_id"] = fbUserID;
        dict[prefix + "syranor_user_id"] = BootManager.SyranorUserID;
        dict[prefix + "is_syranor"] = BootManager.IsSyranor;
        dict[prefix + "user_name"] = userName;
        dict[prefix + "gold_balance"] = goldBalance;
        dict[prefix + "spins_balance"] = spinsBalance;
        dict[prefix + "spin_packs"] = spinPacks;
        dict[prefix + "is_login_dialog_shown"] = isLoginDialogShown;
        dict[prefix + "buildings_purchased"] = buildingsPurchased;
        dict[prefix + "glory_points"] = gloryPoints;
        dict[prefix + "shields"] = shields;
        dict[prefix + "rank"] = rank;
        dict[prefix + "gifts_pending_amount"] = giftsPendingAmount;
        if (inboxMessages != null) {
            dict[prefix + "inbox_messages_count"] = inboxMessages.Count;
        }
        // Upgrade levels are emitted only for zones present in the current island's table, one key
        // per zone such as "upgrade_level_" followed by the zone name.
        if (currIsland != null) {
            dict[prefix + "island_name"] = this.currIsland.islandName;
            foreach (ZoneType zone in Enum.GetValues(typeof(ZoneType))) {
                if (currIsland.UpgradeLevels.ContainsKey(zone)) {
                    dict[prefix + "upgrade_level_" + zone.ToString()] = currIsland.UpgradeLevels[zone];
                }
            }
        }

        return dict;
    }

    /// <summary>
    /// All conditions must hold, in this order: an offer id exists, expire_at is later than the
    /// estimated server time, the id is a known store item, and the purchaser returns a product
    /// that is available to purchase.
    /// </summary>
    public bool HaveSpecialOffer() {
        if (specialOffer.ContainsKey("id") &&
            specialOffer.GetInt("expire_at") > GameState.Instance.EstimatedServerTime &&
            GameConfig.Instance.storeItems.ContainsKey(specialOffer.GetString("id"))) {

            UnityEngine.Purchasing.Product roItem = Singleton<Purchaser>.Instance.GetProduct(specialOffer.GetString("id"));
            return roItem != null && roItem.availableToPurchase;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Never reset in this class, so the result is computed once per instance and later config
    /// changes are not picked up.
    /// </summary>
    private string lastAvailableIslandCache = null;

    public string lastAvailableIsland() {
        if (lastAvailableIslandCache != null) {
            return lastAvailableIslandCache;
        }
        else {
            // Starts from the first island in the order. The loop then keeps the last island whose
            // minimum version does not exceed the client version, and stops once
            // MaxIslandAvailableNumber islands have been checked. Example: for order A, B, C with
            // minimum versions 1.0, 1.2 and 2.0, a client at 1.5 and a max of 3, the result is B.
            lastAvailableIslandCache = GameConfig.Instance.islandOrder[0];
            // The version string must parse as a float, otherwise this throws. It is read with a
            // dot as the decimal separator whatever the device's culture.
            var clientVersion = float.Parse(BootManager.ClientVersion, System.Globalization.CultureInfo.InvariantCulture);
            int i = 1;
            foreach (var islandName in GameConfig.Instance.islandOrder) {
                if (GameConfig.Instance.islandMinVersion[islandName] <= clientVersion) {
                    lastAvailableIslandCache = islandName;
                }
                // Because i counts islands already checked, a maximum of 1 stops after the first
                // island, and a maximum of 2 after the second.
                if (i >= GameConfig.Instance.MaxIslandAvailableNumber()) {
                    break;
                }
                i++;
            }
            return lastAvailableIslandCache;
        }
    }

    public bool isOnLastAvailableIsland() {
        // Needs currIsland to be set; the comparison is by island name.
        return lastAvailableIsland() == currIsland.islandName;
    }
}
