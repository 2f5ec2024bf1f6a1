using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// The game's configuration, sent by the server as data.gameConfig of the initialize reply. The
/// instance exists from the start with safe defaults, because the network code reads its timings
/// before the first reply arrives; Init replaces every value with the server's.
/// </summary>
public class GameConfig {
	private static readonly GameConfig instance = new GameConfig();

	public static GameConfig Instance {
		get { return instance; }
	}

	/// <summary>
	/// Sent with every request so the server can tell a client running an old config; set to null
	/// when the game must reboot to fetch the new one.
	/// </summary>
	public string configHash;

	// Seconds. The callers never go below their own floors (3, 8, 4 and 5 seconds).
	public float serverRetryInterval = 3f;
	public float serverConnectionTimout = 8f;
	public float serverConnectionSpinnerThreshold = 4f;
	public float serverPingIntervalWhenWaitingForSyranorPurchase = 5f;

	public List<string> islandOrder = new List<string>();
	public Dictionary<string, float> islandMinVersion = new Dictionary<string, float>();
	public Dictionary<string, IslandConfig> islands = new Dictionary<string, IslandConfig>();
	public List<ZoneType> zonesOrder = new List<ZoneType>();

	/// <summary>
	/// The wheel's tiles, in their order on the wheel (prizeIndex is the position).
	/// </summary>
	public List<RouletteTileState> rouletteTiles = new List<RouletteTileState>();
	public List<int> spinsMaxes = new List<int>();
	public int spinsRefillAmount;
	// Seconds between two refills.
	public int spinsRefillInterval;
	// Divides the glory points, so it is never 0.
	public int rouletteChargedTileGlory = 1;

	public List<float> stealPrizeRatios = new List<float>();
	public List<float> stealBonusMultipliers = new List<float>();
	public AttackBarConfig attackBarConfig = new AttackBarConfig();

	public List<int> rateUsPopupBuildingsPurchased = new List<int>();
	public List<int> likeUsPopupBuildingsPurchased = new List<int>();

	public RewardConfig fbConnectReward = new RewardConfig();
	public RewardConfig newFBFriendReward = new RewardConfig();
	public RewardConfig likeUsReward = new RewardConfig();
	public RewardConfig installFromWebReward = new RewardConfig();
	public int friendSpinsGiftCooldown;
	public bool isCoinsShopVisible;

	/// <summary>
	/// Keyed by store product id, in the server's order: the shops list the packs in this order.
	/// </summary>
	public Dictionary<string, StoreItemConfig> storeItems = new Dictionary<string, StoreItemConfig>();
	public Dictionary<string, VideoRewardConfig> videoRewardItemConfigs = new Dictionary<string, VideoRewardConfig>();

	private int maxIslandAvailableNumber;

	/// <summary>
	/// How many islands of islandOrder the player can reach.
	/// </summary>
	public int MaxIslandAvailableNumber() {
		return maxIslandAvailableNumber;
	}

	public void Init(JSONObject json) {
		configHash = json.GetString("configHash");

		serverRetryInterval = json.GetFloat("serverRetryInterval");
		serverConnectionTimout = json.GetFloat("serverConnectionTimout");
		serverConnectionSpinnerThreshold = json.GetFloat("serverConnectionSpinnerThreshold");
		serverPingIntervalWhenWaitingForSyranorPurchase = json.GetFloat("serverPingIntervalWhenWaitingForSyranorPurchase");

		islandOrder = new List<string>();
		foreach (JSONValue islandName in json.GetArray("islandOrder")) {
			islandOrder.Add(islandName.Str);
		}
		maxIslandAvailableNumber = json.GetInt("maxIslandAvailableNumber");

		islandMinVersion = new Dictionary<string, float>();
		foreach (KeyValuePair<string, JSONValue> kvp in json.GetObject("islandMinVersion")) {
			islandMinVersion[kvp.Key] = (float)kvp.Value.Number;
		}

		islands = new Dictionary<string, IslandConfig>();
		foreach (KeyValuePair<string, JSONValue> kvp in json.GetObject("islands")) {
			islands[kvp.Key] = new IslandConfig(kvp.Key, kvp.Value.Obj);
		}

		zonesOrder = new List<ZoneType>();
		foreach (JSONValue zone in json.GetArray("zonesOrder")) {
			// An unknown zone name throws.
			zonesOrder.Add((ZoneType)Enum.Parse(typeof(ZoneType), zone.Str));
		}

		rouletteTiles = new List<RouletteTileState>();
		foreach (JSONValue tile in json.GetArray("rouletteTiles")) {
			rouletteTiles.Add(new RouletteTileState(tile.Obj));
		}
		spinsMaxes = ReadInts(json.GetArray("spinsMaxes"));
		spinsRefillAmount = json.GetInt("spinsRefillAmount");
		spinsRefillInterval = json.GetInt("spinsRefillInterval");
		rouletteChargedTileGlory = json.GetInt("rouletteChargedTileGlory");

		stealPrizeRatios = ReadFloats(json.GetArray("stealPrizeRatios"));
		stealBonusMultipliers = ReadFloats(json.GetArray("stealBonusMultipliers"));
		attackBarConfig = new AttackBarConfig(json.GetObject("attackBarConfig"));

		rateUsPopupBuildingsPurchased = ReadInts(json.GetArray("rateUsPopupBuildingsPurchased"));
		likeUsPopupBuildingsPurchased = ReadInts(json.GetArray("likeUsPopupBuildingsPurchased"));

		fbConnectReward = new RewardConfig(json.GetObject("fbConnectReward"));
		newFBFriendReward = new RewardConfig(json.GetObject("newFBFriendReward"));
		likeUsReward = new RewardConfig(json.GetObject("likeUsReward"));
		installFromWebReward = new RewardConfig(json.GetObject("installFromWebReward"));
		friendSpinsGiftCooldown = json.GetInt("friendSpinsGiftCooldown");
		isCoinsShopVisible = json.GetBoolean("isCoinsShopVisible");

		storeItems = new Dictionary<string, StoreItemConfig>();
		foreach (KeyValuePair<string, JSONValue> kvp in json.GetObject("storeItems")) {
			storeItems[kvp.Key] = new StoreItemConfig(kvp.Value.Obj);
		}

		videoRewardItemConfigs = new Dictionary<string, VideoRewardConfig>();
		foreach (KeyValuePair<string, JSONValue> kvp in json.GetObject("videoRewardItemConfigs")) {
			videoRewardItemConfigs[kvp.Key] = new VideoRewardConfig(kvp.Value.Obj);
		}
	}

	private static List<int> ReadInts(JSONArray array) {
		List<int> values = new List<int>();
		foreach (JSONValue value in array) {
			values.Add(value.Int);
		}
		return values;
	}

	private static List<float> ReadFloats(JSONArray array) {
		List<float> values = new List<float>();
		foreach (JSONValue value in array) {
			values.Add((float)value.Number);
		}
		return values;
	}
}
