/*
 * Runs a steal mini-game. Awake loads and parents the attack bar, one piggy per name, a player UI
 * panel and a prize label. Init seeds each piggy with health from JSON and a share of the target's
 * gold, then either restores saved hits or builds the enemy island. Each attack goes from
 * AttackLaunchComplete through lightning strikes on living piggies, whose
 * PiggyShotAnimationComplete calls lead to AttackFinishComplete, which resumes the bar or calls
 * RaidCompleted. Finish waits for the server callback before returning to the roulette and calling
 * Dismiss. Awake must run before Init, and Init before Show.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Totals for one raid. attackDamage holds one entry per hit in order, so its Count is also the
/// number of attacks made.
/// </summary>
public class StealResultData
{
	public int goldCollected = 0;
	public int totalDamage = 0;
	public List<int> attackDamage = new List<int>();
}

public class StealMiniGame : MonoBehaviour 
{
	private int attackRound = 0;
	private AttackBar attackBar;

	public int numberOfAttacks = 3;
	/// <summary>
	/// Reads raidResultData, which Init creates, so this needs Init to have run first.
	/// </summary>
	public int AttacksMade {
		get { return raidResultData.attackDamage.Count; }
	}

	public StealResultData raidResultData;
	
	/// <summary>
	/// Vertical shift applied in Awake, placing the attack bar and piggies 16 units above this
	/// object.
	/// </summary>
	public static float piggiesOffset = 16f;
	public static Vector3 attackBarShowPos = new Vector3(0, -4.71f, 0);
	
	private UserState targetState;
	/// <summary>
	/// Index i selects the piggy prefab, the i-th targetHealth entry and the i-th prize ratio, so
	/// the order matters.
	/// </summary>
	public static string[] piggyNames = { "bronze", "silver", "gold" };
	private List<StealPiggy> piggies;

	/// <summary>
	/// Living piggy count; the shot-finished callbacks for an attack are compared against it.
	/// </summary>
	private int piggiesLeft;
	private int piggiesShotFinished = 0;
	/// <summary>
	/// Set by the server callback; Finish keeps rescheduling itself until this is true.
	/// </summary>
	private bool stealCompleteCallbackReceived;
	/// <summary>
	/// While true, StartLightningSoundLoop replays the loop clip every 1.4 s; AttackLaunchComplete
	/// clears it after one second.
	/// </summary>
	private bool isLightningSoundLooping = false;

	private bool isResume;

	private GameObject enemyIslandContainer;
	private PlayerUI playerUI;
	private GameObject prizeLabel;

	void Awake() 
	{
		numberOfAttacks = 3;
		attackBar = AssetUtils.GetGameObject("Steal/AttackBar").GetComponent<AttackBar>();
		attackBar.transform.parent = transform;
		attackBar.transform.localPosition = attackBarShowPos + piggiesOffset * Vector3.up;
		
		piggies = new List<StealPiggy>();
		for (int i = 0; i < piggyNames.Length; i++)
		{
			StealPiggy piggy = AssetUtils.GetGameObject("Steal/StealPiggy_" + piggyNames[i]).GetComponent<StealPiggy>();

			// The prefab's world position is reused as its local position under this object, then
			// raised by piggiesOffset.
			Vector3 originalLocation = piggy.transform.position;
			piggy.transform.parent = transform;
			piggy.transform.localPosition = originalLocation;
			piggy.transform.localPosition += piggiesOffset * Vector3.up;
			piggies.Add(piggy);
		}
		playerUI = AssetUtils.GetGameObject("UI/PlayerUI").GetComponent<PlayerUI>();
		playerUI.transform.parent = gameObject.transform;
		playerUI.transform.localPosition = new Vector3(0.25f, 8f, 0f);

		prizeLabel = AssetUtils.GetGameObject("Steal/StealTransitionPrizeLabel");
		prizeLabel.transform.parent = gameObject.transform;
		// With the player UI at local y 8, the label sits at y 10.3.
		prizeLabel.transform.localPosition = new Vector3(0, playerUI.transform.localPosition.y + 2.3f);
	}

	/// <summary>
	/// Indexes the piggies built in Awake; data needs a "target" object and a "targetHealth" array
	/// with at least one entry per piggy name.
	/// </summary>
	public void Init(JSONObject data, bool isResume)
	{
		targetState = new UserState();
		targetState.InitFromJson(data.GetObject("target"), false);

		this.isResume = isResume;
		raidResultData = new StealResultData();
		piggiesLeft = piggies.Count;
		stealCompleteCallbackReceived = false;
		isLightningSoundLooping = false;

		attackBar.Init();

		for (int i = 0; i < piggyNames.Length; i++)
		{
			StealPiggy piggy = piggies[i];

			// health
			int piggyHealth = data.GetArray("targetHealth")[i].Int;
			
			// prize
			int prizeToWin = Mathf.RoundToInt(targetState.goldBalance * GameConfig.Instance.stealPrizeRatios[i]);
			
			piggy.Init(piggyNames[i], piggyHealth, prizeToWin, i);
		}

		if (isResume)
		{
			// Rebuilds the raid from saved hits; for example, saved [40, 30] gives totalDamage 70
			// and attackRound 2, leaving one attack of three.
			raidResultData.attackDamage = new List<int>(PlayerPrefsX.GetIntArray("StealResultData"));
			foreach (int damage in raidResultData.attackDamage) raidResultData.totalDamage += damage;
			
			attackRound = raidResultData.attackDamage.Count;
			
			foreach (StealPiggy piggy in piggies)
			{
				// Each piggy takes the cumulative damage, and those it kills are dropped from
				// piggiesLeft so shot counting matches.
				piggy.Resume(raidResultData.totalDamage);
				
				if (!piggy.IsAlive)
				{
					piggiesLeft--;
				}
			}

			playerUI.gameObject.SetActive(false);
			prizeLabel.gameObject.SetActive(false);
		}
		else
		{
			enemyIslandContainer = IslandManager.CreateIsland(targetState.currIsland, false, false, targetState, "steal", false, false, false);
			enemyIslandContainer.transform.localScale = 1.1f * Vector3.one;
			enemyIslandContainer.transform.parent = transform;
			
			// Finds the island's vertical extent across all its sprites so it can be centred on
			// this object's origin.
			float minY = float.MaxValue;
			float maxY = float.MinValue;
			SpriteRenderer[] enemyIslandRenderers = enemyIslandContainer.GetComponentsInChildren<SpriteRenderer>();

			foreach (SpriteRenderer islandPartRenderer in enemyIslandRenderers)
			{
				minY = Mathf.Min(minY, islandPartRenderer.transform.localPosition.y - islandPartRenderer.bounds.extents.y * islandPartRenderer.transform.lossyScale.y);
				maxY = Mathf.Max(maxY, islandPartRenderer.transform.localPosition.y + islandPartRenderer.bounds.extents.y * islandPartRenderer.transform.lossyScale.y);
			}
			// For example, minY -3 and maxY 5 give an offset of -1, moving the midpoint to y 0.
			float yOffset = -0.5f * (maxY + minY);
			enemyIslandContainer.transform.localPosition = yOffset * Vector3.up;
			
			playerUI.gameObject.SetActive(true);
			playerUI.Init(targetState, false);			
			
			prizeLabel.gameObject.SetActive(true);
			prizeLabel.transform.Find("Canvas/Text").GetComponent<KZText>().text = Utils.NumberToShortString((long) targetState.goldBalance, 10);
		}
	}

	public void Show()
	{
		// Paired with EnableAutomaticUIUpdates in Finish.
		UIManager.Instance.DisableAutomaticUIUpdates();
		
		if (isResume)
		{
			attackBar.Show(isResume);

			// A resumed raid with no attacks left or no piggy alive goes straight to completion
			// after one second.
			if (attackRound == numberOfAttacks || piggiesLeft == 0)
			{
				Utils.DelayedCall(transform, 1, () => { RaidCompleted(); });
			}
		}
		else {
			attackRound = 0;
			// After a 5.5 s intro, every prize-label sprite fades out over 0.7 s, and each fade's
			// completion runs the same hides.
			Utils.DelayedCall(transform, 5.5f, () =>
			{
				Singleton<TutorialManager>.Instance.StartTutorialStep(TutorialStep.Steal, null);
				attackBar.Show(isResume);
				foreach (var prizeLabelRenderer in prizeLabel.GetComponentsInChildren<SpriteRenderer>())
				{
					prizeLabelRenderer.DOFade(0, 0.7f).OnComplete(() =>
					{
						prizeLabel.gameObject.SetActive(false);
						playerUI.gameObject.SetActive(false);
						enemyIslandContainer.SetActive(false);
					});
				}
			});
		}
	}

	/// <summary>
	/// The popup's main button finishes the tutorial step, reveals the attack bar's button and
	/// closes the popup.
	/// </summary>
	public void StartStealTutorial()
	{
		var stealTutorialPopup = AssetUtils.GetGameObject("UI/Popups/StealTutorial");
		stealTutorialPopup.name = "StealTutorial";
		stealTutorialPopup.GetComponent<Popup>().AddOnMainBtnClick(() =>
		{			
			Singleton<TutorialManager>.Instance.FinishTutorialStep(TutorialStep.Steal, null);
			
			attackBar.ShowButton();
			stealTutorialPopup.GetComponent<Popup>().Close();
		});
		UIManager.Instance.PushPopupUI(stealTutorialPopup);
	}
	
	public void PiggyShotAnimationComplete()
	{
		// The count is reset at each launch, and the attack finishes once every living piggy has
		// reported.
		piggiesShotFinished++;
		
		if (piggiesShotFinished == piggiesLeft)
		{
			AttackFinishComplete();
		}
	}

	public void AttackLaunchComplete()
	{
		// For example, a SlotValue of 37.6 gives 38 damage.
		int attackDamageValue = Mathf.RoundToInt((float) attackBar.SlotValue);
		
		raidResultData.attackDamage.Add(attackDamageValue);
		raidResultData.totalDamage += attackDamageValue;
		attackRound++;
		
		// Saves all hits so far, so Init with isResume can rebuild this raid.
		PlayerPrefsX.SetIntArray("StealResultData", raidResultData.attackDamage.ToArray());

		SocialManager.Instance.ReportStealHitPower(attackDamageValue);
		SocialManager.Instance.ReportCompleteStealPower(raidResultData.totalDamage);


		piggiesShotFinished = 0;
		
		// Gives living piggies consecutive slots 0, 1, 2, so each strike starts 0.2 s after the
		// previous one.
		int aliveIndex = 0;
		// Each piggy waits maxDelay minus its own stagger; with three alive, strikes at 0, 0.2 and
		// 0.4 s plus 0.05 s wait 0.6, 0.4 and 0.2 s, so each totals 0.65 s.
		float maxDelay = piggiesLeft*0.2f;
		for (int i = 0; i<piggies.Count; i++)
		{
			int currPiggyIndex = i;
			if (piggies[currPiggyIndex].IsAlive)
			{
				int currPiggyPosIndex = aliveIndex;
				Utils.DelayedCall(transform, currPiggyPosIndex*0.2f, () =>
				{
					Animator lightningAnimator = AssetUtils.GetGameObject("Steal/StealLightningAnimator").GetComponent<Animator>();
					lightningAnimator.transform.parent = this.transform;

					// The first bolt drops from 8 units above piggy 0; later bolts start at the
					// piggy one index earlier in the list, alive or not.
					Vector3 from = currPiggyPosIndex == 0 ?  piggies[0].transform.position + 8 * Vector3.up : piggies[currPiggyIndex - 1].transform.position;
					Vector3 to = piggies[currPiggyIndex].transform.position;
					float distance = Vector3.Distance(from, to);
					// Stretches the sprite in proportion to the distance, while its x scale is
					// capped at 2.
					float scaleY = (distance/lightningAnimator.GetComponent<SpriteRenderer>().bounds.size.y)*4f;
					// The angle from up to the from-to vector, signed by horizontal direction,
					// turns the bolt along the segment.
					float rotation = (from.x > to.x ? -1 : 1)*Vector3.Angle(Vector3.up, (from - to));
					
					lightningAnimator.transform.position =  0.5f*(from + to);
					lightningAnimator.transform.localRotation = Quaternion.AngleAxis(rotation, Vector3.forward);

					lightningAnimator.transform.localScale = new Vector3(Mathf.Min(2f, scaleY), scaleY, 1f);
					
					lightningAnimator.Play("StealLightning");
					lightningAnimator.enabled = true;

					// Destroys the bolt once the current state's clip length has elapsed.
					DOVirtual.DelayedCall(lightningAnimator.GetCurrentAnimatorStateInfo(0).length, () =>
					{
						Utils.Destroy(lightningAnimator.gameObject);
					});

					Utils.DelayedCall(transform, 0.05f, () =>
					{
						piggies[currPiggyIndex].ShootPiggy(attackBar.SlotValue, maxDelay - currPiggyPosIndex*0.2f);
					});
				});
				aliveIndex++;
			}
		}

		// Keeps the electric loop chaining for one second only.
		isLightningSoundLooping = true;
		float soundDuration = 1f;
		Utils.DelayedCall(transform, soundDuration, () =>
		{
			isLightningSoundLooping = false;
			
		});
		MasterAudio.PlaySoundAndForget("steal_lightning");

		StartLightningSoundLoop();
	}

	/// <summary>
	/// Plays the loop clip, and 1.4 s later either replays itself or, once the flag is false, plays
	/// it once more and fades that play out over 1 s.
	/// </summary>
	private void StartLightningSoundLoop()
	{
		MasterAudio.PlaySoundAndForget("steal_electric_loop");

		Utils.DelayedCall(transform, 1.4f, () =>
		{
			if (isLightningSoundLooping)
			{
				StartLightningSoundLoop();
			}
			else
			{
				var playSoundResult = MasterAudio.PlaySound("steal_electric_loop");
				if (playSoundResult != null)
				{
					playSoundResult.ActingVariation.fadeOutTime = 1f;
					playSoundResult.ActingVariation.FadeOutNow();
				}
			}
		});
	}

	private void AttackFinishComplete()
	{
		// Recounts living piggies, since this attack may have killed some.
		piggiesLeft = 0;
		
		foreach (StealPiggy piggy in piggies)
		{
			if (piggy.IsAlive)
			{
				piggiesLeft++;
			}
		}
		
		// The raid ends when every attack is used or no piggy is alive; otherwise the bar resumes
		// after 1.2 s.
		if (attackRound == numberOfAttacks || piggiesLeft == 0)
		{
			RaidCompleted();
		}
		else
		{
			Utils.DelayedCall(transform, 1.2f, attackBar.Resume);
		}
	}

	public void RaidCompleted()
	{
		// The server request runs alongside the finish animations; Finish waits for its callback.
		Singleton<NetworkManager>.Instance.CompleteSteal(raidResultData.totalDamage, isResume, StealCompleteCallback);

		// Only gold from dead piggies counts, and the sum is passed to every piggy's finish
		// animation.
		int goldWon = 0;
		foreach (StealPiggy piggy in piggies)
		{
			if (!piggy.IsAlive)
			{
				goldWon += piggy.gold;
			}
		}
		
		Utils.DelayedCall(transform, 1, () =>
		{
			foreach (StealPiggy piggy in piggies)
			{
				piggy.PlayFinishAnimation(goldWon);
			}

			// The coin sound plays only when fewer than two piggies survive.
			if (piggiesLeft < 2)
			{
				MasterAudio.PlaySoundAndForget("steal_coins_add_up");
			}

			// The player's active bonus index selects the multiplier, and a multiplier above 1
			// lengthens the wait.
			float bonusMultiplier = GameConfig.Instance.stealBonusMultipliers[UserState.CurrentPlayer.activeStealBonusMultiplier];
			float delayToWin = (bonusMultiplier > 1) ? 5 : 3; // delay to account for extra bonus animation
			
			UIManager.Instance.DisableAutomaticUIUpdates();
			
			Utils.DelayedCall(transform, delayToWin, Finish);
		});
	}

	private void ReportStealCompletedEvent()
	{
		// Keys are damage_0, damage_1 and so on, plus the sum and gold collected; target-state
		// entries with the same key overwrite earlier ones.
		var eventParameters = new Dictionary<string, object>();

		int sumAttacks = 0;
		for (int i = 0; i < raidResultData.attackDamage.Count; i++)
		{
			eventParameters[string.Format("damage_{0}", i)] = raidResultData.attackDamage[i];
			sumAttacks += raidResultData.attackDamage[i];
		}
		eventParameters["damage_sum"] = sumAttacks;
		eventParameters["gold_collected"] = raidResultData.goldCollected;
		
		Dictionary<string, object> targetStateDict = targetState.ToDictionary("target");
		foreach (var kv in targetStateDict)
		{
			eventParameters[kv.Key] = kv.Value;
		}

		GameOpsUtils.ReportEvent("raid_complete", eventParameters);
	}

	/// <summary>
	/// Success stores the collected gold and reports the event, and "invalid_target" also clears
	/// the in-progress flag. Other failures leave StealInProgress set, but every outcome marks the
	/// callback as received.
	/// </summary>
	private void StealCompleteCallback(NetworkResponse response) {
		if (response.IsSuccessful) {
			PlayerPrefsX.SetBool("StealInProgress", false);
			raidResultData.goldCollected = response.ResponseData.GetInt("goldCollected");
			ReportStealCompletedEvent();
		} else if (response.FailureReason == "invalid_target") {
			PlayerPrefsX.SetBool("StealInProgress", false);
		}
		
		stealCompleteCallbackReceived = true;
	}
	
	/// <summary>
	/// Polls every 0.1 s until the callback has arrived, then re-centres this object and the world
	/// camera at x 0, restores the UI, returns to the roulette and calls Dismiss after 2 s.
	/// </summary>
	private void Finish()
	{
		if (stealCompleteCallbackReceived)
		{
			transform.position = new Vector3(0, transform.position.y, transform.position.z);
			Transform worldTransform = GameManager.Instance.worldCamera.transform;
			worldTransform.position = new Vector3(0, worldTransform.position.y, worldTransform.position.z);

			UIManager.Instance.resourceBar.Show();
			UIManager.Instance.EnableAutomaticUIUpdates();

			GameManager.Instance.GoToRoulette(0.7f);
			GameManager.Instance.roulette.HandleReturnFromMiniGame();
			GameManager.Instance.roulette.Show(true);
			GameManager.Instance.currentScreen = ScreenType.Wheel;

			SocialManager.Instance.ReportGoldEarned();

			Utils.DelayedCall(transform, 2, Dismiss);
		}
		else {
			Utils.DelayedCall(transform, 0.1f, Finish);
		}
	}

	/// <summary>
	/// Kills tweens on every child component and on this object, destroys the island if one was
	/// built (only on fresh raids), then deactivates this object.
	/// </summary>
	public void Dismiss()
	{
		foreach (var c in transform.GetComponentsInChildren<Component>())
		{
			DOTween.Kill(c);
		}

		DOTween.Kill(gameObject);
		
		if (enemyIslandContainer != null)
		{
			Utils.Destroy(enemyIslandContainer);
		}
		
		gameObject.SetActive(false);
	}
}
