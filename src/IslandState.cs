/*
 * Describes one island's progress: an upgrade level per zone, the zones that are damaged, and the
 * last resource collection time. It is built either fresh, with every ZoneType at level 0, or from
 * a server JSON object. The derived properties compare the summed levels and per-level prices with
 * the island's config, looked up by name in GameConfig, to give completion state, percentages and
 * upgrade costs.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;

public class IslandState {

    public Dictionary<ZoneType, int> UpgradeLevels;

	public List<ZoneType> DamagedZones;

    public int LastResourceCollectionTime;

    public string islandName;

	/// <summary>
	/// Initialize a new island
	/// </summary>
    public IslandState(string islandName) {
        this.islandName = islandName;
        this.UpgradeLevels = new Dictionary<ZoneType, int>();
        foreach (ZoneType zone in Enum.GetValues(typeof(ZoneType))) {
            // Every enum value gets a key because UpgradesPurchased and the cost methods index
            // UpgradeLevels by zone.
            this.UpgradeLevels[zone] = 0;
        }
		this.DamagedZones = new List<ZoneType>();
    }

	/// <summary>
	/// Initialize the island from server data.
	/// </summary>
    public IslandState(JSONObject json, bool isMe) {
        islandName = json.GetString("name");

        JSONObject serverZones = json.GetObject("zones");
        UpgradeLevels = new Dictionary<ZoneType, int>();
        foreach (var zoneKvp in serverZones)
        {
            // Zone keys must be exact ZoneType names; Enum.Parse throws on any other string.
            ZoneType zoneType = (ZoneType) Enum.Parse(typeof(ZoneType), zoneKvp.Key);
            int upgradeLevel = zoneKvp.Value.Int;
            UpgradeLevels[zoneType] = upgradeLevel;
        }

        DamagedZones = new List<ZoneType>();
        JSONArray damagedZones = json.GetArray("damagedZones");
        foreach (JSONValue zoneKvp in damagedZones) {
            ZoneType zoneType = (ZoneType)Enum.Parse(typeof(ZoneType), zoneKvp.Str);
            DamagedZones.Add(zoneType);
        }

        if (json.ContainsKey("lastResourceCollectionTime")) {
            LastResourceCollectionTime = json.GetInt("lastResourceCollectionTime");
        } else {
            // -1 marks that the server sent no collection time.
            LastResourceCollectionTime = -1;
        }
    }

	/// <summary>
	/// Get whether the islands is completed.
	/// </summary>
    public bool IslandComplete {
        get {
            // Any damaged zone keeps the island incomplete, however many upgrades have been
            // bought.
            if (DamagedZones.Any()) return false;
            return UpgradesPurchased >= IslandConfig.ZoneUpgradeCount;
        }
    }

    /// <summary>
    /// Get the precentage of the number of upgrades have been purchased
    /// </summary>
    public int IslandCompletionPercent {
        get {
            // Example: 7 of 20 upgrades gives 35; 7 of 15 gives 46.67, which rounds up to 47; Min
            // caps the result at 100.
            return Mathf.Min(100, Mathf.CeilToInt((float)UpgradesPurchased / (float)IslandConfig.ZoneUpgradeCount * 100));
        }
    }


    public int IslandCompletionPercentWithoutLastUpgrade {
        get {
            // Example: 8 upgrades of 20 becomes 7, giving 35; Max keeps an island with no upgrades
            // at 0 instead of going negative.
            int upgradesWithoutLast = UpgradesPurchased - 1;
            upgradesWithoutLast = Mathf.Max(0, upgradesWithoutLast);

            return Mathf.CeilToInt((float)upgradesWithoutLast / (float)IslandConfig.ZoneUpgradeCount * 100);
        }
    }
    
    /// <summary>
    /// Get the config for the island
    /// </summary>
    public IslandConfig IslandConfig {
        get {
            if (GameConfig.Instance.islands != null && GameConfig.Instance.islands.ContainsKey(islandName)) {
                return GameConfig.Instance.islands[islandName];
            }
            else {
                // Null when no islands are loaded or none has this island's name.
                return null;
            }
        }
    }

	public int UpgradesPurchased {
		get {
			return ((ZoneType[])Enum.GetValues(typeof(ZoneType))).Sum(zone => this.UpgradeLevels[zone]);
        }
	}

	public int GetUpgradeCost(ZoneType zone) {
		int cost;
		bool isDamagedZone = DamagedZones.Contains(zone);
		if (isDamagedZone) {
			// A damaged zone is repaired for half the price of the level it already holds (index
			// level − 1), using integer division: a price of 301 costs 150.
			int price = IslandConfig.zonePrices[zone][this.UpgradeLevels[zone] - 1];
			cost = price / 2;
		}
		else {
			// The next level's price sits at the index equal to the current level, so a zone at
			// level 0 costs zonePrices[zone][0].
			cost = IslandConfig.zonePrices[zone][this.UpgradeLevels[zone]];
		}

		return cost;
	}

	public bool IsZoneMaxedOut(ZoneType zone) {
		// A zone is maxed out when its level equals the number of prices, which leaves no index
		// for a next price.
		return UpgradeLevels[zone] == this.IslandConfig.zonePrices[zone].Count;
	}

}
