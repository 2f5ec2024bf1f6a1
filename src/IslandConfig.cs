using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// One island of the config: the price of each upgrade level of each zone.
/// </summary>
public class IslandConfig {
	public string islandName;

	/// <summary>
	/// Price of level n+1 of a zone at index n; the island is complete when every zone has bought
	/// all of its levels.
	/// </summary>
	public Dictionary<ZoneType, List<int>> zonePrices = new Dictionary<ZoneType, List<int>>();

	/// <summary>
	/// Upgrades needed to complete the island: the number of prices over all zones.
	/// </summary>
	public int ZoneUpgradeCount {
		get {
			int count = 0;
			foreach (List<int> prices in zonePrices.Values) {
				count += prices.Count;
			}
			return count;
		}
	}

	/// <summary>
	/// name is the island's key in the config, used when the entry has no islandName of its own.
	/// </summary>
	public IslandConfig(string name, JSONObject json) {
		islandName = json.ContainsKey("islandName") ? json.GetString("islandName") : name;

		foreach (KeyValuePair<string, JSONValue> kvp in json.GetObject("zonePrices")) {
			// An unknown zone name throws.
			ZoneType zone = (ZoneType)Enum.Parse(typeof(ZoneType), kvp.Key);
			List<int> prices = new List<int>();
			foreach (JSONValue price in kvp.Value.Array) {
				prices.Add(price.Int);
			}
			zonePrices[zone] = prices;
		}
	}
}
