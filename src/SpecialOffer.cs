/*
 * Runs a special-offer widget: a side button that slides in from the screen edge, opens an
 * animated offer panel over a dimming overlay, shows a countdown, and buys the offer. Create
 * instantiates one of two prefabs based on the player's offer data. Update retries Init once per
 * server second until the store item reports it was initiated from the store; Init then fills the
 * text, icon and bonus percentage and calls Show. Show, Hide, Open and Close share m_isVisible and
 * m_isOpen, and openOnShow holds an Open request made while hidden. Buy picks a payment route, and
 * the purchase callbacks restore UI interaction. Static members replay a stored reward through a
 * combo-reward animation.
 */
using System;
using System.Linq;
using Boomlagoon.JSON;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Facebook.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class SpecialOffer : MonoBehaviour {
	[SerializeField]
	Button m_openBtn;

	[SerializeField]
	Button m_closeBtn;

	[SerializeField]
	Image m_shopFrame;

	[SerializeField]
	KZText m_btnEndsInText;

	[SerializeField]
	KZText m_btnTitleText;

	[SerializeField]
	Image m_overlay;

	[SerializeField]
	Button m_buyButton;

	[SerializeField]
	Image m_icon;

	[SerializeField]
	KZText m_text;

	[SerializeField]
	KZText m_endsInText;

	[SerializeField]
	KZText m_price;

	[SerializeField] Sprite m_spinsOnlySprite;
	[SerializeField] Sprite m_spinsAndGoldSprite;
	[SerializeField] Sprite m_spinsAndGreedyTimeSprite;
	[SerializeField] Sprite m_spinsAndWheelSprite;
	[SerializeField] Sprite m_spinsAndStealSprite;
	[SerializeField]
	KZText m_bonusText;

	[SerializeField]
	GameObject m_specialOfferBubble;
	/// <summary>
	/// Both set in Awake: the shown Y is the bubble's prefab Y and the hidden Y is the open
	/// button's Y, so the bubble rises out of the button.
	/// </summary>
	float m_specialOfferBubbleShowY;
	float m_specialOfferBubbleHiddenY;
    public bool displaySpecialOfferBubbleOnShow;
    public bool openOnShow;
    public bool specialOfferBubbleShown;
    float offsetLeft = -385;
	float offsetTop = 410;
	float offsetX = 185;
	float offsetY = -303;

	Vector3 m_shopFrameOpenPos;
	Vector3 m_shopFrameOpenScale;
	bool m_isVisible = false;
	bool m_isOpen;
	bool m_isInitiatedFromStore = false;
	bool m_isInBuyingProcess = false;
	/// <summary>
	/// Estimated server time in seconds of the last Init call; Update compares against it to retry
	/// Init at most once per second.
	/// </summary>
	int m_lastInitTime = 0;
	/// <summary>
	/// Starts at Int32.MaxValue so the first UpdateState sees a change and writes the timer texts.
	/// </summary>
	int m_currentTimeLeft = Int32.MaxValue;
	float m_openBtnShowPosX;
	float m_openBtnHidePosX;
	float m_openBtnJumpPosX;
	/// <summary>
	/// World-space Y of the button, -5.75 units.
	/// </summary>
	float m_openBtnPosY = -575f / 100.0f;
	string m_endsInFormat;
	/// <summary>
	/// Static, so it is shared by every instance; non-null means a reward is waiting to be
	/// displayed.
	/// </summary>
	public static JSONObject restoredReward = null;
	public IAPStoreItem specialOfferStoreItem;

	public bool IsOpen {
		get { return m_isOpen; }
	}

	public bool IsVisible {
		get { return m_isVisible; }
	}

	public static void SetRestoredReward(JSONObject reward)
	{
		restoredReward = reward;
	}

	public static bool ShouldDisplayRestoredReward ()
	{
		return restoredReward != null;
	}

	public static void DisplayRestoredReward ()
	{
		// Shop interactions stay disabled until the animation finishes. The callback clears the
		// reward before ShowNextPopup, so ShouldDisplayRestoredReward returns false if it is
		// queried again.
		UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Shop);
		PlayComboRewardAnimation (restoredReward, () =>
		{
			restoredReward = null;
			UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);
			GameManager.Instance.ShowNextPopup();
		});
	}

	public static void PlayComboRewardAnimation (JSONObject reward, System.Action callback = null)
	{
		// Loads a fresh ComboReward object, hooks the optional callback to its Finished event, and
		// shows it only after a 0.6 s delay.
		ComboReward comboReward = AssetUtils.GetGameObject("UI/ComboUpgrade/ComboReward").GetComponent<ComboReward>();
		comboReward.Init (reward, "2");

		if (callback != null)
		{
			comboReward.Finished += callback;
		}

		DOVirtual.DelayedCall (0.6f, delegate () {
			comboReward.Show(false);
		});
    }

    public static bool IsSupported { get { return true; } }

    /// <summary>
    /// Returns null when the player has no offer or the offer lacks "id". A true "spins_only"
    /// selects the beginners prefab. The new object starts active only on the Wheel screen.
    /// </summary>
    public static SpecialOffer Create()
    {
        SpecialOffer offer = null;
        if (IsSupported) {
            if (UserState.CurrentPlayer.specialOffer != null && UserState.CurrentPlayer.specialOffer.ContainsKey("id"))
            {
                bool spinsOnly = UserState.CurrentPlayer.specialOffer.ContainsKey("spins_only") && UserState.CurrentPlayer.specialOffer.GetBoolean("spins_only");
                string SpecialOfferPath = spinsOnly ? "SpecialOfferBeginners" : "SpecialOffer";
                offer = AssetUtils.GetGameObject(string.Format(("UI/Shop/{0}"), SpecialOfferPath)).GetComponent<SpecialOffer>();
                offer.gameObject.SetActive(GameManager.Instance.currentScreen == ScreenType.Wheel);
            }
        }
        return offer;
    }

	void Awake()
	{
		// Stores the open pose first, then collapses the frame to zero scale at the button's
		// position, so Open and Close tween between the button and this pose.
		m_shopFrameOpenPos = m_shopFrame.transform.localPosition;
		m_shopFrameOpenScale = m_shopFrame.transform.localScale;
		m_shopFrame.transform.localScale = Vector3.zero;
		m_shopFrame.transform.localPosition = m_openBtn.transform.localPosition;

		m_openBtn.onClick.AddListener (Open);
		m_closeBtn.onClick.AddListener (delegate {
			Close ();
		});

		// The bubble starts hidden, at zero scale and at the button's Y, matching the state
		// HideSpecialOfferBubble leaves.
		m_specialOfferBubbleHiddenY = m_openBtn.transform.localPosition.y;
		m_specialOfferBubbleShowY = m_specialOfferBubble.transform.localPosition.y;
		m_specialOfferBubble.SetActive (false);
		m_specialOfferBubble.transform.localPosition = new Vector3(m_specialOfferBubble.transform.localPosition.x, m_specialOfferBubbleHiddenY);
		m_specialOfferBubble.transform.localScale = Vector3.zero;

		m_overlay.gameObject.SetActive (false);
		// Zero-duration fade sets the overlay fully transparent at once, so Open's fade to 0.5
		// starts from zero.
		m_overlay.DOFade (0, 0);
		m_overlay.GetComponent<Button> ().onClick.AddListener (delegate {
			Close ();
		});

		m_buyButton.onClick.AddListener(Buy);

		// Starts the self-rescheduling jump loop; it keeps running while the widget is hidden but
		// jumps only when visible.
		StartJumpSequence();
	}

	public void Init()
	{
		// Stamped before any early exit, so a failed attempt still waits a second before Update
		// retries.
		m_lastInitTime = GameState.Instance.EstimatedServerTime;
		specialOfferStoreItem = new IAPStoreItem(GameConfig.Instance.storeItems[UserState.CurrentPlayer.specialOffer.GetString("id")]);
		// When the item is not yet initiated from the store nothing else happens, and Update keeps
		// calling Init.
		if (specialOfferStoreItem.IsInitiatedFromStore)
		{
			m_isInitiatedFromStore = true;
			m_icon.sprite = m_spinsOnlySprite;
			string description = string.Empty;
			// Beginner products show only the spin count of the first configured item, with the
			// one-time-offer wording.
			if (specialOfferStoreItem.ProductID.StartsWith("beginners"))
			{
				m_endsInFormat = Localize.Get("one_time_offer_ends_in_x");
				description = string.Format(Localize.Get("x_spins"), specialOfferStoreItem.storeItemConfig.items[0].amount);
			}
			else
			{
				m_endsInFormat = Localize.Get("ends_in_x");
				UpgradeType? upgradeType = null;
				if (UserState.CurrentPlayer.specialOffer.ContainsKey("upgradeType"))
				{
					// Enum.Parse throws ArgumentException if the string names no UpgradeType
					// member.
					upgradeType = (UpgradeType)Enum.Parse(typeof(UpgradeType), UserState.CurrentPlayer.specialOffer.GetString("upgradeType"));
				}
				// usdPrice sums a reference value for the bundle: 5 per upgrade, 2.99 per
				// spins-pack unit, 0.0000029 per gold unit, and nothing for other types. The icon
				// is set per item, so a later gold or upgrade item overrides an earlier one's
				// sprite.
				float usdPrice = 0f;
				foreach (StoreItemConfig item in specialOfferStoreItem.storeItemConfig.items)
				{
					if (item.productType == ProductType.Upgrades)
                    {
                        if (upgradeType.HasValue)
                        {
                            switch (upgradeType.Value)
                            {
                                case UpgradeType.ChargedTile:
                                    description += Localize.Get("greedy_time_level_up");
                                    m_icon.sprite = m_spinsAndGreedyTimeSprite;
                                    break;
                                case UpgradeType.RouletteGoldTiles:
                                    description += Localize.Get("wheel_level_up");
                                    m_icon.sprite = m_spinsAndWheelSprite;
                                    break;
                                case UpgradeType.StealMinMaxGold:
                                    description += Localize.Get("steal_level_up");
                                    m_icon.sprite = m_spinsAndStealSprite;
                                    break;
                            }
                        }
                        usdPrice += 5;
                    } else if (item.productType == ProductType.SpinsPack)
					{
						// Shown spins are the pack amount times the player's SpinsMax.
						description += string.Format(Localize.Get("x_spins"), item.amount * UserState.CurrentPlayer.SpinsMax);
						usdPrice += 2.99f * item.amount;
					} else if (item.productType == ProductType.Gold)
					{
						description += string.Format(Localize.Get("x_gold"), Utils.NumberToShortString((long)item.amount));
						usdPrice += 0.0000029f * item.amount;
						m_icon.sprite = m_spinsAndGoldSprite;
                    } else
					{
						// Other product types use a localization key built from "x_" and the
						// lowercased type name.
						description += string.Format(Localize.Get("x_" + item.productType.ToString().ToLower()), item.amount);
					}
					// A "+" separator goes between items, found by comparing each item with the
					// list's last element.
					if (item != specialOfferStoreItem.storeItemConfig.items[specialOfferStoreItem.storeItemConfig.items.Count - 1])
					{
						description += "\n+\n";
					}
				}
				if (usdPrice > 0)
				{
					// Example: one spins pack (2.99) plus 1,000,000 gold (2.9) gives usdPrice
					// 5.89; with priceUSD 2.99, floor((1 - 2.99 / 5.89) * 100) = floor(49.2) = 49,
					// shown as the +49% text.
					m_bonusText.text = string.Format(Localize.KZGet("+x%_free"), Mathf.FloorToInt((1 - specialOfferStoreItem.storeItemConfig.priceUSD / usdPrice) * 100));
				} else
				{
					// With no priced item there is no bonus to show, so the bonus text's parent is
					// hidden.
					m_bonusText.transform.parent.gameObject.SetActive(false);
				}
			}
			m_text.text = description;
			m_price.text = specialOfferStoreItem.Price;

			// Russian text gets a smaller font shifted 0.25 units left; Start also moves the
			// button's shown X left by 0.25 for Russian.
			if (LocalizationManager.instance.loadedLocalizationLang == LocalizationLang.Russian)
			{
				TextMeshProUGUI[] buttonTexts = m_openBtn.GetComponentsInChildren<TextMeshProUGUI>();
				foreach (TextMeshProUGUI buttonText in buttonTexts) {
					buttonText.fontSize = 0.95f;
					buttonText.transform.position += 0.25f * Vector3.left;
				}
			}
            // Called after m_isInitiatedFromStore is true, so Show takes its full slide-in branch.
            Show();
		}
	}

	void Update()
	{
		if (((BootManager.IsSyranor || BootManager.IsFB) && Application.platform == RuntimePlatform.WebGLPlayer)
			|| Purchaser.Instance.IsInitialized)
		{
			// Init is retried at most once per server second until the store item reports it was
			// initiated from the store. On web builds for Syranor or Facebook this runs without
			// waiting for Purchaser to initialize.
			if (!m_isInitiatedFromStore && UserState.CurrentPlayer.specialOffer.ContainsKey("id") && GameState.Instance.EstimatedServerTime - m_lastInitTime >= 1)
			{
				Init();
			}
		}

		// The countdown refreshes only while visible, initiated and not mid-purchase, so a
		// purchase in progress freezes the timer.
		if (IsVisible && m_isInitiatedFromStore && !m_isInBuyingProcess)
		{
			UpdateState();
		}
	}

	void Start()
	{
		// Passing false keeps local position and scale under UIRoot.
		transform.SetParent(GameObject.Find("UIRoot").transform, false);
		// Shown X is half the camera width in world units minus 1.2. Example: 1920 px at 100 px
		// per unit gives 9.6 - 1.2 = 8.4, hide X 13.4 and jump X 8.2.
		m_openBtnShowPosX = 0.5f * GameManager.Instance.uiCamera.pixelWidth / GameManager.Instance.UIPixelsPerUnit() - 1.2f;
		m_openBtnHidePosX = m_openBtnShowPosX + 5;
        if (LocalizationManager.instance.loadedLocalizationLang == LocalizationLang.Russian)
        {
            m_openBtnShowPosX -= 0.25f;
        }
		// Computed after the Russian shift, so the jump is always 0.2 left of the final shown X.
		m_openBtnJumpPosX = m_openBtnShowPosX - 0.2f;
		// The button starts off screen at the hide X; Show slides it in.
		m_openBtn.transform.position = new Vector3(m_openBtnHidePosX, m_openBtnPosY, m_openBtn.transform.position.z);
		m_specialOfferBubble.transform.position = new Vector3(m_openBtn.transform.position.x + 3 / 100.0f, m_specialOfferBubble.transform.position.y, m_specialOfferBubble.transform.position.z);

		foreach (Canvas canvas in GetComponentsInChildren<Canvas>())
		{
			canvas.worldCamera = GameManager.Instance.uiCamera;
		}
	}

	/// <summary>
	/// Text is rebuilt only when the seconds left change. Once the player no longer has an offer,
	/// the widget hides itself.
	/// </summary>
	void UpdateState()
	{
		if (UserState.CurrentPlayer.HaveSpecialOffer())
		{
			if (m_currentTimeLeft != UserState.CurrentPlayer.specialOffer.GetInt("expire_at") - GameState.Instance.EstimatedServerTime)
			{
				m_currentTimeLeft = UserState.CurrentPlayer.specialOffer.GetInt("expire_at") - GameState.Instance.EstimatedServerTime;
				m_btnEndsInText.text = Utils.FormatTimerText(m_currentTimeLeft);
				m_endsInText.text = string.Format(m_endsInFormat, m_btnEndsInText.text);
			}
		} else
		{
			Hide();
		}
	}

	/// <summary>
	/// DOKill(true) completes the killed tweens, snapping them to their end values before new
	/// tweens start. The overlay and the title text are not killed here.
	/// </summary>
	void ClearTweens()
	{
		m_openBtn.GetComponent<Image>().DOKill(true);
		m_btnEndsInText.DOKill(true);
		m_openBtn.transform.DOKill(true);
		m_shopFrame.transform.DOKill(true);
		m_specialOfferBubble.transform.DOKill(true);
	}

	/// <summary>
	/// Opening also marks the bubble as shown, so ShowSpecialOfferBubble will not show it
	/// afterwards. While hidden, the request is stored in openOnShow and Show replays it.
	/// </summary>
	public void Open()
	{
		if (m_isOpen)
		{
			return;
		}

        specialOfferBubbleShown = true;

        if (!IsVisible)
        {
            openOnShow = true;
            return;
        }
        
        m_isOpen = true;
		m_openBtn.interactable = false;
		m_closeBtn.interactable = true;
        displaySpecialOfferBubbleOnShow = false;
        // The server is told only once; the local flag is set at the same time so later opens skip
        // the call.
        if (!UserState.CurrentPlayer.specialOffer.GetBoolean("is_shown"))
        {
            Singleton<NetworkManager>.Instance.SetSpecialOfferShown();
            UserState.CurrentPlayer.specialOffer["is_shown"] = true;
        }

        GameManager.Instance.roulette.rouletteUI.SetActive(false);
        ClearTweens();

		m_btnEndsInText.DOFade(0, 0.1f);
		m_btnTitleText.DOFade(0, 0.1f);
		// Once the button has faded, its Y is reset to m_openBtnPosY, dropping any highlight
		// bounce offset.
		m_openBtn.GetComponent<Image>().DOFade(0, 0.1f)
			.OnComplete(delegate {
				m_openBtn.transform.DOKill(true);
				m_openBtn.transform.localPosition = new Vector3(m_openBtn.transform.localPosition.x, m_openBtnPosY, m_openBtn.transform.localPosition.z);
			});

		m_specialOfferBubble.GetComponent<Image>().DOFade(0, 0.1f);
		HideSpecialOfferBubble();

		// The frame grows and moves from the button to the stored open pose with an elastic ease
		// over 0.5 s.
		m_shopFrame.transform.DOScale(m_shopFrameOpenScale, 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);
		m_shopFrame.transform.DOLocalMove(m_shopFrameOpenPos, 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);

		m_overlay.gameObject.SetActive(true);
		m_overlay.DOFade(0.5f, 0.5f);

		MasterAudio.PlaySoundAndForget("ui_open");

		Singleton<TutorialManager>.Instance.StartTutorialStep(TutorialStep.Build);
	}

	/// <summary>
	/// timeMultiplier scales every duration; Hide passes 0.5 to close twice as fast.
	/// </summary>
	public void Close(float timeMultiplier = 1)
	{
		if (!m_isOpen)
		{
			return;
		}

		m_isOpen = false;
		m_openBtn.interactable = true;
		m_closeBtn.interactable = false;
		GameManager.Instance.roulette.rouletteUI.SetActive(true);
		ClearTweens();

		m_shopFrame.transform.DOScale(Vector3.zero, 0.2f * timeMultiplier).SetEase(Ease.InSine);
		// The frame shrinks back onto the button's current local position, mirroring Open.
		m_shopFrame.transform.DOLocalMove(m_openBtn.transform.localPosition, 0.2f * timeMultiplier).SetEase(Ease.InSine);

		m_openBtn.GetComponent<Image>().DOFade(1, 0.2f * timeMultiplier).SetDelay(0.15f * timeMultiplier);

		m_btnEndsInText.DOFade(1, 0.2f * timeMultiplier).SetDelay(0.15f * timeMultiplier);
		m_btnTitleText.DOFade(1, 0.2f * timeMultiplier).SetDelay(0.15f * timeMultiplier);
		// The overlay is deactivated only after its fade, so its Button stops catching clicks once
		// it is invisible.
		m_overlay.DOFade(0, 0.2f * timeMultiplier)
			.OnComplete(delegate {
				m_overlay.gameObject.SetActive(false);
			});

		MasterAudio.PlaySoundAndForget("ui_close");
	}

	/// <summary>
	/// Runs only when the button is visible and the panel closed. The sequence loops forever: two
	/// 0.8-unit hops, each step 0.3 s, then a 1 s pause, all measured from the Y at call time.
	/// </summary>
	public void HighlightShopButton()
	{
		if (m_isVisible && !m_isOpen)
		{
			float duration = 0.3f;
			float shift = 8 / 10.0f;
			float defaultY = m_openBtn.transform.localPosition.y;
			DOTween.Sequence().Append(m_openBtn.transform.DOLocalMoveY(defaultY, duration))
				.Append(m_openBtn.transform.DOLocalMoveY(defaultY + shift, duration))
				.Append(m_openBtn.transform.DOLocalMoveY(defaultY, duration))
				.Append(m_openBtn.transform.DOLocalMoveY(defaultY + shift, duration))
				.Append(m_openBtn.transform.DOLocalMoveY(defaultY, duration)).AppendInterval(1f).SetTarget(transform).SetLoops(-1);
		}
	}

	public void Hide()
	{
		if (!m_isVisible)
		{
			return;
		}

		// Cleared first so Update stops refreshing the countdown.
		m_isVisible = false;
		ClearTweens();

		// When open, the panel closes at half speed and the button slides out after 0.3 s;
		// otherwise it slides out at once. In both cases the object is deactivated 0.4 s later.
		if (m_isOpen)
		{
			Close(0.5f);
			m_openBtn.transform.DOMoveX(m_openBtnHidePosX, 0.1f).SetEase(Ease.InSine).SetDelay(0.3f);
        } else
		{
			m_openBtn.transform.DOMoveX(m_openBtnHidePosX, 0.1f).SetEase(Ease.InSine);
		}

		DOVirtual.DelayedCall(0.4f, delegate {
			gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Does nothing if already visible or if the player has no offer.
	/// </summary>
	public void Show()
	{
		if (m_isVisible || !UserState.CurrentPlayer.HaveSpecialOffer())
		{
			return;
		}

		// Before Init succeeds this only activates the object so its Update can run Init, which
		// calls Show again.
		if (!m_isInitiatedFromStore)
		{
			gameObject.SetActive(true);
		} else
		{
			m_isVisible = true;
			ClearTweens();

			gameObject.SetActive(true);
			m_openBtn.transform.DOMoveX(m_openBtnShowPosX, 0.5f).SetEase(Ease.OutBack, 1);
			// Replays an Open that was requested while the widget was hidden.
			if (openOnShow)
			{
				openOnShow = false;
				Open();
			}
		}
	}

	/// <summary>
	/// Shown at most once per instance, and never while the panel is open. While hidden it only
	/// sets displaySpecialOfferBubbleOnShow.
	/// </summary>
	public void ShowSpecialOfferBubble()
	{
		if (specialOfferBubbleShown || IsOpen)
		{
			return;
		}

		if (!IsVisible)
		{
			displaySpecialOfferBubbleOnShow = true;
			return;
		}

        Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.special_offer_bubble);
        specialOfferBubbleShown = true;
		m_specialOfferBubble.SetActive(true);
		m_specialOfferBubble.transform.DORotate(Vector3.zero, 0);
		// Timeline: rise and grow over 1 s, wiggle at 1.2 s and 10 s, hide at 20 s.
		DOTween.Sequence().Insert(0, m_specialOfferBubble.transform.DOLocalMoveY(m_specialOfferBubbleShowY, 1).SetEase(Ease.OutElastic, 0.5f, 0.5f))
		.Insert(0, m_specialOfferBubble.transform.DOScale(1, 1).SetEase(Ease.OutElastic, 0.5f, 0.5f))
		.Insert(1.2f, rotateSpecialOfferBubble())
		.Insert(10, rotateSpecialOfferBubble())
		.InsertCallback(20, new TweenCallback(HideSpecialOfferBubble));
	}

	/// <summary>
	/// A damped wiggle of nine steps whose angle alternates sign and shrinks from 4 degrees to 0,
	/// lasting 0.54 s in total.
	/// </summary>
	private Sequence rotateSpecialOfferBubble()
	{
		return DOTween.Sequence().Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, -4), 0.1f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, 3.5f), 0.09f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, -3), 0.08f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, 2.5f), 0.07f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, -2), 0.06f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, 1.5f), 0.05f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, -1), 0.04f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, 0.5f), 0.03f).SetEase(Ease.OutBack, 0.5f, 0.5f))
		.Append(m_specialOfferBubble.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.02f).SetEase(Ease.OutBack, 0.5f, 0.5f));
	}

	/// <summary>
	/// Used by Open and by the bubble's own sequence; it deactivates the bubble only after the
	/// scale tween completes.
	/// </summary>
	public void HideSpecialOfferBubble()
	{
		m_specialOfferBubble.transform.DOLocalMoveY(m_specialOfferBubbleHiddenY, 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);
		m_specialOfferBubble.transform.DOScale(0, 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f)
			.OnComplete(delegate {
				m_specialOfferBubble.SetActive(false);
			});
	}

	/// <summary>
	/// Reschedules itself every 30 to 59 seconds, since Random.Range on ints excludes the maximum.
	/// It jumps only when the widget is visible, closed and the bubble is inactive.
	/// </summary>
	void StartJumpSequence()
	{
		if (IsVisible && !IsOpen && !m_specialOfferBubble.activeSelf)
		{
			Jump();
		}

		Utils.DelayedCall(transform, UnityEngine.Random.Range(30, 60), StartJumpSequence);
	}

	void Jump()
	{
		// Four yoyo loops of 0.2 s move the button left and back twice, ending where it started
		// after 0.8 s.
		m_openBtn.transform.DOMoveX(m_openBtnJumpPosX, 0.2f).SetLoops(4, LoopType.Yoyo);
	}

	void Buy()
	{
		// The buying flag pauses UpdateState. Interaction stays disabled until a purchase callback
		// restores it.
		m_buyButton.interactable = false;
		m_isInBuyingProcess = true;
		UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Shop);
		UIManager.Instance.DisableAutomaticUIUpdates();
		if (BootManager.IsSyranor && Application.platform == RuntimePlatform.WebGLPlayer)
		{
			Singleton<NetworkManager>.Instance.SetPingInterval(GameConfig.Instance.serverPingIntervalWhenWaitingForSyranorPurchase);
			SyranorPurchaseInProcess.Show();
			// On Syranor the purchase happens on the web page. The panel closes here and the ping
			// interval changes while the result is awaited.
			Close();
			// The purchase is started on the hosting page with the product ID. Nothing here
			// subscribes a callback for this route.
			Application.ExternalCall("SyranorWrapper.purchasePackage", specialOfferStoreItem.ProductID);
		}
		else if (BootManager.IsFB && Application.platform == RuntimePlatform.WebGLPlayer)
		{
			// On Facebook the player is connected first if needed, and payment starts only if the
			// connection succeeds.
			if (FB.IsLoggedIn)
			{
				FacebookConnect.PayWithProductId(specialOfferStoreItem.ProductID, OnPurchaseComplete);
			}
			else
			{
				FacebookConnect.ConnectWithCallback(delegate (bool isConnected) {
					if (isConnected)
					{
						FacebookConnect.PayWithProductId(specialOfferStoreItem.ProductID, OnPurchaseComplete);
					}
				});
			}
		} else
		{
			// Both handlers are subscribed before BuyProductID, so an immediate result still
			// reaches them.
			Singleton<Purchaser>.Instance.PurchaseCompleteWithResponse += OnPurchaseComplete;
			Singleton<Purchaser>.Instance.PurchaseFailed += OnPurchaseFailed;
			Singleton<Purchaser>.Instance.BuyProductID(specialOfferStoreItem.ProductID);
		}
	}

	void OnPurchaseComplete(string productId, NetworkResponse response)
	{
		// Both handlers are removed first, so each Buy triggers at most one of them.
		Singleton<Purchaser>.Instance.PurchaseCompleteWithResponse -= OnPurchaseComplete;
		Singleton<Purchaser>.Instance.PurchaseFailed -= OnPurchaseFailed;
		// Success needs a successful response that contains a "reward" object; anything else just
		// restores the UI.
		if (response.IsSuccessful && response.ResponseData.ContainsKey("reward"))
		{
			GameManager.Instance.islandView.IslandShop.Init(GameManager.Instance.islandView.IslandManager.islandState.islandName);
			if (productId.StartsWith("beginners"))
			{
				// Beginners path: after 0.6 s the widget resets its state, deactivates, restores
				// the roulette UI and plays the spins animation. Interaction returns 1.1 s after
				// that.
				Utils.Hide(this.gameObject, true);
				Utils.DelayedCall(transform, 0.6f, delegate {
					m_isOpen = false;
					m_isVisible = false;
					gameObject.SetActive(false);
					GameManager.Instance.roulette.rouletteUI.SetActive(true);

					int spins = response.ResponseData.GetObject("reward").GetInt("spins");
					CommonAnimations.ShowKidGivesParticlesAnimation(ProductType.Spins, spins);
					DOVirtual.DelayedCall(1.1f, delegate () {
						UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);
						UIManager.Instance.EnableAutomaticUIUpdates();
						m_isInBuyingProcess = false;
						m_buyButton.interactable = true;
					});
				});
			} else
			{
				Utils.Hide(this.gameObject, true);
				// Other offers play the combo reward at once and restore interaction when it
				// finishes, while the widget deactivates after 0.6 s.
				PlayComboRewardAnimation(response.ResponseData.GetObject("reward"), () => {
					UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);
					UIManager.Instance.EnableAutomaticUIUpdates();
					m_isInBuyingProcess = false;
					m_buyButton.interactable = true;
				});
				Utils.DelayedCall(transform, 0.6f, delegate {
					m_isOpen = false;
					m_isVisible = false;
					gameObject.SetActive(false);
					GameManager.Instance.roulette.rouletteUI.SetActive(true);
				});
			}
		} else
		{
			UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);
			UIManager.Instance.EnableAutomaticUIUpdates();
			m_isInBuyingProcess = false;
			m_buyButton.interactable = true;
		}
	}

	/// <summary>
	/// Restores the same state as a failed completion and removes both handlers, so a later Buy
	/// subscribes them afresh.
	/// </summary>
	void OnPurchaseFailed(string productId)
	{
		Singleton<Purchaser>.Instance.PurchaseCompleteWithResponse -= OnPurchaseComplete;
		Singleton<Purchaser>.Instance.PurchaseFailed -= OnPurchaseFailed;
		m_isInBuyingProcess = false;
		m_buyButton.interactable = true;
		UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);
		UIManager.Instance.EnableAutomaticUIUpdates();
	}
}
