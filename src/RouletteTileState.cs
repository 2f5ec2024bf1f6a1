/*
 * Parses one roulette tile from server JSON. Only prizeType is required. Each other key falls back
 * to 0, false, an empty list or null when it is absent, and prizeAmounts collects every array
 * entry as an int.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;

public class RouletteTileState {

	public int prizeIndex;                    // only used for non random roulettes
	public int prizeAmount;                    // only used for non random roulettes
	public List<int> prizeAmounts;             // only used for random roulettes

	public PrizeType prizeType;
	public double expiryTime;
	public bool isCharged;
	public bool canTease;
	public string effect;

	public RouletteTileState(JSONObject json) {
		this.prizeIndex = json.ContainsKey("prizeIndex") ? json.GetInt("prizeIndex") : 0;
		this.prizeAmount = json.ContainsKey("prizeAmount") ? json.GetInt("prizeAmount") : 0;

		prizeAmounts = new List<int>();
		if (json.ContainsKey("prizeAmounts")) {
			JSONArray array = json.GetArray("prizeAmounts");
			foreach (JSONValue val in array) {
				prizeAmounts.Add(val.Int);
			}
		}

		// prizeType must be present and must name a PrizeType value, or Enum.Parse throws.
		prizeType = (PrizeType)Enum.Parse(typeof(PrizeType), json.GetString("prizeType"));
		expiryTime = json.ContainsKey("expiryTime") ? json.GetNumber("expiryTime") : 0;
		isCharged = json.ContainsKey("isCharged") ? json.GetBoolean("isCharged") : false;
		canTease = json.ContainsKey("canTease") ? json.GetBoolean("canTease") : false;
		this.effect = json.ContainsKey("effect") ? json.GetString("effect") : null;
	}
}
