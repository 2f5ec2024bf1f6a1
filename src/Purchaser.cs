using System;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchases through Unity IAP on the mobile stores. A paid store purchase is reported to
/// the game server, which grants the product; the server's reply is handed on through
/// PurchaseCompleteWithResponse, and a purchase that did not go through raises PurchaseFailed.
/// </summary>
public class Purchaser : Singleton<Purchaser>, IStoreListener {
	private IStoreController m_storeController;

	public event Action<string, NetworkResponse> PurchaseCompleteWithResponse;
	public event Action<string> PurchaseFailed;

	/// <summary>
	/// The store lists the products wherever the game runs; on the web build the callers then sell
	/// them through Facebook or Syranor.
	/// </summary>
	public static bool IsSupported {
		get { return true; }
	}

	public bool IsInitialized {
		get { return m_storeController != null; }
	}

	/// <summary>
	/// Registers the products with the store once; IsInitialized turns true when the store
	/// answers.
	/// </summary>
	public void InitializePurchasing(string[] productIds) {
		if (IsInitialized) {
			return;
		}

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (string productId in productIds) {
			// The project's own ProductType is a different enum, hence the full name.
			builder.AddProduct(productId, UnityEngine.Purchasing.ProductType.Consumable);
		}

		UnityPurchasing.Initialize(this, builder);
	}

	/// <summary>
	/// Null until the store is initialized, and for ids the store does not know.
	/// </summary>
	public Product GetProduct(string productId) {
		if (!IsInitialized) {
			return null;
		}

		return m_storeController.products.WithID(productId);
	}

	public void BuyProductID(string productId) {
		Product product = GetProduct(productId);

		if (product == null || !product.availableToPurchase) {
			Debug.LogWarning(string.Format("Purchaser: {0} can't be bought (store initialized: {1})", productId, IsInitialized));
			RaisePurchaseFailed(productId);
			return;
		}

		m_storeController.InitiatePurchase(product);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		Debug.Log("Purchaser: store initialized");
		m_storeController = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error) {
		Debug.LogWarning("Purchaser: store initialization failed: " + error);
	}

	/// <summary>
	/// The purchase stays pending with the store until the server has answered it for good: a server
	/// exception may pass on a retry, so the store hands that purchase on again at the next start.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
		Product product = e.purchasedProduct;
		string productId = product.definition.id;

		Singleton<NetworkManager>.Instance.Purchased(product, (NetworkResponse response) => {
			if (response.IsSuccessful || response.FailureReason != NetworkRequestFailureReason.SERVER_EXCEPTION) {
				m_storeController.ConfirmPendingPurchase(product);
			}

			if (PurchaseCompleteWithResponse != null) {
				PurchaseCompleteWithResponse(productId, response);
			}
			else if (response.IsSuccessful) {
				SetRestored(productId, response.ResponseData);
			}
		});

		return PurchaseProcessingResult.Pending;
	}

	/// <summary>
	/// A purchase that no one is waiting for was left unfinished by an earlier session and handed
	/// on again by the store; its reward is shown at the next popup.
	/// </summary>
	private static void SetRestored(string productId, JSONObject data) {
		if (data.ContainsKey("reward")) {
			SpecialOffer.SetRestoredReward(data.GetObject("reward"));
		}
		else {
			global::ProductType productType = (global::ProductType)Enum.Parse(typeof(global::ProductType), data.GetString("productType"));
			IAPStoreItemBehaviour.SetRestoredProduct(productType, data.GetInt("productAmount"), Array.IndexOf(GameConfig.Instance.storeItems.Keys.ToArray(), productId));
		}
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
		Debug.Log(string.Format("Purchaser: purchase of {0} failed: {1}", product != null ? product.definition.id : "unknown product", failureReason));
		RaisePurchaseFailed(product != null ? product.definition.id : null);
	}

	private void RaisePurchaseFailed(string productId) {
		if (PurchaseFailed != null) {
			PurchaseFailed(productId);
		}
	}
}
