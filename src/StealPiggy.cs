/*
 * Runs one piggy target in the steal mini-game: it keeps health and gold, plays a chain of hit,
 * death or recovery animations, shows a pop-up health bar and reveals a prize when health reaches
 * zero. Awake caches the child objects and their resting layout. Init must run before each round
 * to reset them. ShootPiggy starts a state machine in which PlayNextAnimOnComplete schedules
 * itself after each clip and advances piggyState. On both the death and recovery paths it calls
 * PiggyShotAnimationComplete on the parent StealMiniGame. Resume applies damage without the shot
 * sequence, and PlayFinishAnimation runs only on dead piggies.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class StealPiggy : MonoBehaviour
{
	private enum PiggyState
	{
		Jump,
		Hit,
		DeathShake,
		DeathUpdateBar,
		DeathExplode,
		DeathDone,
		RecoveryFall,
		RecoveryUpdateBar
	}

	[SerializeField]
	private Sprite standSprite;

	[SerializeField]
	private Sprite brokenSprite;

	public int gold;

	private ProgressBar healthBar;

	private SpriteRenderer sprite;

	private SpriteRenderer coinIcon;

	private Animator animator;

	private Animator electrify;

	private Animator cloud;

	private GameObject prize;

	private KZText prizeText;

	private string piggyName;

	private int index;

	private Tweener shake;

	private int health;

	private int maxHealth;

	/// <summary>
	/// Counts Hit clip plays within the current state; it is reset to 0 whenever a state's loop
	/// target is reached.
	/// </summary>
	private int hitLoop;

	private PiggyState piggyState;

	/// <summary>
	/// The four target fields hold the layout captured in Awake; Init offsets from them and the
	/// tweens move back to them.
	/// </summary>
	private Vector3 prizeTargetPos;

	private Vector3 prizeTargetScale;

	private Vector3 healthBarTargetPos;

	private Vector3 animatorTargetPos;

	public bool IsAlive
	{
		get
		{
			return health > 0;
		}
	}

	public int Health
	{
		get
		{
			return health;
		}
	}

	private void Awake()
	{
		prize = base.transform.Find("prize").gameObject;
		prizeText = prize.transform.Find("Canvas/ValueText").GetComponent<KZText>();
		coinIcon = prize.transform.Find("CoinIcon").GetComponent<SpriteRenderer>();
		sprite = base.transform.Find("piggy").GetComponent<SpriteRenderer>();
		animator = sprite.GetComponent<Animator>();
		electrify = base.transform.Find("electrify").GetComponent<Animator>();
		cloud = base.transform.Find("cloud").GetComponent<Animator>();
		healthBar = base.transform.Find("HealthBar").GetComponent<ProgressBar>();
		prizeTargetPos = prize.transform.localPosition;
		prizeTargetScale = prize.transform.localScale;
		healthBarTargetPos = healthBar.transform.localPosition;
		animatorTargetPos = animator.transform.localPosition;
	}

	public void Init(string name, int health, int gold, int index)
	{
		// Sets both fields, so the 0.67 broken threshold is measured against this starting health.
		this.maxHealth = (this.health = health);
		this.gold = gold;
		piggyName = name;
		this.index = index;
		sprite.gameObject.SetActive(true);
		sprite.sprite = standSprite;
		electrify.gameObject.SetActive(false);
		cloud.GetComponent<SpriteRenderer>().color = Color.white;
		cloud.Play("CloudStatic");
		animator.transform.localScale = Vector3.one * 2f;
		animator.transform.localPosition = animatorTargetPos;
		animator.Play("Stand");
		healthBar.gameObject.SetActive(false);
		// The bar starts 2 units below its resting spot and hidden; UpdateHealthBar slides it up
		// and back down.
		healthBar.transform.localPosition = healthBarTargetPos - 2f * Vector3.up;
		healthBar.MaxValue = health;
		healthBar.Value = health;
		prize.SetActive(false);
		// The prize starts 3 units up so the relative -3 move in DeathExplode lands it exactly at
		// prizeTargetPos.
		prize.transform.localPosition = prizeTargetPos + 3f * Vector3.up;
		prize.transform.localScale = prizeTargetScale;
		prizeText.text = Utils.NumberToShortString(gold, 7);
		prizeText.color = new Color(prizeText.color.r, prizeText.color.g, prizeText.color.b, 1f);
		coinIcon.color = new Color(coinIcon.color.r, coinIcon.color.g, coinIcon.color.b, 1f);
	}

	public void Resume(int damage)
	{
		// Zero or negative damage changes nothing.
		if (damage <= 0)
		{
			return;
		}
		health -= damage;
		if (health > 0)
		{
			UpdateHealthBar(damage, 1.5f, true);
			// With maxHealth 100, health 67 shows the broken sprite and 68 keeps the standing one,
			// matching the check in RecoveryUpdateBar.
			if ((float)health <= 0.67f * (float)maxHealth)
			{
				sprite.sprite = brokenSprite;
				animator.transform.localScale = Vector3.one * 2f;
			}
		}
		else
		{
			// A piggy killed here skips the explosion and shows its prize at the resting spot
			// straight away.
			animator.gameObject.SetActive(false);
			prize.SetActive(true);
			prize.transform.localPosition = prizeTargetPos;
		}
	}

	public void ShootPiggy(int damage, float healthBarDelay)
	{
		health -= damage;
		MasterAudio.PlaySoundAndForget("steal_piggie_hit");
		animator.Play("Jump");
		animator.transform.localScale = Vector3.one * 4f;
		cloud.Play("CloudJump");
		// Damage 3 gives 2 Hit loops and no shake, damage 6 gives 4 loops and 0.2, and damage 9 or
		// more gives 7 loops and 0.5.
		int hitLoops = ((damage < 5) ? 2 : ((damage >= 9) ? 7 : 4));
		float shakeStrength = ((damage < 5) ? 0f : ((damage >= 9) ? 0.5f : 0.2f));
		Utils.DelayedCall(base.transform, 0.1f, delegate
		{
			electrify.gameObject.SetActive(true);
			cloud.Play("CloudElectrify");
			UpdateHealthBar(damage, healthBarDelay, false);
		});
		// Cleared so only the death path creates a tween that DeathExplode later kills.
		shake = null;
		piggyState = PiggyState.Hit;
		PlayNextAnimOnComplete(hitLoops, shakeStrength);
	}

	private void PlayNextAnimOnComplete(int loops, float shakeStrength)
	{
		// Waits for the length of the clip on layer 0. The final false makes the delay follow
		// Time.timeScale. Each case that continues calls this method again, and Jump, DeathDone
		// and RecoveryUpdateBar end the chain.
		DOVirtual.DelayedCall(animator.GetCurrentAnimatorStateInfo(0).length, delegate
		{
			switch (piggyState)
			{
			case PiggyState.Jump:
				break;
			case PiggyState.Hit:
				base.transform.DOShakePosition(0.3f, new Vector3(shakeStrength, shakeStrength));
				animator.Play("Hit");
				animator.transform.localScale = Vector3.one * 2f;
				hitLoop++;
				if (hitLoop == loops)
				{
					hitLoop = 0;
					if (health <= 0)
					{
						// Resets the loop target so DeathShake plays Hit four more times while the
						// long shake tween runs.
						loops = 4;
						shake = animator.transform.DOShakePosition(1.5f, new Vector3(1f, 0.25f), 170);
						piggyState = PiggyState.DeathShake;
					}
					else
					{
						piggyState = PiggyState.RecoveryFall;
					}
				}
				PlayNextAnimOnComplete(loops, shakeStrength);
				break;
			case PiggyState.DeathShake:
				animator.Play("Hit");
				animator.transform.localScale = Vector3.one * 2f;
				hitLoop++;
				if (hitLoop == loops)
				{
					hitLoop = 0;
					// The next target depends on the piggy's slot: index 1 gives 3 more Hit plays
					// before the explosion.
					loops = index + 2;
					piggyState = PiggyState.DeathUpdateBar;
				}
				PlayNextAnimOnComplete(loops, shakeStrength);
				break;
			case PiggyState.DeathUpdateBar:
				animator.Play("Hit");
				animator.transform.localScale = Vector3.one * 2f;
				hitLoop++;
				if (hitLoop == loops)
				{
					hitLoop = 0;
					piggyState = PiggyState.DeathExplode;
				}
				PlayNextAnimOnComplete(loops, shakeStrength);
				break;
			case PiggyState.DeathExplode:
			{
				// Non-null here because the Hit case set it before entering DeathShake.
				shake.Kill();
				electrify.gameObject.SetActive(false);
				cloud.Play("CloudStatic");
				animator.Play("Explode");
				animator.transform.localScale = Vector3.one * 2f;
				MasterAudio.PlaySoundAndForget($"steal_pig_explode_{index}");
				MasterAudio.PlaySoundAndForget($"steal_pig_coins_{index}");
				Animator poofAnimator = AssetUtils.GetGameObject("Steal/StealPoofAnimator_" + piggyName).GetComponent<Animator>();
				poofAnimator.transform.parent = base.transform;
				poofAnimator.transform.localPosition = Vector3.zero;
				poofAnimator.Play("Poof");
				// The poof object is destroyed once its own clip length has passed.
				DOVirtual.DelayedCall(poofAnimator.GetCurrentAnimatorStateInfo(0).length, delegate
				{
					Utils.Destroy(poofAnimator.gameObject);
				});
				Utils.DelayedCall(base.transform, 0.1f, delegate
				{
					GameObject gameObject = AssetUtils.GetGameObject("Steal/CoinBurst1_" + piggyName);
					gameObject.transform.parent = base.transform;
					gameObject.transform.localPosition = new Vector3(0f, 0f, gameObject.transform.position.z);
					gameObject.GetComponent<ParticleSystem>().Play();
					// Raising the sorting order by index times 10 keeps bursts from different
					// piggies layered by slot.
					gameObject.GetComponent<Renderer>().sortingOrder += index * 10;
					Utils.Destroy(gameObject, 9f);
				});
				Utils.DelayedCall(base.transform, 0.3f, delegate
				{
					prize.SetActive(true);
					// The prize grows in height from zero while it drops, then squashes and
					// stretches twice after 0.5 s.
					prize.transform.localScale = new Vector3(prizeTargetScale.x, 0f, 1f);
					prize.transform.DOScaleY(prizeTargetScale.y, 0.4f).SetEase(Ease.OutBack);
					prize.transform.DOLocalMoveY(-3f, 0.5f).SetRelative().SetEase(Ease.InBack);
					prize.transform.DOScaleX(1.05f * prizeTargetScale.x, 0.1f).SetDelay(0.5f).SetLoops(2, LoopType.Yoyo);
					prize.transform.DOScaleY(0.9f * prizeTargetScale.y, 0.1f).SetDelay(0.5f).SetLoops(2, LoopType.Yoyo);
				});
				Utils.DelayedCall(base.transform, 0.6f, delegate
				{
					// Runs at 0.6 s, after the prize reveal has started, to hand control back to
					// the mini-game.
					base.transform.parent.GetComponent<StealMiniGame>().PiggyShotAnimationComplete();
				});
				piggyState = PiggyState.DeathDone;
				PlayNextAnimOnComplete(loops, shakeStrength);
				break;
			}
			// Reached one clip length after the Explode clip starts; it hides the piggy body.
			case PiggyState.DeathDone:
				animator.gameObject.SetActive(false);
				break;
			case PiggyState.RecoveryFall:
				electrify.gameObject.SetActive(false);
				animator.Play("Fall");
				animator.transform.localScale = Vector3.one * 4f;
				cloud.Play("CloudFall");
				piggyState = PiggyState.RecoveryUpdateBar;
				PlayNextAnimOnComplete(loops, shakeStrength);
				break;
			case PiggyState.RecoveryUpdateBar:
				if ((float)health > 0.67f * (float)maxHealth)
				{
					animator.Play("Stand");
				}
				else
				{
					animator.Play("Broken");
				}
				animator.transform.localScale = Vector3.one * 2f;
				base.transform.parent.GetComponent<StealMiniGame>().PiggyShotAnimationComplete();
				break;
			}
		}, false);
	}

	private void UpdateHealthBar(int damage, float delay, bool resume)
	{
		healthBar.animationDuration = 0.3f;
		// The drain time grows with damage, for example 0.4 s for damage 5.
		healthBar.pendingAnimationDuration = 0.08f * (float)damage;
		healthBar.pendingAnimationDelay = 0.1f;
		Utils.DelayedCall(base.transform, delay, delegate
		{
			healthBar.gameObject.SetActive(true);
			healthBar.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			healthBar.transform.DOLocalMove(healthBarTargetPos, 0.2f);
			healthBar.transform.DOScaleX(1f, 0.4f).SetEase(Ease.OutBack, 5f);
			healthBar.transform.DOScaleY(1f, 0.4f);
		});
		delay += 0.1f;
		Utils.DelayedCall(base.transform, delay, delegate
		{
			// Clamped so overkill damage never shows a negative value.
			healthBar.AnimatedValue = Mathf.Max(0, health);
		});
		if (resume)
		{
			// For a shot the bar stays up 0.6 s longer, plus 0.5 s more if the piggy survives.
			// With damage 5 on a surviving piggy it slides away 1.9 s after delay and hides 2.1 s
			// after it. In the Resume call with damage 5 and delay 1.5 it slides away at 2.3 s and
			// hides at 2.5 s.
			delay += healthBar.animationDuration + healthBar.pendingAnimationDuration;
		}
		else
		{
			delay += healthBar.animationDuration + healthBar.pendingAnimationDuration + 0.6f;
			if (health > 0)
			{
				delay += 0.5f;
			}
		}
		Utils.DelayedCall(base.transform, delay, delegate
		{
			healthBar.transform.DOLocalMove(healthBarTargetPos - 2f * Vector3.up, 0.2f);
		});
		delay += 0.2f;
		Utils.DelayedCall(base.transform, delay, delegate
		{
			healthBar.gameObject.SetActive(false);
		});
	}

	public void PlayFinishAnimation(int goldWon)
	{
		// Living piggies keep their prize hidden, so they have nothing to finish.
		if (IsAlive)
		{
			return;
		}
		// Only slot 0 shows the total. The other dead piggies count down to 0 and fade out, which
		// makes their coins look merged into slot 0.
		if (index == 0)
		{
			prize.transform.DOScale(1.8f, 0.5f);
			Utils.KZTweenText(prizeText, goldWon);
			// The player's active multiplier index selects the factor from the config table.
			float goldMultiplier = GameConfig.Instance.stealBonusMultipliers[UserState.CurrentPlayer.activeStealBonusMultiplier];
			if (goldMultiplier > 1f)
			{
				// For example, goldWon 1000 with factor 1.5 counts up to 1500.
				int actualGoldWon = Mathf.RoundToInt((float)goldWon * goldMultiplier);
				KZText bonusTitle = base.transform.Find("Bonus/Canvas/BonusTitle").GetComponent<KZText>();
				KZText bonusText = base.transform.Find("Bonus/Canvas/BonusValue").GetComponent<KZText>();
				// Timeline: the bonus labels appear at 1.2 s, the prize recounts to the multiplied
				// total at 2.5 s, and the labels shrink away at 3.4 s.
				Utils.DelayedCall(base.transform, 1.2f, delegate
				{
					bonusTitle.gameObject.SetActive(true);
					bonusText.gameObject.SetActive(true);
					// Only the x position is set to world 0, which centers the labels horizontally
					// and keeps their height and depth.
					bonusTitle.transform.position = new Vector3(0f, bonusTitle.transform.position.y, bonusTitle.transform.position.z);
					bonusText.transform.position = new Vector3(0f, bonusText.transform.position.y, bonusText.transform.position.z);
					bonusTitle.transform.localScale = (bonusText.transform.localScale = Vector3.zero);
					bonusText.text = $"x{goldMultiplier}";
					bonusTitle.transform.DOScale(2f, 0.5f).SetEase(Ease.OutBack);
					bonusText.transform.DOScale(3f, 0.5f).SetEase(Ease.OutBack, 7f).SetDelay(0.3f);
				});
				Utils.DelayedCall(base.transform, 2.5f, delegate
				{
					Utils.KZTweenText(prizeText, actualGoldWon);
				});
				Utils.DelayedCall(base.transform, 3.4f, delegate
				{
					bonusTitle.transform.DOScale(0f, 0.3f).OnComplete(delegate
					{
						bonusTitle.gameObject.SetActive(false);
					});
					bonusText.transform.DOScale(0f, 0.3f).OnComplete(delegate
					{
						bonusText.gameObject.SetActive(false);
					});
				});
			}
		}
		else
		{
			prizeText.DOFade(0f, 0.3f).SetDelay(0.7f);
			Utils.KZTweenText(prizeText, 0);
			coinIcon.DOFade(0f, 0.3f).SetDelay(0.7f);
		}
		// Runs for every dead piggy and dims the cloud to 70% opacity after 0.2 s.
		cloud.GetComponent<SpriteRenderer>().DOColor(new Color(1f, 1f, 1f, 0.7f), 0.1f).SetDelay(0.2f);
	}
}
