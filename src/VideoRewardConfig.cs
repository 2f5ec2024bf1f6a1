using Boomlagoon.JSON;

/// <summary>
/// A rewarded video of the config; productID is what the reward request names.
/// </summary>
public class VideoRewardConfig {
	public string productID;

	public VideoRewardConfig(JSONObject json) {
		productID = json.GetString("productID");
	}
}
