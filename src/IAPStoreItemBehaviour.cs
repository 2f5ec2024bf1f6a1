/*
 * One purchasable shop row. Awake finds the child views by name, and Init fills them and stores
 * the callbacks. OnClick starts the purchase in one of three ways, chosen by platform flags.
 * Results arrive in OnPurchaseComplete or OnPurchaseFailed, which unsubscribe from Purchaser and
 * re-enable the button and automatic UI updates. They then play the reward animation where one
 * applies and invoke the matching callback. The static restored fields keep one purchase for a
 * later animation until DisplayRestoredAnimation finishes and clears them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine.Purchasing;
using System.Linq;

public class IAPStoreItemBehaviour : MonoBehaviour
{
	/// <summary>
	/// Seconds between particle bursts; PlayAnimation's duration is this gap times the burst count.
	/// </summary>
	private const float BLAST_GAP = 0.2f;

	private Button m_buyButton;
	private Image m_background;
	protected Image m_icon;
	private KZText m_title;
	private KZText m_price;
	private KZText m_bonusText;
	private GameObject m_bonusBadge;
	protected GameObject m_bestValue;

	private int m_index;

	public IAPStoreItem iapStoreItem;

	private UnityAction m_clickCallback;
	private UnityAction m_purchaseCompleteCallback;
	private UnityAction m_purchaseFailedCallback;

	/// <summary>
	/// -1 and null mean nothing is pending.
	/// </summary>
	private static int restoredProductAmount = -1;
	private static int restoredProductIndex = -1;
	private static ProductType? restoredProductType = null;
	
	public static void SetRestoredProduct(ProductType productType, int productAmount, int productIndex)
	{
		restoredProductType = productType;
		restoredProductAmount = productAmount;
		restoredProductIndex = productIndex;
	}
	
	public static bool ShouldDisplayRestoredAnimation()
	{
		return restoredProductType != null;
	}
	
	public static void DisplayRestoredAnimation()
	{
		GameObject fakeForOverlay = new GameObject {name = "FakeForOverlay"};
		UIManager.Instance.PushPopupUI(fakeForOverlay);

		// The spin-pack counter is first set to the current total minus the restored amount, so
		// with 7 packs and 3 restored it shows 4. Automatic updates stay off until the callback.
		if (restoredProductType == ProductType.SpinsPack)
		{
			UIManager.Instance.DisableAutomaticUIUpdates();
			GameManager.Instance.roulette.spinPack.SetAmount(UserState.CurrentPlayer.spinPacks - restoredProductAmount);
			CommonAnimations.ReceiveSpinPacks(restoredProductAmount, true, false, delegate
			{
				restoredProductAmount = -1;
				restoredProductType = null;
				restoredProductIndex = -1;

				GameManager.Instance.ShowNextPopup();
				UIManager.Instance.PopPopupUI(fakeForOverlay);
				Utils.Destroy(fakeForOverlay, 0f);
				UIManager.Instance.EnableAutomaticUIUpdates();
			});
		}
		else
		{
			// Other types play the particle animation using the restored index.
			PlayAnimation(restoredProductType.Value, restoredProductAmount, restoredProductIndex, delegate
			{
				restoredProductAmount = -1;
				restoredProductType = null;
				restoredProductIndex = -1;

				GameManager.Instance.ShowNextPopup();
				UIManager.Instance.PopPopupUI(fakeForOverlay);
				Utils.Destroy(fakeForOverlay, 0f);
			});
		}
	}

	/// <summary>
	/// The callback fires after the burst duration plus 1.5 s (index 0 gives 0.2 + 1.5 = 1.7 s;
	/// index 2 or more gives 0.6 + 1.5 = 2.1 s); a null callback starts no timer.
	/// </summary>
	public static void PlayAnimation(ProductType productType, int productAmount, int index, System.Action callback = null)
	{
		ParticleSystem.Burst[] bursts = GetSpinsBursts(index);
		float duration = BLAST_GAP * bursts.Length;

		CommonAnimations.ShowKidGivesParticlesAnimation(productType, productAmount, bursts, duration);

		if (callback != null)
		{
			DOVirtual.DelayedCall(duration + 1.5f, delegate
			{
				callback();
			}, false);
		}
	}

	public virtual void Init(IAPStoreItem p_iapStoreItem, float basePricePerOne, int index, UnityAction onClick = null, UnityAction onPurchaseComplete = null, UnityAction onPurchaseFailed = null)
	{
		iapStoreItem = p_iapStoreItem;
		m_index = index;

		m_background.sprite = CommonAnimations.ShopAtlas[iapStoreItem.storeItemConfig.backgroundIconName];
		if (!string.IsNullOrEmpty(iapStoreItem.storeItemConfig.iconName))
		{
			m_icon.sprite = CommonAnimations.ShopAtlas[iapStoreItem.storeItemConfig.iconName];
		}
		else
		{
			m_icon.gameObject.SetActive(false);
		}

		if (iapStoreItem.ProductType == ProductType.SpinsPack)
		{
			// Spin packs show amount × SpinsMax, so 3 packs with SpinsMax 50 give 150.
			m_title.text = string.Format(Localize.Get("x_spins"), iapStoreItem.Amount*UserState.CurrentPlayer.SpinsMax);
		}
		else
		{
			m_title.text = string.Format(Localize.Get("x_" + iapStoreItem.ProductType.ToString().ToLower()), Utils.NumberToShortString(iapStoreItem.Amount));
		}

		m_buyButton.onClick.AddListener(OnClick);
		m_price.text = iapStoreItem.Price;

		m_clickCallback = onClick;
		m_purchaseCompleteCallback = onPurchaseComplete;
		m_purchaseFailedCallback = onPurchaseFailed;

		// A badge appears only when a baseline exists (neither -1 nor 0) and differs from this
		// item's price; base 0.5 and own 0.25 give floor(0.5 × 100) = 50.
		if (basePricePerOne != -1 && basePricePerOne != 0 && basePricePerOne != iapStoreItem.USDPricePerOne())
		{
			m_bonusText.text = string.Format(Localize.KZGet("+x%_free"), Mathf.FloorToInt((1 - iapStoreItem.USDPricePerOne() / basePricePerOne) * 100));
			m_bonusBadge.SetActive(true);
		}
		else
		{
			m_bonusBadge.SetActive(false);
		}

		// Hidden until ShowBestValueBadge is called.
		m_bestValue.SetActive(false);
	}

	public void ShowBestValueBadge()
	{
		m_bestValue.SetActive(true);
	}

	private void OnClick()
	{
		// Runs before anything else; in the shop popup it locks the UI on WebGL outside Syranor.
		if (m_clickCallback != null)
		{
			m_clickCallback();
		}

		UIManager.Instance.DisableAutomaticUIUpdates();

		if (BootManager.IsSyranor && Application.platform == RuntimePlatform.WebGLPlayer)
		{
			// Syranor finishes its purchase outside the app, so the popup closes right away and
			// faster server pings pick up the result.
			Singleton<NetworkManager>.Instance.SetPingInterval(GameConfig.Instance.serverPingIntervalWhenWaitingForSyranorPurchase);
			SyranorPurchaseInProcess.Show();
			if (m_purchaseCompleteCallback != null)
			{
				m_purchaseCompleteCallback();
			}

			Application.ExternalCall("SyranorWrapper.purchasePackage", iapStoreItem.ProductID);
		}
		else if (BootManager.IsFB && Application.platform == RuntimePlatform.WebGLPlayer)
		{
			// This path hands OnPurchaseComplete straight to the payment call, with no event
			// subscription and no button disabling.
			FacebookConnect.PayWithProductId(iapStoreItem.ProductID, OnPurchaseComplete);
		}
		else
		{
			// Disables the button and subscribes to both events before buying; each handler
			// removes both subscriptions.
			SetPressed(true);
			Singleton<Purchaser>.Instance.PurchaseCompleteWithResponse += OnPurchaseComplete;
			Singleton<Purchaser>.Instance.PurchaseFailed += OnPurchaseFailed;

			Singleton<Purchaser>.Instance.BuyProductID(iapStoreItem.ProductID);
		}
	}

	/// <summary>
	/// Index 0 gives one burst of 30. Index 1 gives two bursts of 50 at 0 and 0.2 s. Any other
	/// index, including -1, gives 50, 50 and 70 at 0, 0.2 and 0.4 s.
	/// </summary>
	public static ParticleSystem.Burst[] GetSpinsBursts(int index)
	{
		ParticleSystem.Burst[] bursts;
		if (index == 0)
		{
			bursts = new ParticleSystem.Burst[] {new ParticleSystem.Burst(0f, 30)};
		}
		else if (index == 1)
		{
			bursts = new ParticleSystem.Burst[] {new ParticleSystem.Burst(0f, 50), new ParticleSystem.Burst(BLAST_GAP, 50)};
		}
		else
		{
			bursts = new ParticleSystem.Burst[] {new ParticleSystem.Burst(0f, 50), new ParticleSystem.Burst(BLAST_GAP, 50), new ParticleSystem.Burst(2 * BLAST_GAP, 70)};
		}
		return bursts;
	}

	private void OnPurchaseComplete(string productId, NetworkResponse response)
	{
		Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.shop_purchases_count);
		// Both subscriptions are removed, so later Purchaser events do not reach this row again.
		Singleton<Purchaser>.Instance.PurchaseCompleteWithResponse -= OnPurchaseComplete;
		Singleton<Purchaser>.Instance.PurchaseFailed -= OnPurchaseFailed;

		if (response.IsSuccessful)
		{
			// Enum.Parse throws if the server string is not a ProductType name.
			ProductType productType = (ProductType)System.Enum.Parse(typeof(ProductType), response.ResponseData.GetString("productType")); ;
			int productAmount = response.ResponseData.GetInt("productAmount");

			if (productType == ProductType.SpinsPack)
			{
				CommonAnimations.ReceiveSpinPacks(productAmount, true, false, delegate
					{
						SetPressed(false);
						UIManager.Instance.EnableAutomaticUIUpdates();

						if (m_purchaseCompleteCallback != null)
						{
							m_purchaseCompleteCallback.Invoke();
						}
					});
			}
			else
			{
				GameManager.Instance.islandView.IslandShop.Init(GameManager.Instance.islandView.IslandManager.islandState.islandName);
				// The item's position among the store keys picks the burst count; -1, when the id
				// is absent, yields three bursts.
				int index = System.Array.IndexOf(GameConfig.Instance.storeItems.Keys.ToArray(), productId);
				PlayAnimation(productType, productAmount, index, delegate
				{
					SetPressed(false);
					UIManager.Instance.EnableAutomaticUIUpdates();

					if (m_purchaseCompleteCallback != null)
					{
						m_purchaseCompleteCallback.Invoke();
					}
				});
			}
		}
		else
		{
			// A response the server reports as failed still invokes the complete callback, not the
			// failed one.
			SetPressed(false);
			UIManager.Instance.EnableAutomaticUIUpdates();

			if (m_purchaseCompleteCallback != null)
			{
				m_purchaseCompleteCallback.Invoke();
			}
		}
	}

	private void OnPurchaseFailed(string productId)
	{
		Singleton<Purchaser>.Instance.PurchaseCompleteWithResponse -= OnPurchaseComplete;
		Singleton<Purchaser>.Instance.PurchaseFailed -= OnPurchaseFailed;
		SetPressed(false);
		UIManager.Instance.EnableAutomaticUIUpdates();

		// In the shop popup this is OnIAPDone, which unlocks the UI without closing.
		if (m_purchaseFailedCallback != null)
		{
			m_purchaseFailedCallback.Invoke();
		}
	}

	private void SetPressed( bool pressed)
	{
		m_buyButton.interactable = !pressed;
	}

	/// <summary>
	/// Init depends on these children, found by the names Back, Icon, Title, Price, BonusBadge/Text
	/// and BestValue.
	/// </summary>
	private void Awake()
	{		
		m_buyButton = GetComponent<Button>();

		m_background = transform.Find("Back").GetComponent<Image>();
		m_icon = transform.Find("Icon").GetComponent<Image>();
		m_title = transform.Find("Title").GetComponent<KZText>();
		m_price = transform.Find("Price").GetComponent<KZText>();
		m_bonusBadge = transform.Find("BonusBadge").gameObject;
		m_bonusText = m_bonusBadge.transform.Find("Text").GetComponent<KZText>();
		m_bestValue = transform.Find("BestValue").gameObject;
	}

	private void Start()
	{
	}
}
