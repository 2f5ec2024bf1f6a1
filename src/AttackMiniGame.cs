/*
 * Runs the attack mini-game against another player's island. Awake loads the storm scene and
 * caches its cloud and light sprites. Init builds the target's island from the JSON "target"
 * object and positions it, and Show starts the cloud motion and, after a delay, enables targeting
 * on eligible zones. Picking a zone sends one request to the server, and OnAttackComplete then
 * schedules a timed sequence of delayed calls that ends in a GreedyTime popup or a return to the
 * roulette. Init must run before Show, because Show reads targetState and the island container
 * that Init creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using DG.Tweening;
using DarkTonic.MasterAudio;
using Boomlagoon.JSON;

public class AttackMiniGame : MonoBehaviour
{
	/// <summary>
	/// Only the keys are read here: Show iterates them to choose which zones can become attack
	/// targets.
	/// </summary>
	private Dictionary<ZoneType, Vector3> attackButtonPositions = new Dictionary<ZoneType, Vector3>()
	{
		{ ZoneType.BackLeft, new Vector3(-3, 2) },
		{ ZoneType.BackRight, new Vector3(3, 2) },
		{ ZoneType.FrontRight, new Vector3(3, -2) },
		{ ZoneType.FrontLeft, new Vector3(-3, -2) },
	};

	private GameObject enemyIslandContainer;

	private UserState targetState;

	private AttackGameState attackState;

	private ZoneType selectedZone;

	private SpriteRenderer cloudsTop1;
	private SpriteRenderer cloudsTop1Light;
	private SpriteRenderer cloudsTop2;
	private SpriteRenderer cloudsTop2Light;
	private SpriteRenderer cloudsTop3;
	private SpriteRenderer cloudsTop3Light;
	private SpriteRenderer cloudsTop4;
	private SpriteRenderer cloudsTop4Light;
	private SpriteRenderer cloudsTop5;
	private SpriteRenderer cloudsTop5Light;
	private SpriteRenderer cloudsTopBack;
	private SpriteRenderer cloudsTopBackLight;
	private SpriteRenderer cloudsBottomBackLight;
	private SpriteRenderer cloudsBottomFront;
	private SpriteRenderer cloudsBottomFrontLight;

	private SpriteRenderer bigLight;

	private List<SpriteRenderer> topClouds;
	/// <summary>
	/// topClouds1 and topClouds2 hold base and light sprites in pairs, with the base at an even
	/// index and its light at the next index. lightClouds holds every light overlay that Update
	/// flashes.
	/// </summary>
	private SpriteRenderer[] topClouds1, topClouds2, lightClouds;
	private Vector3 cloudsBottomFrontOriginalPosition;

	/// <summary>
	/// While this is float.MaxValue, Update never flashes. Show sets the first flash time, and
	/// AttackTargetSelected sets it back to float.MaxValue to stop the flashes.
	/// </summary>
	private float nextFlashTime = float.MaxValue;

	/// <summary>
	/// When resuming, Show drops its 2-second delays and schedules the first flash after 1 second
	/// instead of 3.
	/// </summary>
	private bool isResume;

	private PlayerUI targetPlayerUI;

	private GameObject m_attackScene;

	void Awake()
	{
		m_attackScene = AssetUtils.GetGameObject("Attack/AttackScene");

		m_attackScene.transform.parent = transform;
		m_attackScene.transform.localPosition = Vector3.zero;

		cloudsTop1 = m_attackScene.transform.Find("clouds_top/clouds_top_1").GetComponent<SpriteRenderer>();
		cloudsTop1Light = m_attackScene.transform.Find("clouds_top/clouds_top_1_light").GetComponent<SpriteRenderer>();

		cloudsTop2 = m_attackScene.transform.Find("clouds_top/clouds_top_2").GetComponent<SpriteRenderer>();
		cloudsTop2Light = m_attackScene.transform.Find("clouds_top/clouds_top_2_light").GetComponent<SpriteRenderer>();

		cloudsTop3 = m_attackScene.transform.Find("clouds_top/clouds_top_3").GetComponent<SpriteRenderer>();
		cloudsTop3Light = m_attackScene.transform.Find("clouds_top/clouds_top_3_light").GetComponent<SpriteRenderer>();

		cloudsTop4 = m_attackScene.transform.Find("clouds_top/clouds_top_4").GetComponent<SpriteRenderer>();
		cloudsTop4Light = m_attackScene.transform.Find("clouds_top/clouds_top_4_light").GetComponent<SpriteRenderer>();

		cloudsTop5 = m_attackScene.transform.Find("clouds_top/clouds_top_5").GetComponent<SpriteRenderer>();
		cloudsTop5Light = m_attackScene.transform.Find("clouds_top/clouds_top_5_light").GetComponent<SpriteRenderer>();

		cloudsTopBack = m_attackScene.transform.Find("clouds_top/clouds_top_back").GetComponent<SpriteRenderer>();
		cloudsTopBackLight = m_attackScene.transform.Find("clouds_top/clouds_top_back_light").GetComponent<SpriteRenderer>();

		cloudsBottomBackLight = m_attackScene.transform.Find("clouds_bottom_back_light").GetComponent<SpriteRenderer>();
		cloudsBottomFront = m_attackScene.transform.Find("clouds_bottom_front").GetComponent<SpriteRenderer>();
		cloudsBottomFrontLight = m_attackScene.transform.Find("clouds_bottom_front_light").GetComponent<SpriteRenderer>();

		bigLight = m_attackScene.transform.Find("big_light").GetComponent<SpriteRenderer>();

		lightClouds = new SpriteRenderer[] { cloudsTop1Light, cloudsTop2Light, cloudsTop3Light, cloudsTop4Light, cloudsTop5Light, cloudsTopBackLight, cloudsBottomBackLight, cloudsBottomFrontLight };
		topClouds1 = new SpriteRenderer[] { cloudsTop1, cloudsTop1Light, cloudsTop2, cloudsTop2Light };
		topClouds2 = new SpriteRenderer[] { cloudsTop3, cloudsTop3Light, cloudsTop4, cloudsTop4Light, cloudsTop5, cloudsTop5Light, cloudsTopBack, cloudsTopBackLight };

		topClouds = new List<SpriteRenderer>(topClouds1);
		topClouds.AddRange(topClouds2);

		targetPlayerUI = AssetUtils.GetGameObject("UI/PlayerUI").GetComponent<PlayerUI>();
		targetPlayerUI.transform.parent = gameObject.transform;

		// Cached here so Init can undo the 2-unit lift and the tweened drift that Show applies to
		// the front bottom clouds.
		cloudsBottomFrontOriginalPosition = cloudsBottomFront.transform.localPosition;
	}

	public void Init(JSONObject data, bool isResume)
	{
		this.isResume = isResume;

		targetState = new UserState();
		targetState.InitFromJson(data.GetObject("target"), false);

		// AttackTargetSelected acts only in the Waiting state, which Show sets inside its delayed
		// callback.
		attackState = AttackGameState.Init;

		enemyIslandContainer = IslandManager.CreateIsland(
			targetState.currIsland,
			false, // cheat mode
			false, // placing
			targetState, // other user state
			null, // main island manager
			true, // attack target flag
			isResume, // resume attack flag
			true
		);

		enemyIslandContainer.transform.parent = transform;
		enemyIslandContainer.transform.localScale = Vector3.one;

		// make space for attack UI
		float clampedY = float.MaxValue;
		float clampedHeight = float.MinValue;
		// clampedY collects the lowest sprite bottom and clampedHeight the highest sprite top,
		// both in local y. Each bottom is the position minus pivot.y / pixelsPerUnit scaled by
		// lossyScale.y, and each top adds the scaled bounds height to that bottom.
		foreach (SpriteRenderer sr in enemyIslandContainer.GetComponentsInChildren<SpriteRenderer>())
		{
			if (sr.sprite == null || string.IsNullOrEmpty(sr.sprite.name))
			{
				continue;
			}
			clampedY = Mathf.Min(clampedY, sr.transform.localPosition.y - (sr.sprite.pivot.y / sr.sprite.pixelsPerUnit) * sr.transform.lossyScale.y);
			clampedHeight = Mathf.Max(clampedHeight, sr.transform.localPosition.y - (sr.sprite.pivot.y / sr.sprite.pixelsPerUnit) * sr.transform.lossyScale.y + (sr.bounds.size.y * sr.transform.lossyScale.y));
		}
		// The offset is -1 minus the midpoint of the island's vertical extent, clamped to [-5.8,
		// -3.5]. For example, a bottom of -2 and a top of 10 give a midpoint of 4 and an offset of
		// -5. If no sprite qualified, MaxValue + MinValue sums to 0, so t is -1 and is clamped to
		// -3.5.
		var t = Mathf.Clamp(-1.0f - 0.5f * (clampedHeight + clampedY), -5.8f, -3.5f);
		enemyIslandContainer.transform.localPosition = t * Vector3.up;

		targetPlayerUI.transform.localPosition = new Vector3(0.25f, 4.32f, 0);// xp bar same level as power bar
		targetPlayerUI.gameObject.SetActive(true);
		targetPlayerUI.Init(targetState, true);
		targetPlayerUI.Show(false);

		// The light overlays start fully transparent and only become visible when Update flashes
		// them.
		foreach (SpriteRenderer sr in lightClouds)
		{
			sr.color = new Color(1f, 1f, 1f, 0f);
			sr.gameObject.SetActive(true);
		}
		cloudsBottomFront.transform.localPosition = cloudsBottomFrontOriginalPosition;

		// The spins bar stays frozen during the attack. OnAttackComplete turns it back on when it
		// fails or takes the non-GreedyTime path.
		GameManager.Instance.roulette.disableSpinsBarAutoUpdate = true;
	}

	public void Show()
	{
		UIManager.Instance.DisableAutomaticUIUpdates();

		Utils.DelayedCall(transform, isResume ? 0 : 2, () =>
		{
			attackState = AttackGameState.Waiting;

			// determine which attack buttons are enabled
			List<ZoneType> targetZones = new List<ZoneType>();
			foreach (ZoneType zone in attackButtonPositions.Keys)
			{
				// A zone becomes a target only if its upgrade level is nonzero and it is not
				// already damaged.
				if (targetState.currIsland.UpgradeLevels[zone] != 0 && !targetState.currIsland.DamagedZones.Contains(zone))
				{
					targetZones.Add(zone);
				}
			}
			enemyIslandContainer.GetComponent<IslandManager>().EnableAttackTargets(targetZones, AttackTargetSelected);
		});

		// Stepping by 2 gives each base cloud and its light overlay the same random duration of
		// 7–11 seconds per -90° turn, so the pair rotates together. Incremental infinite loops
		// keep the rotation going.
		for (int i = 0; i < topClouds1.Length; i += 2)
		{
			float duration = 5f + UnityEngine.Random.Range(2f, 6f);
			topClouds1[i].transform.DOLocalRotate(new Vector3(0, 0, -90), duration, RotateMode.Fast)
			.SetEase(Ease.Linear)
			.SetLoops(-1, LoopType.Incremental)
			.SetRelative();
			topClouds1[i + 1].transform.DOLocalRotate(new Vector3(0, 0, -90), duration, RotateMode.Fast)
			.SetEase(Ease.Linear)
			.SetLoops(-1, LoopType.Incremental)
			.SetRelative();
		}

		// Here each sprite draws its own duration, so these clouds rotate independently of one
		// another.
		foreach (SpriteRenderer sr in topClouds2)
		{
			sr.transform.DOLocalRotate(new Vector3(0, 0, -90), 5f + UnityEngine.Random.Range(2f, 6f), RotateMode.Fast)
			.SetEase(Ease.Linear)
			.SetLoops(-1, LoopType.Incremental)
			.SetRelative();
		}

		// The clouds start 2 units high and slide down 2 units over 1 second back to their resting
		// spot. After that they sway 0.5 units vertically over 4 seconds and 0.5 units
		// horizontally over 7 seconds, in yoyo loops.
		cloudsBottomFront.transform.localPosition += 2f * Vector3.up;
		cloudsBottomFront.transform.DOLocalMoveY(-2.0f, 1.0f).SetRelative()
		.SetDelay(isResume ? 0.0f : 2.0f)
		.OnComplete(() =>
		{
			cloudsBottomFront.transform.DOLocalMoveY(0.5f, 4).SetRelative()
				.SetEase(Ease.InOutSine)
				.SetLoops(1000, LoopType.Yoyo);
			cloudsBottomFront.transform.DOLocalMoveX(0.5f, 7).SetRelative()
				.SetEase(Ease.InOutSine)
				.SetLoops(1000, LoopType.Yoyo);
		});

		nextFlashTime = Time.time + (isResume ? 1 : 3);
	}

	void Update()
	{
		if (Time.time > nextFlashTime)
		{
			// reset next flash time
			nextFlashTime = nextFlashTime + UnityEngine.Random.Range(0.3f, 1.5f);

			// flash the light clouds and fade them out
			foreach (SpriteRenderer sr in lightClouds)
			{
				// Each overlay jumps to an alpha of 0.1–0.3 and then fades to 0 over 0.2–2
				// seconds, after a delay of 0.05–0.1 seconds.
				sr.color = new Color(1f, 1f, 1f, UnityEngine.Random.Range(0.1f, 0.3f));
				var dur = UnityEngine.Random.Range(0.2f, 2.0f);
				sr.DOColor(new Color(1f, 1f, 1f, 0f), dur)
					.SetDelay(UnityEngine.Random.Range(0.05f, 0.1f));
			}
		}
	}

	private void AttackTargetSelected(ZoneType selectedZone)
	{
		PlayerPrefs.SetString("AttackTargetSelected", selectedZone.ToString());
		this.selectedZone = selectedZone;

		nextFlashTime = float.MaxValue;

		// Only the first selection made while Waiting sends a request, because the state moves on
		// to AttackLaunched straight away.
		if (attackState == AttackGameState.Waiting)
		{
			attackState = AttackGameState.AttackLaunched;

			// confirm attack with server
			Singleton<NetworkManager>.Instance.CompleteAttack(selectedZone.ToString(), isResume, OnAttackComplete);
		}
	}

	private void OnAttackComplete(NetworkResponse response)
	{
		if (response.IsSuccessful)
		{
			PlayerPrefsX.SetBool("AttackInProgress", false);

			bool attackSucceeded = response.ResponseData.GetBoolean("attackSucceeded");
			int gloryWon = response.ResponseData.GetInt("gloryPointsWon");

			// GreedyTime is chosen when the player's charged tile count differs from the value
			// cached in cachedValues.
			bool goToGreedyTime = ((int)UserState.CurrentPlayer.cachedValues["ChargedTileCount"]) != UserState.CurrentPlayer.ChargedTileCount;

			// play attack timeline

			float t = 0;

			foreach (var c in topClouds)
			{
				c.DOColor(Color.white, 1.5f);
			}

			// Ten yoyo loops of a 0.15-second shake last about 1.5 seconds, which covers the storm
			// stage.
			GameManager.Instance.worldCamera.transform.DOShakePosition(0.15f, new Vector3(0.5f, 0.7f),
				100, 0, false).SetLoops(10, LoopType.Yoyo);
			MasterAudio.PlaySoundAndForget("attack_storm");

			// first flash lightning and storm
			var overlayTimes = new float[] { 0.3f, 0.6f, 0.8f, 1.1f, 1.4f };
			// Each of the five flashes shows the AttackLight background for 0.1 seconds and then
			// switches back to Attack.
			foreach (var overlayTime in overlayTimes)
			{
				Utils.DelayedCall(transform, t + overlayTime, () => Background.Switch("AttackLight"));
				Utils.DelayedCall(transform, t + overlayTime + 0.1f, () => Background.Switch("Attack"));
			}

			// after lightning and storm hit the enemy island
			// play small attack effect on correct zone

			t = t + 1.5f;
			Utils.DelayedCall(transform, t, () =>
			{
				// cloud break timeline
				targetPlayerUI.Hide(true);
				bigLight.gameObject.SetActive(true);

				// The lambda uses the attackSucceeded and gloryWon values captured from the
				// response above.
				enemyIslandContainer.GetComponent<IslandManager>().AttackZone(selectedZone, attackSucceeded, gloryWon);

				GameManager.Instance.worldCamera.transform.DOShakePosition(0.1f, new Vector3(0.5f, 0.7f),
					100, 0, false).SetLoops(4, LoopType.Yoyo);
				GameManager.Instance.worldCamera.transform.DOShakePosition(0.1f, 0.5f * new Vector3(0.5f, 0.7f),
					100, 0, false).SetLoops(4, LoopType.Yoyo);
				GameManager.Instance.worldCamera.transform.DOShakePosition(0.1f, 0.2f * new Vector3(0.5f, 0.7f),
					100, 0, false).SetLoops(4, LoopType.Yoyo).SetDelay(0.5f);
			});

			// after the trees gets destroyed
			// hide attack background and display main island UI

			t = t + 1;
			Utils.DelayedCall(transform, t, () =>
			{

				targetPlayerUI.gameObject.SetActive(false);
				bigLight.gameObject.SetActive(false);

				foreach (SpriteRenderer sr in lightClouds)
				{
					sr.DOColor(new Color(1f, 1f, 1f, 0f), 1.5f);
				}
			});

			// show resource bar and update the resources

			t = t + (attackSucceeded ? 1.5f : 0.1f);
			Utils.DelayedCall(transform, t, () =>
			{
				UIManager.Instance.resourceBar.gameObject.SetActive(true);
				UIManager.Instance.resourceBar.Show();
				SocialManager.Instance.ReportAttack();
			});

			if (goToGreedyTime)
			{
				Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_greedy_time_count);

				// With GreedyTime, the popup appears 2 seconds after the resource bar. Dismiss and
				// the roulette handoff follow 3 seconds after that.
				t = t + 2;
				Utils.DelayedCall(transform, t, () =>
				{
					var greedyTimePopup = AssetUtils.GetGameObject("UI/Popups/GreedyTime");

					Utils.DelayedCall(transform, 3.0f, Dismiss);
					Utils.DelayedCall(transform, 3.0f, GameManager.Instance.roulette.HandleReturnFromMiniGame);

					UIManager.Instance.PushPopupUI(greedyTimePopup);
					UIManager.Instance.UpdateGlory();
				});
			}
			else
			{
				// Spins bar updates are re-enabled here; on the GreedyTime path the wheel does it
				// once the tile is charged.
				GameManager.Instance.roulette.disableSpinsBarAutoUpdate = false;

				t = t + (attackSucceeded ? 4.2f : 3.7f);
				Utils.DelayedCall(transform, t, () =>
				{
					GoBackToRoulette();
				});
			}
		}
		else
		{
			// attack failed
			if(response.FailureReason == "invalid_target")
			{
				PlayerPrefsX.SetBool("AttackInProgress", false);
			}
			
			GameManager.Instance.roulette.disableSpinsBarAutoUpdate = false;
			GoBackToRoulette();
		}
	}

	/// <summary>
	/// Returns to the wheel screen and then calls Dismiss last, which kills this object's tweens
	/// and destroys the island.
	/// </summary>
	private void GoBackToRoulette()
	{
		UIManager.Instance.resourceBar.Show();

		GameManager.Instance.GoToRoulette(0.7f);
		GameManager.Instance.roulette.HandleReturnFromMiniGame();
		GameManager.Instance.roulette.Show(true);
		GameManager.Instance.currentScreen = ScreenType.Wheel;
		Dismiss();
	}

	public void Dismiss()
	{
		// cleanup
		foreach (Component c in transform.GetComponentsInChildren<Component>())
		{
			// Passing true completes each tween before killing it, so targets end at their final
			// values rather than mid-animation.
			DOTween.Kill(c, true);
		}
		DOTween.Kill(gameObject, true);

		// The island is destroyed rather than reused, so Init must run again to create a new one
		// before the next Show.
		Utils.Destroy(enemyIslandContainer);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Init lasts until Show's delayed callback sets Waiting. Waiting accepts one selection, and
	/// AttackLaunched holds after the request has been sent.
	/// </summary>
	private enum AttackGameState
	{
		Init,
		Waiting,
		AttackLaunched,
	}
}
