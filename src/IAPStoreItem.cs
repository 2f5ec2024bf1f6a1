/*
 * Combines a store item's config with the localized price from Purchaser. When Purchaser has no
 * product for the id, it logs an error and sets price "0", amount 0 and IsInitiatedFromStore
 * false, and the shop popup skips such items.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPStoreItem
{
	public bool IsInitiatedFromStore;
	public string GemsBottom;
	public int GemsIconNumber;

	public StoreItemConfig	storeItemConfig;

	public IAPStoreItem(StoreItemConfig p_storeItemConfig)
	{
		storeItemConfig = p_storeItemConfig;

		ProductID = storeItemConfig.productId;
		ProductType = storeItemConfig.productType;
		Title = storeItemConfig.title;

		Product product = Singleton<Purchaser>.Instance.GetProduct(storeItemConfig.productId);
		if (product != null)
		{
			Price = product.metadata.localizedPriceString;
			Amount = storeItemConfig.amount;
			IsInitiatedFromStore = true;
		}
		else
		{
			Debug.LogError(string.Format("{0} could not be found in store!", ProductID));
			Price = "0";
			Amount = 0;
			IsInitiatedFromStore = false;
		}
	}

	public string ProductID { get; private set; }
	public string Price { get; private set; }
	public string Title { get; private set; }
	public ProductType ProductType { get; private set; }
	public int Amount { get; private set; }

	/// <summary>
	/// Returns 0 for a zero amount instead of dividing; item Init treats a baseline of 0 as no
	/// baseline.
	/// </summary>
	public float USDPricePerOne()
	{
		return Amount == 0 ? 0 : storeItemConfig.priceUSD / Amount;
	}
}
