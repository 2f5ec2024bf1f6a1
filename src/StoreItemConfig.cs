using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// A store pack of the config. A special offer is a pack whose items list what it holds; the price
/// fields are overwritten by the boot with the store's figures when the server sends them.
/// </summary>
public class StoreItemConfig {
	public string productId;
	public ProductType productType;
	public string title;
	public int amount;
	public float priceUSD;
	public string localizedPriceString;
	public string backgroundIconName;
	/// <summary>
	/// Empty when the pack shows no icon.
	/// </summary>
	public string iconName;
	public List<StoreItemConfig> items = new List<StoreItemConfig>();

	public StoreItemConfig(JSONObject json) {
		productId = json.GetString("productId");
		// A missing or unknown product type throws.
		productType = (ProductType)Enum.Parse(typeof(ProductType), json.GetString("productType"));
		title = json.GetString("title");
		amount = json.GetInt("amount");
		priceUSD = json.GetFloat("priceUSD");
		localizedPriceString = json.GetString("localizedPriceString");
		backgroundIconName = json.GetString("backgroundIconName");
		iconName = json.GetString("iconName");

		if (json.ContainsKey("items")) {
			foreach (JSONValue item in json.GetArray("items")) {
				items.Add(new StoreItemConfig(item.Obj));
			}
		}
	}
}
