/*
 * Offers a free spin for watching a rewarded ad. Init must supply the offer; it wires the main
 * button to play the ad when available and then close. SetState refreshes the text and graying
 * whenever the estimated server time has moved on by at least one.
 */
using Products;
using UnityEngine;
using UnityEngine.UI;

public class WatchAd : Popup
{
	private FreeOffer m_freeOffer;
	private KZText m_titleText;
	private KZText m_mainBtnText;
	private Image m_image;
	private int m_lastSetState = -1;

	protected override void Awake()
	{
		base.Awake();

		m_titleText = m_canvas.transform.Find("Frame/Text").GetComponent<KZText>();
		m_mainBtnText = m_mainButton.transform.Find("Text").GetComponent<KZText>();
		m_image = m_canvas.transform.Find("Frame/Image").GetComponent<Image>();
		m_image.gameObject.AddComponent<GrayScale>();
	}

	public void Init(FreeOffer freeOffer)
	{
		m_freeOffer = freeOffer;
		
		AddOnMainBtnClick(() =>
			{
			if (m_freeOffer.IsAvailable())
			{
			m_freeOffer.PlayAd();
			}
			ClickCloseBtn();
			});

		SetState();
	}
	
	private void Update()
	{
		// Until Init provides an offer there is nothing to show.
		if (m_freeOffer == null)
		{
			return;
		}

		if (GameState.Instance.EstimatedServerTime - m_lastSetState >= 1)
		{
			SetState();
		}
	}
	
	private void SetState()
	{
		m_lastSetState = GameState.Instance.EstimatedServerTime;
		
		// The image is grayed whenever the offer is not available.
		m_image.GetComponent<GrayScale>().enabled = !m_freeOffer.IsAvailable();
		if (m_freeOffer.IsAvailableButWaitingForHeyzap())
		{
			m_titleText.text = Localize.Get("loading_ad");
			m_mainBtnText.text = Localize.Get("close");
			m_titleText.transform.localScale = new Vector3(110, 110, 1);
		}
		else if (m_freeOffer.IsAvailable())
		{
			m_titleText.text = Localize.Get("get_a_free_spin");
			m_mainBtnText.text = Localize.Get("watch");
			m_titleText.transform.localScale = new Vector3(110, 110, 1);
		}
		else
		{
			m_mainBtnText.text = Localize.Get("close");
			// The remaining time is this product's stored next-watch time minus the current
			// estimated server time.
			m_titleText.text = string.Format(Localize.Get("new_ad_in_x"), Utils.FormatTimerText(UserState.CurrentPlayer.canWatchRewardedVideoTimes[m_freeOffer.ProductID()] - GameState.Instance.EstimatedServerTime));
			// The countdown text uses a slightly smaller scale than the other two states.
			m_titleText.transform.localScale = new Vector3(100, 100, 1);
		}
	}
}
