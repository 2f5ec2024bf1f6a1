using System;
using UnityEngine;
using DG.Tweening;
using Boomlagoon.JSON;
using Spine.Unity;

/// <summary>
/// The wheel screen: the wheel with its own UI (spin button, spins bar, settings button, spin
/// pack icon and special offer button). GameManager deactivates the wheel while another screen
/// is shown and calls UpdateSpins every frame, so the spins state stays current off screen too.
/// </summary>
public class Roulette : MonoBehaviour {
	public enum State {
		Idle,
		NoSpins,
		Rampup,
		Spinning,
		Slowdown,
		MiniGame
	}

	// The wheel's move out of the way of a full-screen panel, as the map does for the same
	// panels.
	private const float AwayOffsetY = 15.5f;
	// Matches the camera's move back to the wheel (GameManager.GoToRoulette).
	private const float ShowUIDelay = 0.7f;

	public GameObject rouletteUI;
	public RouletteUIButton spinButtonUI;
	public SpinsBalaceUI spinsBar;
	public Settings settings;

	[NonSerialized]
	public SpinPackIcon spinPack;
	/// <summary>
	/// Null while the player has no special offer.
	/// </summary>
	[NonSerialized]
	public SpecialOffer specialOffer;

	[NonSerialized]
	public bool anySpinOnCurrentSession;
	/// <summary>
	/// Set to play the gold tiles' upgrade the next time the wheel is shown.
	/// </summary>
	[NonSerialized]
	public bool displayUpgradeSequenceOnShow;
	/// <summary>
	/// While set, UpdateSpins leaves the spins count alone so an animation can count it up.
	/// </summary>
	[NonSerialized]
	public bool disableSpinsBarAutoUpdate;

	private State m_state;
	private float m_shownLocalY;
	private string m_specialOfferId;
	private bool m_specialOfferSpinsOnly;

	public State state {
		get { return m_state; }
	}

	/// <summary>
	/// Runs once, from GameManager.Awake: makes the spin pack icon and the special offer, fills the
	/// spins bar and hooks the spin button. The wheel's UI stays hidden until the wheel is shown.
	/// </summary>
	public void Init() {
		m_shownLocalY = transform.localPosition.y;

		spinPack = SpinPackIcon.Create();
		InitSpecialOffer();
		spinsBar.Init(UserState.CurrentPlayer.SpinsMax);
		spinButtonUI.OnMouseDownEvent += OnSpinButtonDown;

		m_state = UserState.CurrentPlayer.spinsBalance > 0 ? State.Idle : State.NoSpins;

		HideWheelUI();
	}

	/// <summary>
	/// Called every frame, also while the wheel is inactive: the spins count (unless an animation
	/// owns it), the time to the next refill and, when the wheel is not busy, Idle or NoSpins.
	/// </summary>
	public void UpdateSpins() {
		UserState player = UserState.CurrentPlayer;
		bool notBusy = m_state == State.Idle || m_state == State.NoSpins;

		if (!disableSpinsBarAutoUpdate && notBusy) {
			spinsBar.SpinsCount = player.spinsBalance;
		}

		// -1 shows the bar as full.
		spinsBar.NextRefill = player.spinsBalance < player.SpinsMax
			? Mathf.Max(0, player.spinsRefillTime - GameState.Instance.EstimatedServerTime)
			: -1;

		if (notBusy) {
			m_state = player.spinsBalance > 0 ? State.Idle : State.NoSpins;
		}
	}

	/// <summary>
	/// The wheel becomes the current screen. Without animation (the boot) it is put in place at
	/// once, and the boot shows the bars and the wheel's buttons itself. With animation the
	/// navigation bar and the wheel's buttons come in once the camera has arrived, if the wheel is
	/// still the screen then; a wheel moved away for a panel comes back with GoFromShopToWheel.
	/// </summary>
	public void Show(bool animate = true) {
		gameObject.SetActive(true);

		if (!animate) {
			transform.DOKill();
			transform.localPosition = new Vector3(transform.localPosition.x, m_shownLocalY, transform.localPosition.z);
			PlayDeferredUpgradeSequence();
			return;
		}

		DOVirtual.DelayedCall(ShowUIDelay, () => {
			if (this == null || GameManager.Instance.currentScreen != ScreenType.Wheel) {
				return;
			}

			UIManager.Instance.navigationBar.Show();
			ShowWheelUIButtons();
			PlayDeferredUpgradeSequence();
		});
	}

	/// <summary>
	/// The wheel's own buttons only; the callers show the navigation and resource bars.
	/// </summary>
	public void ShowWheelUIButtons() {
		rouletteUI.SetActive(true);
		spinButtonUI.gameObject.SetActive(true);
		spinsBar.gameObject.SetActive(true);
		settings.Show();
		spinPack.Show();

		if (specialOffer != null) {
			// The offer object is active on the wheel only, as SpecialOffer.Create makes it.
			specialOffer.gameObject.SetActive(true);
			specialOffer.Show();

			if (specialOffer.displaySpecialOfferBubbleOnShow) {
				specialOffer.displaySpecialOfferBubbleOnShow = false;
				specialOffer.ShowSpecialOfferBubble();
			}
		}
	}

	/// <summary>
	/// Leaving the wheel: its own UI goes away. Safe to call again when already disabled.
	/// </summary>
	public void Disable() {
		HideWheelUI();
	}

	public void GoFromWheelToShop(bool onlyEnvironment) {
		// The wheel has no environment of its own to move.
		if (onlyEnvironment) {
			return;
		}

		transform.DOKill();
		transform.DOLocalMoveY(m_shownLocalY + AwayOffsetY, 1.2f).SetEase(Ease.OutSine);
	}

	/// <summary>
	/// The reverse of GoFromWheelToShop; a tween only, as the wheel may still be inactive.
	/// </summary>
	public void GoFromShopToWheel(bool onlyEnvironment) {
		if (onlyEnvironment) {
			return;
		}

		transform.DOKill();
		transform.DOLocalMoveY(m_shownLocalY, 0.7f).SetEase(Ease.OutSine).SetDelay(0.4f);
	}

	/// <summary>
	/// Ends the pending wheel upgrade: clears the saved flag and displayUpgradeSequenceOnShow,
	/// then calls onComplete. The tiles' upgrade animation comes with the tiles.
	/// </summary>
	public void StartGoldTilesUpgradeSequence(Action onComplete = null) {
		PlayerPrefsX.SetBool(ComboReward.ShouldDisplayWheelUpgradeSequenceKey, false);
		displayUpgradeSequenceOnShow = false;

		if (onComplete != null) {
			onComplete();
		}
	}

	/// <summary>
	/// Re-applies the player's charged tile; the wheel has no tiles to charge yet.
	/// </summary>
	public void ResetChargedTile() {
	}

	/// <summary>
	/// After an attack raised the charged tile count: the attack left the spins count frozen, so
	/// it is handed back to UpdateSpins.
	/// </summary>
	public void ChargeTileAfterLevelUp() {
		disableSpinsBarAutoUpdate = false;
	}

	/// <summary>
	/// Creates, replaces or removes the special offer to match the player's current one. A new
	/// offer (another id or kind) gets a new object, since an offer object initializes only once.
	/// </summary>
	public void InitSpecialOffer() {
		JSONObject offer = UserState.CurrentPlayer.specialOffer;
		string offerId = offer != null && offer.ContainsKey("id") ? offer.GetString("id") : null;
		bool spinsOnly = offer != null && offer.ContainsKey("spins_only") && offer.GetBoolean("spins_only");

		if (specialOffer != null && offerId == m_specialOfferId && spinsOnly == m_specialOfferSpinsOnly) {
			return;
		}

		if (specialOffer != null) {
			Utils.Destroy(specialOffer.gameObject);
		}

		specialOffer = SpecialOffer.Create();
		m_specialOfferId = specialOffer != null ? offerId : null;
		m_specialOfferSpinsOnly = spinsOnly;
	}

	/// <summary>
	/// Stops the Spine animations under the wheel while it sits in the background; a tile turns
	/// its own back on when it animates.
	/// </summary>
	public void DisableSkeletonAnimations() {
		foreach (SkeletonAnimation skeleton in GetComponentsInChildren<SkeletonAnimation>(true)) {
			skeleton.enabled = false;
		}
	}

	/// <summary>
	/// The player is away in a steal or attack: nothing on the wheel can be used and the bars go
	/// away until HandleReturnFromMiniGame.
	/// </summary>
	public void HandleGoToMiniGame() {
		m_state = State.MiniGame;
		HideWheelUI();
		UIManager.Instance.navigationBar.Hide(true);
		UIManager.Instance.resourceBar.Hide(true);
	}

	/// <summary>
	/// Back from a mini-game; the caller shows the wheel next. The background clouds, moved down
	/// when a mini-game was resumed at start, go back to their place.
	/// </summary>
	public void HandleReturnFromMiniGame() {
		m_state = UserState.CurrentPlayer.spinsBalance > 0 ? State.Idle : State.NoSpins;

		Transform clouds = GameManager.Instance.backgroundClouds.transform;
		clouds.localPosition = new Vector3(clouds.localPosition.x, 0f, clouds.localPosition.z);
	}

	/// <summary>
	/// A press on the spin button. With no spins left it goes to the popups, which offer the spin
	/// packs or the spins shop while the button is held.
	/// </summary>
	private void OnSpinButtonDown() {
		if (GameManager.Instance.currentScreen != ScreenType.Wheel || !UIManager.Instance.IsUIInteractionsEnabled) {
			return;
		}

		if (m_state == State.NoSpins) {
			GameManager.Instance.ShowNextPopup();
		}
	}

	private void PlayDeferredUpgradeSequence() {
		if (displayUpgradeSequenceOnShow) {
			StartGoldTilesUpgradeSequence();
		}
	}

	private void HideWheelUI() {
		rouletteUI.SetActive(false);
		spinButtonUI.gameObject.SetActive(false);
		spinsBar.gameObject.SetActive(false);
		settings.Hide();

		// An icon or offer left active while not visible would show itself again from its own
		// Update, on another screen.
		if (spinPack.IsVisible) {
			spinPack.Hide();
		}
		else {
			spinPack.gameObject.SetActive(false);
		}

		if (specialOffer != null) {
			if (specialOffer.IsVisible) {
				specialOffer.Hide();
			}
			else {
				specialOffer.gameObject.SetActive(false);
			}
		}
	}
}
