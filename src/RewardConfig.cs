using System;
using Boomlagoon.JSON;

/// <summary>
/// A fixed reward of the config, such as the one for connecting to Facebook. The type's name also
/// picks the reward's picture ({type}Image, {type}Icon).
/// </summary>
public class RewardConfig {
	public PrizeType type;
	public int amount;

	public RewardConfig() {
	}

	public RewardConfig(JSONObject json) {
		// An unknown prize type throws.
		type = (PrizeType)Enum.Parse(typeof(PrizeType), json.GetString("type"));
		amount = json.GetInt("amount");
	}
}
