/*
 * A popup that lists the store items of one ProductType. Init sets the title and adds one item
 * view for each configured item of that type the purchaser recognises, stacking them down the
 * Frame. The first item's USD price per unit becomes the baseline later items use for their bonus
 * badges. On WebGL outside Syranor a click locks shop interactions and pushes a placeholder popup,
 * a finished purchase undoes that, and a completed one also closes the popup.
 */
using UnityEngine;
using System;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public class IAPPopupShop : Popup
{
	private Transform m_frame;
	private KZText m_title;

	private GameObject m_fakeForOverlay;

	protected override void Awake()
	{
		base.Awake();

		m_frame = m_canvas.transform.Find("Frame");

		m_title = m_frame.Find("Title").GetComponent<KZText>();

		// One placeholder is created here and reused for every push; OnDestroy destroys it.
		m_fakeForOverlay = new GameObject {name = "FakeForOverlay"};
	}

	private void OnDestroy()
	{
		Utils.Destroy(m_fakeForOverlay, 0f);
	}

	public void Init(ProductType productType)
	{
		// SpinsPack uses "spins_shop"; every other type uses its lowercased name plus "_shop".
		m_title.text = productType == ProductType.SpinsPack ? Localize.Get("spins_shop") : Localize.Get(string.Format("{0}_shop", productType.ToString().ToLower()));

		// -1 means no baseline yet, so the first item gets no bonus badge and supplies the
		// baseline.
		float pricePerOne = -1;
		int itemCounter = 0;

		foreach (StoreItemConfig storeItemConfig in GameConfig.Instance.storeItems.Values)
		{
			if (storeItemConfig.productType == productType)
			{
				IAPStoreItem iapStoreItem = new IAPStoreItem(storeItemConfig);

				// Items the store could not find are skipped and do not advance itemCounter.
				if (iapStoreItem.IsInitiatedFromStore)
				{
					IAPStoreItemBehaviour itemBehaviour = AssetUtils.GetGameObject(string.Format("UI/Shop/{0}Item", productType)).GetComponent<IAPStoreItemBehaviour>();
					itemBehaviour.name = iapStoreItem.ProductID;
					itemBehaviour.transform.SetParent(m_frame);
					itemBehaviour.transform.localScale = new Vector3(1, 1, 1);
					// y runs 598, 177, −244, −665, and the fifth item wraps back to 598.
					itemBehaviour.transform.localPosition = new Vector3(0, 598 - 421 * (itemCounter % 4), 0);

					// OnIAPComplete is the success callback and OnIAPDone the failure callback.
					itemBehaviour.Init(iapStoreItem, pricePerOne, itemCounter, OnIAPClick, OnIAPComplete, OnIAPDone);

					if (pricePerOne == -1)
					{
						pricePerOne = itemBehaviour.iapStoreItem.USDPricePerOne();
					}

					itemCounter++;
				}
			}
		}
	}

	private void OnIAPClick()
	{
		// Only web purchases outside Syranor lock the UI here; OnIAPDone undoes this on the same
		// condition.
		if (!BootManager.IsSyranor && Application.platform == RuntimePlatform.WebGLPlayer)
		{
			UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Shop);
			UIManager.Instance.PushPopupUI(m_fakeForOverlay);
		}
	}

	private void OnIAPDone()
	{
		if (!BootManager.IsSyranor && Application.platform == RuntimePlatform.WebGLPlayer)
		{
			UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);
			UIManager.Instance.PopPopupUI(m_fakeForOverlay);
		}
	}

	/// <summary>
	/// Unlocks first, then closes.
	/// </summary>
	private void OnIAPComplete()
	{
		OnIAPDone();
		Close();
	}
}
