/*
 * Runs a rewarded-video offer button in the shop. Create builds it from the "free_offer_wheel"
 * video-reward config, and Start parents it under UIRoot. Update then greys the button out or
 * lights it up at most once per server-time second, based on cooldown and ad availability. A click
 * opens a WatchAd popup that receives this instance. PlayAd pushes a placeholder popup, hides the
 * button, installs an ad listener and shows the video half a second later. A completed view is
 * claimed from the server and animated, and OnAnimationEnd restores the UI, audio and button. The
 * static restored fields hold one prize animation until DisplayRestoredAnimation plays and clears
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class FreeOffer : MonoBehaviour
{
	[SerializeField] private Button m_button;
	[SerializeField] private Animator m_spinAnimator;
	[SerializeField] private GrayScale m_grayScale;
	[SerializeField] private KZText m_text;

	private string m_productID;
	private GameObject m_fakeForOverlay;
	private GameObject m_watchAdPopup;

	/// <summary>
	/// Server time, in seconds, of the last availability check; it starts at 0, so the first
	/// visible Update checks at once.
	/// </summary>
	private int m_lastAvailableCheckTime;
	/// <summary>
	/// Time.time of the last spin; Show sets it 5 seconds in the past, so the first spin comes
	/// about 5 seconds after showing instead of 10.
	/// </summary>
	private float m_lastSpinAnimationTime;
	private bool isVisible;

	public bool isAvailable;
	/// <summary>
	/// Set by Show while the offer is out of cooldown but the ad is not loaded; Update keeps
	/// retrying Show until the wrapper reports an ad.
	/// </summary>
	public bool showWhenHezyapAvailable;

	/// <summary>
	/// -1 and null mean no restored animation is pending; ShouldDisplayRestoredAnimation checks
	/// only the prize type.
	/// </summary>
	private static int restoredProductAmount = -1;
	private static PrizeType? restoredPrizeType = null;

	public static void SetAnimationFromInitialized(int productAmount, PrizeType prizeType)
	{
		restoredProductAmount = productAmount;
		restoredPrizeType = prizeType;
	}

	public static bool ShouldDisplayRestoredAnimation()
	{
		return restoredPrizeType != null;
	}

	public static void DisplayRestoredAnimation()
	{
		// A placeholder object pushed as a popup so the popup stack counts something as open
		// during the animation; the completion callback pops and destroys it.
		GameObject fakeForOverlay = new GameObject {name = "FakeForOverlay"};
		UIManager.Instance.PushPopupUI(fakeForOverlay);

		// restoredPrizeType.Value throws if no prize is set, so callers must check
		// ShouldDisplayRestoredAnimation first.
		CommonAnimations.PlayAnimationByPrize(restoredProductAmount, restoredPrizeType.Value, delegate
		{
			// The fields are cleared only once the animation finishes, so
			// ShouldDisplayRestoredAnimation stays true until then.
			restoredProductAmount = -1;
			restoredPrizeType = null;

			GameManager.Instance.ShowNextPopup();
			UIManager.Instance.PopPopupUI(fakeForOverlay);
			Utils.Destroy(fakeForOverlay, 0f);
		});
	}

	public static FreeOffer Create()
	{
		FreeOffer freeOffer = null;

		// Returns null when the config has no "free_offer_wheel" entry, so callers must handle
		// null.
		if (GameConfig.Instance.videoRewardItemConfigs.ContainsKey("free_offer_wheel"))
		{
			VideoRewardConfig videoRewardConfig = GameConfig.Instance.videoRewardItemConfigs["free_offer_wheel"];
			freeOffer = AssetUtils.GetGameObject("UI/Shop/FreeOffer").GetComponent<FreeOffer>();
			// Starts inactive; Show activates it.
			freeOffer.gameObject.SetActive(false);
			freeOffer.Init(videoRewardConfig.productID);
		}

		return freeOffer;
	}

	private void Awake()
	{
	}

	public virtual void Init(string productID)
	{
		m_productID = productID;
	}

	private void Start()
	{
		m_button.onClick.AddListener(OpenWatchAdPopup);

		// Starts greyed with dimmed text; Update switches it on once IsAvailable is true.
		m_grayScale._EffectAmount = 1;
		m_text.color = new Color(0.9f, 0.9f, 0.9f, 1);

		// Zero scale hides the visuals until Show tweens them to 0.55.
		m_spinAnimator.transform.localScale = Vector3.zero;
		m_text.transform.localScale = Vector3.zero;

		// Fix the freeOffer instance under the GameObject UIRoot
		transform.SetParent(GameObject.Find("UIRoot").transform, false);
		Canvas canvas = GetComponentInChildren<Canvas>();
		canvas.worldCamera = GameManager.Instance.uiCamera;

		// Change the position according to the bottom of the screen
		m_spinAnimator.transform.position = new Vector3((0.5f * GameManager.Instance.uiCamera.pixelWidth / GameManager.Instance.UIPixelsPerUnit())-1.2f, m_spinAnimator.transform.position.y, m_spinAnimator.transform.position.z);
		// The canvas takes the x just given to the spin animator, which is half the camera width
		// in world units minus 1.2 (1080 px at 100 px per unit gives 5.4 − 1.2 = 4.2).
		canvas.transform.position = new Vector3(m_spinAnimator.transform.position.x, canvas.transform.position.y, canvas.transform.position.z);

		m_spinAnimator.StopPlayback();
		// StopPlayback followed by Rebind returns the animator to its default pose.
		m_spinAnimator.Rebind();
	}

	private void Update()
	{
		// This runs before the visibility check because Show leaves the object active while it
		// waits for an ad, so Update keeps polling.
		if (showWhenHezyapAvailable && HZIncentivizedAdWrapper.IsAvailable())
		{
			Show();
		}

		if (isVisible == false)
			return;

		// Throttles the availability check to once per elapsed server second.
		if (GameState.Instance.EstimatedServerTime - m_lastAvailableCheckTime >= 1)
		{
			m_lastAvailableCheckTime = GameState.Instance.EstimatedServerTime;
			// Visuals change only on a transition, not on every check.
			if (isAvailable == false && IsAvailable())
			{
				isAvailable = true;
				m_grayScale._EffectAmount = 0;
				m_text.color = Color.white;
			}
			else if (isAvailable == true && IsAvailable() == false)
			{
				isAvailable = false;
				m_grayScale._EffectAmount = 1;
				m_text.color = new Color(0.9f, 0.9f, 0.9f, 1);
			}
		}

		// While available, the spin plays every 10+ seconds and resets after 2 seconds of scaled
		// time.
		if (isAvailable && Time.time - m_lastSpinAnimationTime > 10)
		{
			m_lastSpinAnimationTime = Time.time;
			m_spinAnimator.Play("SpinFlipAnim");
			DOVirtual.DelayedCall(2, delegate
			{
				m_spinAnimator.StopPlayback();
				m_spinAnimator.Rebind();
			}, false);
		}
	}

	private void OpenWatchAdPopup()
	{
		// Each click loads a new WatchAd popup and hands it this offer.
		m_watchAdPopup = AssetUtils.GetGameObject("UI/Popups/WatchAd");
		m_watchAdPopup.GetComponent<WatchAd>().Init(this);
		UIManager.Instance.PushPopupUI(m_watchAdPopup);
	}

	public void PlayAd()
	{
		// push tmp popup
		m_fakeForOverlay = new GameObject {name = "FakeForOverlay"};
		// Stays on the popup stack until OnAnimationEnd pops it.
		UIManager.Instance.PushPopupUI(m_fakeForOverlay);

		// In order not to show an animation on top of another visible animation, we want to hide this animation until the user completes the video
		Hide(false);

		// Stops the app from rebooting when it resumes after the ad returns; the listener, or the
		// check below when the ad is gone, turns this back on.
		Singleton<AppStateManager>.Instance.rebootOnResume = false;

		// For pausing audio during the Heyzap video
		HZIncentivizedAdWrapper.AdDisplayListener listener = delegate (string adState, string adTag) 
		{
			// The reward is recorded in PlayerPrefs before the server call; the response callback
			// deletes these keys whether or not the call succeeded.
			if (adState.Equals("incentivized_result_complete"))
			{
				// Adjusting for user leaving our app without verifying the reward.
				PlayerPrefsX.SetBool("haveAdReward", true);
				PlayerPrefs.SetString("haveAdRewardID", m_productID);
				PlayerPrefs.SetInt("haveAdRewardTime", GameState.Instance.EstimatedServerTime);

				// Re-enabled in OnAnimationEnd.
				UIManager.Instance.DisableAutomaticUIUpdates();

				// Event
				Singleton<NetworkManager>.Instance.GetVideoReward(m_productID, delegate (NetworkResponse r)
				{
					Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.shop_offers_count);

					UIManager.Instance.HideModalSpinner();

					PlayerPrefsX.SetBool("haveAdReward", false);
					PlayerPrefs.DeleteKey("haveAdRewardID");
					PlayerPrefs.DeleteKey("haveAdRewardTime");

					if (r.IsSuccessful)
					{
						int productAmount = r.ResponseData.GetInt("productAmount");
						// Enum.Parse throws if the server string is not a PrizeType name.
						PrizeType productType = (PrizeType)Enum.Parse(typeof(PrizeType), r.ResponseData.GetString("productType"));

						CommonAnimations.PlayAnimationByPrize(productAmount, productType, OnAnimationEnd);
					}
					else
					{
						OnAnimationEnd();
					}
				});
				HZIncentivizedAdWrapper.Fetch();

				// Restored as soon as the request is sent, not when it answers.
				Singleton<AppStateManager>.Instance.rebootOnResume = true;

				// Unmute audio
				if (PlayerPrefs.GetInt(SoundManager.IsMusicEnabledKey, 1) == 1)
				{
					MasterAudio.UnmuteBus("MUSIC");
				}
				if (PlayerPrefs.GetInt(SoundManager.IsFxEnabledKey, 1) == 1)
				{
					MasterAudio.UnmuteBus("FX");
				}
			}
			else if (adState.Equals("incentivized_result_incomplete") ||
				adState.Equals("failed"))
			{
				// An incomplete or failed view gives no reward and only restores the UI; any other
				// ad state is ignored.
				OnAnimationEnd();

				Singleton<AppStateManager>.Instance.rebootOnResume = true;
			}
		};

		// Heyzap watch video
		HZIncentivizedAdWrapper.SetDisplayListener(listener);

		// After 0.5 s availability is checked again; if the offer is in cooldown or the ad is
		// gone, the UI is restored without showing a video.
		DOVirtual.DelayedCall(0.5f, delegate
			{
				if (IsAvailable())
				{
					// Mute audio
					if (PlayerPrefs.GetInt(SoundManager.IsMusicEnabledKey, 1) == 1)
					{
						MasterAudio.MuteBus("MUSIC");
					}

					if (PlayerPrefs.GetInt(SoundManager.IsFxEnabledKey, 1) == 1)
					{
						MasterAudio.MuteBus("FX");
					}

					// Show the video
					HZIncentivizedAdWrapper.Show();
				}
				else
				{
					OnAnimationEnd();

					Singleton<AppStateManager>.Instance.rebootOnResume = true;
				}
			}, false);
	}

	/// <summary>
	/// Shared teardown after a reward animation, a failed claim, an incomplete or failed ad, or a
	/// missing ad. It pops the placeholder created by PlayAd and unmutes each bus the saved
	/// settings enable (missing keys count as enabled).
	/// </summary>
	private void OnAnimationEnd()
	{
		UIManager.Instance.HideModalSpinner();
		UIManager.Instance.EnableAutomaticUIUpdates();

		UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);

		UIManager.Instance.PopPopupUI(m_fakeForOverlay);
		Utils.Destroy(m_fakeForOverlay, 0f);

		Show();

		// Unmute audio
		if (PlayerPrefs.GetInt(SoundManager.IsMusicEnabledKey, 1) == 1)
		{
			MasterAudio.UnmuteBus("MUSIC");
		}
		if (PlayerPrefs.GetInt(SoundManager.IsFxEnabledKey, 1) == 1)
		{
			MasterAudio.UnmuteBus("FX");
		}
	}

	/// <summary>
	/// Does nothing when already visible. When out of cooldown but no ad is loaded, it only
	/// activates the object and sets the waiting flag, keeping the visuals at zero scale.
	/// </summary>
	public void Show()
	{
		if (isVisible)
			return;

		gameObject.SetActive(true);

		if (IsAvailableButWaitingForHeyzap())
		{
			showWhenHezyapAvailable = true;
			return;
		}

		isVisible = true;
		showWhenHezyapAvailable = false;

		m_spinAnimator.transform.DOScale(0.55f, 0.5f).SetEase(Ease.OutBack);
		m_text.transform.DOScale(0.55f, 0.5f).SetEase(Ease.OutBack);

		m_spinAnimator.StopPlayback();
		m_spinAnimator.Rebind();
		// Back-dates the spin timer so the first spin comes about 5 s after showing.
		m_lastSpinAnimationTime = Time.time - 5;
	}

	/// <summary>
	/// Returns early unless visible or waiting. After the 0.2 s scale-down the object's active
	/// state becomes remainActive, so the default false also stops Update.
	/// </summary>
	public void Hide(bool remainActive = false)
	{
		if (!isVisible && !showWhenHezyapAvailable)
			return;

		isVisible = false;
		showWhenHezyapAvailable = false;

		m_spinAnimator.transform.DOScale(0, 0.2f);

		m_text.transform.DOScale(0, 0.2f).OnComplete(delegate
		{
			this.gameObject.SetActive(remainActive);
		});
	}

	/// <summary>
	/// In cooldown only when the player has an entry for this product whose time is later than
	/// server time; no entry means no cooldown.
	/// </summary>
	public bool IsInCooldown()
	{
		return UserState.CurrentPlayer.canWatchRewardedVideoTimes.ContainsKey(m_productID) &&
			UserState.CurrentPlayer.canWatchRewardedVideoTimes[m_productID] > GameState.Instance.EstimatedServerTime;
	}

	public bool IsAvailableButWaitingForHeyzap()
	{
		return !IsInCooldown() && !HZIncentivizedAdWrapper.IsAvailable();
	}

	/// <summary>
	/// Differs from IsAvailableButWaitingForHeyzap only in the wrapper check; during cooldown both
	/// return false.
	/// </summary>
	public bool IsAvailable()
	{
		return !IsInCooldown() && HZIncentivizedAdWrapper.IsAvailable();
	}

	public string ProductID()
	{
		return m_productID;
	}
}
