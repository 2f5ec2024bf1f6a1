using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Boomlagoon.JSON;
using Spine.Unity;

/// <summary>
/// The wheel screen: the wheel with its own UI (spin button, spins bar, settings button, spin
/// pack icon, free offer and special offer buttons). GameManager deactivates the wheel while another screen
/// is shown and calls UpdateSpins every frame, so the spins state stays current off screen too.
/// A spin: the wheel speeds up while spin_roulette is sent, turns at full speed until the reply,
/// then slows down to stop with the won tile under the pointer, and the prize plays.
/// </summary>
public class Roulette : MonoBehaviour {
	public enum State {
		Idle,
		NoSpins,
		Rampup,
		Spinning,
		Slowdown,
		Prize,
		MiniGame
	}

	// The wheel's move out of the way of a full-screen panel, as the map does for the same
	// panels.
	private const float AwayOffsetY = 15.5f;
	// Matches the camera's move back to the wheel (GameManager.GoToRoulette).
	private const float ShowUIDelay = 0.7f;
	// The wheel's speed in degrees per second: it reaches full speed in half a second, and stops
	// about three seconds after the reply, on the won tile.
	private const float MaxSpeed = 720f;
	private const float MinSpeed = 20f;
	private const float Acceleration = 1440f;
	private const float SlowdownDistance = 1080f;
	// How long a won prize plays before the wheel can spin again.
	private const float PrizeTime = 1.5f;
	private const float ShieldPrizeTime = 3.2f;
	// The charged tile counts the spins bar up four seconds into its charge.
	private const float ChargeTime = 5f;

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

	private Transform m_wheel;
	private WheelPointer m_pointer;
	private RouletteTile[] m_tiles;
	private WheelPeg[] m_pegs;
	private RouletteTile m_chargedTile;
	// Null when the game config has no free offer for the wheel.
	private FreeOffer m_freeOffer;

	private float m_angle;
	private float m_speed;
	private float m_deceleration;
	private float m_stopAngle;
	// The spin_roulette reply's data while a spin plays: the won tile and, for a steal or an
	// attack, the mini-game's data.
	private JSONObject m_spinResult;
	private int m_pingedRefillTime;

	public State state {
		get { return m_state; }
	}

	/// <summary>
	/// The state of a wheel that nothing is using: it can spin, or it has no spins left.
	/// </summary>
	private static State NotBusyState {
		get { return UserState.CurrentPlayer.spinsBalance > 0 ? State.Idle : State.NoSpins; }
	}

	/// <summary>
	/// Runs once, from GameManager.Awake: sets up the tiles from the game config with the charged
	/// tile, makes the spin pack icon, the free offer and the special offer, fills the spins bar and
	/// hooks the spin button. The wheel's UI stays hidden until the wheel is shown.
	/// </summary>
	public void Init() {
		m_shownLocalY = transform.localPosition.y;

		m_wheel = transform.Find("Wheel");
		m_pointer = transform.Find("Pointer").GetComponent<WheelPointer>();
		List<RouletteTileState> tileStates = GameConfig.Instance.rouletteTiles;
		m_tiles = new RouletteTile[tileStates.Count];
		m_pegs = new WheelPeg[tileStates.Count];
		for (int i = 0; i < tileStates.Count; i++) {
			m_tiles[i] = m_wheel.Find("Tiles").GetChild(i).GetComponent<RouletteTile>();
			m_tiles[i].Init(tileStates[i]);
			m_pegs[i] = m_wheel.Find("Pegs").GetChild(i).GetComponent<WheelPeg>();
		}
		ResetChargedTile();

		spinPack = SpinPackIcon.Create();
		m_freeOffer = FreeOffer.Create();
		InitSpecialOffer();
		spinsBar.Init(UserState.CurrentPlayer.SpinsMax);
		spinButtonUI.OnMouseDownEvent += OnSpinButtonDown;

		m_state = NotBusyState;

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
			m_state = NotBusyState;
		}

		// The refilled spins come with the server's next reply.
		if (player.spinsBalance < player.SpinsMax && player.spinsRefillTime > 0 && player.spinsRefillTime < GameState.Instance.EstimatedServerTime && player.spinsRefillTime != m_pingedRefillTime) {
			m_pingedRefillTime = player.spinsRefillTime;
			Singleton<NetworkManager>.Instance.PingServer();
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
		if (m_freeOffer != null) {
			m_freeOffer.Show();
		}

		if (specialOffer != null) {
			// The offer object is active on the wheel only, as SpecialOffer.Create makes it.
			specialOffer.gameObject.SetActive(true);
			specialOffer.Show();

			if (specialOffer.displaySpecialOfferBubbleOnShow || GameManager.Instance.ShouldShowSpecialOfferBubble()) {
				specialOffer.displaySpecialOfferBubbleOnShow = false;
				specialOffer.ShowSpecialOfferBubble();
			}
		}
	}

	/// <summary>
	/// Leaving the wheel: its own UI goes away. Safe to call again when already disabled. A spin
	/// left midway ends when the wheel is shown again; the bars meanwhile show the balances that
	/// its reply brought.
	/// </summary>
	public void Disable() {
		HideWheelUI();
		if (m_state != State.Idle && m_state != State.NoSpins) {
			UIManager.Instance.EnableAutomaticUIUpdates();
		}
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
	/// Plays the pending wheel upgrade: clears the saved flag and displayUpgradeSequenceOnShow, so
	/// the gold tiles show the amounts of the new level, and calls onComplete once the tiles and
	/// pegs have played it.
	/// </summary>
	public void StartGoldTilesUpgradeSequence(Action onComplete = null) {
		PlayerPrefsX.SetBool(ComboReward.ShouldDisplayWheelUpgradeSequenceKey, false);
		displayUpgradeSequenceOnShow = false;

		// Only gold tiles are set up again: only their amounts change with the upgrade.
		for (int i = 0; i < m_tiles.Length; i++) {
			if (GameConfig.Instance.rouletteTiles[i].prizeType == PrizeType.Gold) {
				m_tiles[i].Init(GameConfig.Instance.rouletteTiles[i]);
				m_tiles[i].PlayUpgradeSequence();
			}
		}
		foreach (WheelPeg peg in m_pegs) {
			peg.Glow();
		}
		ResetChargedTile();

		DOVirtual.DelayedCall(2f, () => {
			if (onComplete != null) {
				onComplete();
			}
		});
	}

	/// <summary>
	/// Re-applies the player's charged tile, without animation: the old one goes back to its base
	/// prize and the current one, unless expired, is charged.
	/// </summary>
	public void ResetChargedTile() {
		if (m_chargedTile != null) {
			m_chargedTile.Uncharge();
			m_chargedTile = null;
		}

		RouletteTileState charged = UserState.CurrentPlayer.rouletteChargedTile;
		if (charged != null && charged.expiryTime > GameState.Instance.EstimatedServerTimeDouble) {
			m_chargedTile = m_tiles[charged.prizeIndex];
			m_chargedTile.Charge(charged, false);
		}
	}

	/// <summary>
	/// After an attack raised the charged tile count: the new charged tile plays its charge, which
	/// counts the spins bar up to the new balance; the attack left the spins count frozen for it,
	/// so it is handed back to UpdateSpins after that.
	/// </summary>
	public void ChargeTileAfterLevelUp() {
		if (m_chargedTile != null) {
			m_chargedTile.Uncharge();
		}

		RouletteTileState charged = UserState.CurrentPlayer.rouletteChargedTile;
		m_chargedTile = m_tiles[charged.prizeIndex];
		m_chargedTile.Charge(charged, true);

		DOVirtual.DelayedCall(ChargeTime, () => disableSpinsBarAutoUpdate = false);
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
		m_state = NotBusyState;

		Transform clouds = GameManager.Instance.backgroundClouds.transform;
		clouds.localPosition = new Vector3(clouds.localPosition.x, 0f, clouds.localPosition.z);
	}

	/// <summary>
	/// A press on the spin button spins the wheel. With no spins left it goes to the popups, which
	/// offer the spin packs or the spins shop while the button is held.
	/// </summary>
	private void OnSpinButtonDown() {
		if (GameManager.Instance.currentScreen != ScreenType.Wheel || !UIManager.Instance.IsUIInteractionsEnabled) {
			return;
		}

		if (m_state == State.Idle) {
			StartSpin();
		}
		else if (m_state == State.NoSpins) {
			GameManager.Instance.ShowNextPopup();
		}
	}

	private void StartSpin() {
		m_state = State.Rampup;
		m_spinResult = null;
		anySpinOnCurrentSession = true;

		// The reply's userState sets the new balances before the prize is shown, so the bars wait
		// for the prize.
		UIManager.Instance.DisableAutomaticUIUpdates();
		spinsBar.SpinsCount = UserState.CurrentPlayer.spinsBalance - 1;
		m_pointer.DisableMotor();

		Singleton<NetworkManager>.Instance.SpinRoulette(OnSpinReply);
	}

	private void OnSpinReply(NetworkResponse response) {
		if (!response.IsSuccessful) {
			m_speed = 0;
			m_pointer.StopFakeHitAnimation();
			m_pointer.EnableMotor();
			m_state = NotBusyState;
			UIManager.Instance.EnableAutomaticUIUpdates();
			spinButtonUI.Release();
			return;
		}

		m_spinResult = response.ResponseData;
		GameOpsUtils.ReportEvent("spin", "prize_index", m_spinResult.GetInt("prizeIndex"), "prize_type", m_spinResult.GetString("prizeType"),
			"prize_amount", m_spinResult.ContainsKey("prizeAmount") ? m_spinResult.GetInt("prizeAmount") : 0);

		// Saved at once, so a steal or attack that the program stops before is resumed at the
		// next start.
		PrizeType prizeType = (PrizeType)Enum.Parse(typeof(PrizeType), m_spinResult.GetString("prizeType"));
		if (prizeType == PrizeType.Steal) {
			PlayerPrefsX.SetBool("StealInProgress", true);
			PlayerPrefsX.SetIntArray("StealResultData", new int[0]);
		}
		else if (prizeType == PrizeType.Attack) {
			PlayerPrefsX.SetBool("AttackInProgress", true);
		}
	}

	private void Update() {
		if (m_state == State.Rampup) {
			m_speed = Mathf.Min(MaxSpeed, m_speed + Acceleration * Time.deltaTime);
			if (m_speed >= MaxSpeed) {
				m_state = State.Spinning;
				m_pointer.StartFakeHitAnimation();
			}
		}
		else if (m_state == State.Spinning && m_spinResult != null) {
			StartSlowdown();
		}
		else if (m_state == State.Slowdown) {
			m_speed = Mathf.Max(MinSpeed, m_speed - m_deceleration * Time.deltaTime);
		}

		m_angle += m_speed * Time.deltaTime;
		if (m_state == State.Slowdown && m_angle >= m_stopAngle) {
			m_angle = Mathf.Repeat(m_stopAngle, 360f);
			m_speed = 0;
			OnWheelStopped();
		}
		m_wheel.localRotation = Quaternion.Euler(0, 0, m_angle);
	}

	/// <summary>
	/// Picks the stop angle that puts the won tile under the pointer after at least
	/// SlowdownDistance, and the deceleration that stops the wheel there.
	/// </summary>
	private void StartSlowdown() {
		m_state = State.Slowdown;
		m_pointer.StopFakeHitAnimation();
		m_pointer.EnableMotor();

		float tileAngle = m_spinResult.GetInt("prizeIndex") * 360f / m_tiles.Length;
		m_stopAngle = m_angle + SlowdownDistance + Mathf.Repeat(tileAngle - m_angle - SlowdownDistance, 360f);
		m_deceleration = m_speed * m_speed / (2f * (m_stopAngle - m_angle));
	}

	private void OnWheelStopped() {
		m_state = State.Prize;
		RouletteTileState prize = new RouletteTileState(m_spinResult);
		RouletteTile tile = m_tiles[prize.prizeIndex];
		foreach (WheelPeg peg in m_pegs) {
			peg.Blink();
		}

		switch (prize.prizeType) {
			case PrizeType.Gold:
				tile.PlayWinAnimation();
				UIManager.Instance.EnableAutomaticUIUpdates();
				SocialManager.Instance.ReportGoldEarned();
				DOVirtual.DelayedCall(PrizeTime, FinishSpin);
				break;
			case PrizeType.Shield:
				// The tile flies the shield to the resource bar and updates the bar itself.
				tile.PlayWinAnimation();
				DOVirtual.DelayedCall(ShieldPrizeTime, FinishSpin);
				break;
			case PrizeType.Spins:
				// A spins tile has no win animation of its own.
				CommonAnimations.PlayAnimationByPrize(prize.prizeAmount, PrizeType.Spins, () => {
					spinsBar.AnimateSpinCount(UserState.CurrentPlayer.spinsBalance);
					UIManager.Instance.EnableAutomaticUIUpdates();
					DOVirtual.DelayedCall(1f, FinishSpin);
				});
				break;
			case PrizeType.Steal:
			case PrizeType.Attack:
				JSONObject miniGameData = m_spinResult;
				tile.PlayWinAnimation(() => {
					HandleGoToMiniGame();
					if (prize.prizeType == PrizeType.Steal) {
						GameManager.Instance.GoToSteal(miniGameData);
					}
					else {
						GameManager.Instance.GoToAttack(miniGameData);
					}
				});
				break;
		}
	}

	/// <summary>
	/// The prize has played: the wheel can spin again, the next popup shows, and a held spin
	/// button spins once more.
	/// </summary>
	private void FinishSpin() {
		m_state = NotBusyState;
		UIManager.Instance.EnableAutomaticUIUpdates();
		GameManager.Instance.ShowNextPopup();

		if (spinButtonUI.IsPressed) {
			OnSpinButtonDown();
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
		if (m_freeOffer != null) {
			m_freeOffer.Hide();
		}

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
