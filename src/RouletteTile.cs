/*
 * Drives one wedge of the roulette wheel. Init fills it from a tile state with either a gold
 * amount or a localized label and its matching Spine icon. Charge and Uncharge swap in a
 * time-limited charged state with its own overlay sprites, prize text and countdown, and
 * PlayWinAnimation plays the payout effects. TileState returns the charged state while one is set
 * and the base state otherwise, so the win effects follow whichever is active. Awake must run
 * before Init, because Init writes to the child texts and sprites that Awake caches.
 */
using System;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;
using TMPro;
using Spine.Unity;
using Object = UnityEngine.Object;

public class RouletteTile : MonoBehaviour
{
    /// <summary>
    /// Spine icon of the current prize, found by Init under the child named for the prize. After a
    /// shield win it is replaced by a copy of itself, once the original has flown to the resource
    /// bar.
    /// </summary>
    public SkeletonAnimation tileIcon;
    /// <summary>
    /// Resting scale of the prize text after Init's per-type shrink. Win animations grow from it
    /// and ResetTileText returns to it.
    /// </summary>
    public Vector3 prizeTextScale;
    /// <summary>
    /// Growth factor for the prize text during a win. Init overwrites it for every prize type, for
    /// example 1.6 for attack, so a value set in the inspector does not survive Init.
    /// </summary>
    public float prizeTextScaleUpFactor;

    private RouletteTileState tileState;
    /// <summary>
    /// Non-null only while the tile is charged. TileState prefers it, and Update counts down its
    /// expiry time.
    /// </summary>
    private RouletteTileState chargedTileState;

    private TextMeshPro prizeText;
    private TextMeshPro chargedPrizeText;
    private TextMeshPro textTimer;
    /// <summary>
    /// Prefab scale captured in Awake, so each call to Init starts from it.
    /// </summary>
    private Vector3 prizeTextInitScale;

    private Transform tileCenter;

    private SpriteRenderer chargedTileBase;
    private SpriteRenderer chargedTileGlow;
    private SpriteRenderer chargedTileWhite;
    private SpriteRenderer chargedTileBlur;

    /// <summary>
    /// True for the three action prizes; gold and spins tiles count as having no content.
    /// </summary>
    public bool HasContent
    {
        get { return tileState.prizeType == PrizeType.Attack || tileState.prizeType == PrizeType.Steal || tileState.prizeType == PrizeType.Shield; }
    }

    public RouletteTileState TileState
    {
        get { return chargedTileState == null ? tileState : chargedTileState; }
    }

    /// <summary>
    /// Caches children by fixed names. Init depends on these references and on prizeTextInitScale,
    /// so it must run after this.
    /// </summary>
    void Awake()
    {
        chargedTileBase = transform.Find("Back").GetComponent<SpriteRenderer>();
        chargedTileGlow = transform.Find("Glow").GetComponent<SpriteRenderer>();
        chargedTileWhite = transform.Find("White").GetComponent<SpriteRenderer>();
        chargedTileBlur = transform.Find("Blur").GetComponent<SpriteRenderer>();
        textTimer = transform.transform.Find("Timer").GetComponent<TextMeshPro>();
        chargedPrizeText = transform.transform.Find("ChargedPrizeValue").GetComponent<TextMeshPro>();
        prizeText = transform.Find("PrizeValue").GetComponent<TextMeshPro>();
        prizeTextInitScale = prizeText.transform.localScale;
    }

    public virtual void Init(RouletteTileState tileState)
    {
        this.tileState = tileState;
        this.gameObject.name = "Tile" + tileState.prizeIndex;
        // Clears all three texts so a reused tile shows nothing from its previous prize.
        textTimer.text = chargedPrizeText.text = prizeText.text = string.Empty;
        prizeText.transform.localScale = prizeTextInitScale;
        // Default growth factor, kept for gold and spins; the action cases below override it.
        prizeTextScaleUpFactor = 1.8f;
        tileCenter = transform.Find("TileCenter");

        string prizeIconName = string.Empty;
        switch (tileState.prizeType)
        {
            case PrizeType.Gold:
                // During a wheel upgrade sequence, the amount is indexed by the level saved under
                // the upgrade key in PlayerPrefs, or by the current gold tier if nothing is saved.
                // Otherwise the current tier is used. prizeAmounts must hold an entry at whichever
                // index is chosen.
                int baseGoldTile = ComboReward.ShouldDisplayWheelUpgradeSequence() ? PlayerPrefs.GetInt("baseWheelUpgradeLevelKey", UserState.CurrentPlayer.activeRouletteGoldTiles) : UserState.CurrentPlayer.activeRouletteGoldTiles;
                // Floors the amount before it is formatted, so 1250.9 becomes 1250.
                int prize = Mathf.FloorToInt(tileState.prizeAmounts[baseGoldTile]);
                prizeText.text = Utils.NumberToShortString(prize, 3);
                break;
            case PrizeType.Spins:
                prizeIconName = "spins_icon";
                break;
            case PrizeType.Shield:
                prizeIconName = "IconShield";
                prizeText.text = Localize.Get("shield");
                // Scales the prefab's scale, restored above, so calling Init again on one tile
                // does not compound the shrink.
                prizeText.transform.localScale = LocalizationManager.instance.FontSizeMultiplier * prizeText.transform.localScale * 0.8928f;
                prizeTextScaleUpFactor = 1.7f;
                break;
            case PrizeType.Attack:
                prizeIconName = "IconWrath";
                prizeText.text = Localize.Get("attack");
                prizeText.transform.localScale = LocalizationManager.instance.FontSizeMultiplier * prizeText.transform.localScale * 0.85f;
                prizeTextScaleUpFactor = 1.6f;
                break;
            case PrizeType.Steal:
                prizeIconName = "IconSteal";
                prizeText.text = Localize.Get("steal");
                prizeText.transform.localScale = LocalizationManager.instance.FontSizeMultiplier * prizeText.transform.localScale * 0.95f;
                prizeTextScaleUpFactor = 1.7f;
                break;
        }
        // Captured after the per-type scaling, so the win growth and the reset use the reduced
        // size. For example, an attack tile with a font multiplier of 1 rests at 0.85 of the
        // prefab scale.
        prizeTextScale = prizeText.transform.localScale;
        // At most one of the three action icons is shown; gold and spins leave all three hidden.
        transform.Find("IconSteal").gameObject.SetActive( prizeIconName == "IconSteal" );
        transform.Find("IconWrath").gameObject.SetActive( prizeIconName == "IconWrath" );
        transform.Find("IconShield").gameObject.SetActive( prizeIconName == "IconShield" );
        // Hides every charged overlay; InitCharged or PlayChargeSequence turns them back on.
        chargedTileBase.gameObject.SetActive(false);
        chargedTileGlow.gameObject.SetActive(false);
        chargedTileWhite.gameObject.SetActive(false);
        chargedTileBlur.gameObject.SetActive(false);
        textTimer.gameObject.SetActive(false);
        chargedPrizeText.gameObject.SetActive(false);
        if(prizeIconName != null){
            tileIcon = transform.Find(prizeIconName).GetComponent<SkeletonAnimation>() as SkeletonAnimation;
        }
    }

    private void Update()
    {
        if (chargedTileState != null)
        {
            // Seconds left, measured against the estimated server clock.
            double timeRemaining = chargedTileState.expiryTime - GameState.Instance.EstimatedServerTimeDouble;
            if (timeRemaining > 0)
            {
                // Truncated to whole seconds, so 12.8 shows as 12.
                textTimer.text = Utils.FormatTimerText((int)timeRemaining);
            }
            else if (timeRemaining <= 0 && (GameManager.Instance.roulette.state == Roulette.State.Rampup || GameManager.Instance.roulette.state == Roulette.State.Spinning || GameManager.Instance.roulette.state == Roulette.State.Slowdown))
            {
                // While the wheel is in rampup, spinning or slowdown, an expired charge stays in
                // place and shows 0. It uncharges on the first frame after the wheel leaves those
                // states.
                textTimer.text = "0";
            }
            else
            {
                // Uncharge clears chargedTileState at once, so this branch runs only once for each
                // expiry.
                Uncharge();
            }
        }
    }

    /// <summary>
    /// Applies the charged look without animation, for Charge with animate set to false. It reads
    /// chargedTileState, so that field must be set first.
    /// </summary>
    void InitCharged()
    {
        chargedTileBlur.gameObject.SetActive(true);
        chargedTileBlur.color = new Color(1f, 1f, 1f, 0);

        chargedTileBase.gameObject.SetActive(true);
        chargedTileBase.color = Color.white;

        // Hides the base prize text through its alpha instead of deactivating it; Uncharge brings
        // it back by setting the colour to white.
        prizeText.color = new Color(1f, 1f, 1f, 0);
        textTimer.gameObject.SetActive(true);
        chargedPrizeText.gameObject.SetActive(true);
        int chargedPrize = Mathf.FloorToInt(chargedTileState.prizeAmount);
        chargedPrizeText.text = Utils.NumberToShortString((float)chargedPrize, 3, 2);

        if (tileIcon != null)
        {
            tileIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Animated counterpart of InitCharged. The white flash fades from full to zero over 2 seconds,
    /// and the glow fades in after 1 second and fades out again. After 2.5 seconds the spins text
    /// appears, and 1.5 seconds later the spins bar animates to the balance. The state arrives as a
    /// parameter because Charge stores chargedTileState only after 0.7 seconds.
    /// </summary>
    void PlayChargeSequence(RouletteTileState chargedState)
    {
        //CHARGE PARTICLES
        chargedTileWhite.DOKill();
        chargedTileWhite.transform.DOKill();

        chargedTileBlur.gameObject.SetActive(true);
        chargedTileBlur.color = new Color(1f, 1f, 1f, 0);

        chargedTileWhite.gameObject.SetActive(true);
        chargedTileWhite.color = Color.white;

        GameObject chargedParticleSystem = AssetUtils.GetGameObject("Wheel/ChargePS");
        // The particle object is destroyed 5 seconds after it spawns.
        Utils.Destroy(chargedParticleSystem, 5);
        chargedTileWhite.DOFade(0, 2).SetEase(Ease.InSine);

        chargedTileBase.gameObject.SetActive(true);
        chargedTileBase.color = Color.white;

        chargedTileGlow.gameObject.SetActive(true);
        chargedTileGlow.color = new Color(1f, 1f, 1f, 0);

        // The glow fades in over 1 second after a 1 second delay, then fades out over 1 second and
        // deactivates, about 3 seconds in total.
        chargedTileGlow.DOFade(1, 1).SetDelay(1).OnComplete(() => chargedTileGlow.DOFade(0, 1).OnComplete(() => chargedTileGlow.gameObject.SetActive(false)));

        prizeText.color = new Color(1f, 1f, 1f, 0);
        textTimer.gameObject.SetActive(true);
        textTimer.color = new Color(1f, 1f, 1f, 0);
        textTimer.DOFade(1, 1);
        chargedPrizeText.gameObject.SetActive(true);
        int chargedPrize = Mathf.FloorToInt(chargedState.prizeAmount);
        chargedPrizeText.text = Utils.NumberToShortString(chargedPrize, 3);

        if (tileIcon != null)
        {
            tileIcon.gameObject.SetActive(false);
        }

        DOVirtual.DelayedCall(2.5f, () =>
        {
            // The text shows the player's SpinsMax value, read when the 2.5 second delay ends.
            int spinsAwarded = UserState.CurrentPlayer.SpinsMax;
            CommonAnimations.ShowPlusProductText(string.Format("+{0} SPINS", spinsAwarded));

            DOVirtual.DelayedCall(1.5f, () => {
                GameManager.Instance.roulette.spinsBar.AnimateSpinCount( UserState.CurrentPlayer.spinsBalance );
            });
        });
    }

    /// <summary>
    /// Spawns the upgrade particle at the prize text and removes it after 5 seconds; no tile state
    /// changes.
    /// </summary>
    public void PlayUpgradeSequence()
    {
        // PARTICLE
        GameObject upgradeParticle = AssetUtils.GetGameObject("Wheel/WheelUpgradeTilePS");
        upgradeParticle.transform.position = prizeText.transform.position;
        Utils.Destroy(upgradeParticle, 5);
    }

    /// <summary>
    /// Reads TileState, so a charged tile plays the charged effects. A charged gold tile plays
    /// wheel_gold_won_huge and WheelCoinBurst_huge; an uncharged one uses the state's effect name.
    /// Tiles with an active icon pop the icon and grow the text, while the others only grow the
    /// text. onIconAnimationComplete runs only on the icon path, when the Spine animation finishes.
    /// </summary>
    public void PlayWinAnimation(System.Action onIconAnimationComplete = null)
    {
        string prefabName = null;
        string sfxName = null;
        switch (TileState.prizeType)
        {
            case PrizeType.Gold:
                string goldEffect = TileState.isCharged ? "huge" : TileState.effect;
                sfxName = "wheel_gold_won_" + goldEffect;
                prefabName = "WheelCoinBurst_" + goldEffect;
                break;
            case PrizeType.Shield:
                sfxName = "wheel_win_shield";
                prefabName = "RouletteTilePrizePS";
                break;
            case PrizeType.Attack:
                sfxName = "wheel_win_attack";
                prefabName = "RouletteTilePrizePS";
                break;
            case PrizeType.Steal:
                sfxName = "wheel_win_steal";
                prefabName = "RouletteTilePrizePS";
                break;
        }
        MasterAudio.PlaySoundAndForget(sfxName);
        

        // PARTICLE
        GameObject prizeParticle = AssetUtils.GetGameObject("Wheel/" + prefabName);
        prizeParticle.transform.position = tileCenter.transform.position;
        prizeParticle.GetComponent<ParticleSystem>().Play();
        // The particle object's lifetime matches the particle system's duration.
        Utils.Destroy(prizeParticle, prizeParticle.GetComponent<ParticleSystem>().duration);

        // TILE ICON
        if (tileIcon != null && tileIcon.gameObject.activeSelf)
        {
            // The icon draws above the text, order 30 over 29, while it pops.
            tileIcon.GetComponent<Renderer>().sortingOrder = 30;
            prizeText.sortingOrder = 29;

            // PRIZE TEXT
            prizeText.transform.DOScale(prizeTextScale*prizeTextScaleUpFactor, .2f).SetEase(Ease.OutBack);
            // The text shrinks back 3 seconds in, while the icon timeline keeps going.
            Utils.DelayedCall(transform, 3f, () => ResetTileText());

            // POP UP ICON, THEN PLAY ANIMATION
            Utils.DelayedCall(transform, .5f, () =>
            {
                tileIcon.enabled = true;

                // Moves the icon toward the camera on z; ResetTileIcon sets z back to 0.
                tileIcon.transform.DOLocalMoveZ(-0.25f, 0.05f);
                tileIcon.state.SetAnimation(0, "animation", false).Complete += delegate
                {
                    if(onIconAnimationComplete != null){
                        onIconAnimationComplete();
                    }
                };
            });

            // Non-shield icons return to rest 5 seconds in, and ResetTileIcon disables their Spine
            // component one second after that.
            if (TileState.prizeType != PrizeType.Shield)
            {
                // THEN SHRINK ICON DOWN (UNLESS IT IS A SHIELD)
                Utils.DelayedCall(transform, 5f, () => ResetTileIcon());
            }
            else //special case for shield
            {
                // The flight target is the resource bar's next shield position, raised by 0.37,
                // with z set to the negated camera z.
                Camera cam = GameObject.Find("UICamera").GetComponent<Camera>();
                Vector3 shieldTargetPositionTemp = UIManager.Instance.resourceBar.GetNextShieldWorldPosition();
                shieldTargetPositionTemp = new Vector3(shieldTargetPositionTemp.x, shieldTargetPositionTemp.y + .37f, -cam.transform.position.z);
                Vector3 shieldTargetPosition = shieldTargetPositionTemp;

                //Duplicate the shield icon
                GameObject tileIconTempGameObject = Instantiate(tileIcon.gameObject, tileIcon.transform.position, tileIcon.transform.rotation) as GameObject;
                tileIconTempGameObject.transform.parent = this.transform;
                tileIconTempGameObject.name = tileIcon.gameObject.name;

                SkeletonAnimation tileIconTemp = tileIconTempGameObject.GetComponent<SkeletonAnimation>();
                tileIconTemp.enabled = true;
                // Resets the copy's pose, sorting and z. This also schedules its Spine component
                // to be disabled after 1 second.
                ResetTileIcon(tileIconTemp);
                tileIconTemp.transform.localScale = Vector3.zero;
                tileIconTemp.transform.DOScale(Vector3.one * .5f, .5f).SetEase(Ease.OutBack).SetDelay(3.1f);

                //Let shield animation play
                tileIcon.gameObject.layer = LayerMask.NameToLayer("UI");
                tileIcon.GetComponent<Renderer>().sortingLayerName = "UI";
                tileIcon.GetComponent<Renderer>().sortingOrder = 1;
                tileIcon.transform.parent = null;
                // The flight starts 2.1 seconds in. A 0.7 second move ends with a hit particle,
                // and a shrink to 0.12 starts 0.1 seconds into the move.
                Utils.DelayedCall(transform, 2.1f, () =>
                {
                    //Send it with particles
                    tileIcon.transform.DOMove(shieldTargetPosition, .7f).SetEase(Ease.InBack).OnComplete(() => {
                        GameObject impactShieldParticleSystem = AssetUtils.GetGameObject("Common/Particles/ShieldHitPS");
                        Vector3 impactShieldPosition = shieldTargetPosition - new Vector3(0f, .25f, 0f);
                        impactShieldParticleSystem.transform.position = impactShieldPosition;
                        impactShieldParticleSystem.GetComponent<ParticleSystem>().Play();
                        Utils.Destroy(impactShieldParticleSystem, 3);
                    });
                    tileIcon.transform.DOScale(Vector3.one * .12f, .5f).SetDelay(.1f).OnComplete(() => {
                        Utils.Destroy(tileIcon.gameObject, .15f);

                        Utils.DelayedCall(transform, .1f, () => {
                            // The shield bar refreshes only after the icon has shrunk, and then
                            // automatic UI updates are enabled.
                            UIManager.Instance.resourceBar.UpdateShields();
                            UIManager.Instance.EnableAutomaticUIUpdates();
                        });
                        // From here on, Uncharge and later wins use the copy.
                        tileIcon = tileIconTemp;
                    });
                });
            }
        }
        else
        {
            // PRIZE TEXT
            prizeText.sortingOrder = 21;
            Utils.DelayedCall(transform, .9f, () => ResetTileText());
            prizeText.transform.DOScale(prizeTextScale*prizeTextScaleUpFactor, .4f).SetEase(Ease.OutBack);
        }
    }

    /// <summary>
    /// Sets the icon and the text to uniform scales at once. Sorting order 21 goes on the text and
    /// on each TextMeshPro sub-mesh so that fallback glyphs sort with it. tileIcon must be set.
    /// </summary>
    public void SetContentScale(float textScale, float iconScale)
    {
        prizeText.sortingOrder = 21;
        foreach (TMP_SubMesh subMesh in prizeText.GetComponentsInChildren<TMP_SubMesh>())
        {
            subMesh.renderer.sortingOrder = 21;
        }
        tileIcon.transform.localScale = iconScale * Vector3.one;
        prizeText.transform.localScale = textScale * Vector3.one;
    }

    /// <summary>
    /// Tweened counterpart of SetContentScale. speed is a duration in seconds, and sorting orders
    /// are left as they are.
    /// </summary>
    public void ScaleContent(float textScale, float iconScale, float speed)
    {
        tileIcon.transform.DOScale(iconScale, speed);
        prizeText.transform.DOScale(textScale, speed);
    }

    private void ResetTileText()
    {
        // Order 9 puts the text back beneath the win-time orders 21 and 29.
        prizeText.sortingOrder = 9;
        prizeText.transform.DOScale(prizeTextScale, .4f).SetEase(Ease.OutBack);
    }

    private void ResetTileIcon()
    {
        ResetTileIcon(tileIcon);
    }

    /// <summary>
    /// Returns an icon to rest: sorting order 6, setup pose, scale 0.5 and z 0. One second later
    /// its Spine component is disabled.
    /// </summary>
    private void ResetTileIcon(SkeletonAnimation skeletonAnimation)
    {
        skeletonAnimation.GetComponent<Renderer>().sortingOrder = 6;
        skeletonAnimation.Skeleton.SetToSetupPose();
        skeletonAnimation.transform.localScale = Vector3.one * .5f;
        skeletonAnimation.transform.localPosition = new Vector3(skeletonAnimation.transform.localPosition.x, skeletonAnimation.transform.localPosition.y, 0);
        DOVirtual.DelayedCall(1, () => {
            skeletonAnimation.enabled = false;
        });
    }

    /// <summary>
    /// With animate set, the effects start at once, but chargedTileState, and with it TileState and
    /// the countdown in Update, switches over only after 0.7 seconds. Without animate, the state
    /// and the look apply immediately.
    /// </summary>
    public void Charge(RouletteTileState chargedState, bool animate)
    {
        if (animate)
        {
            PlayChargeSequence(chargedState);

            DOVirtual.DelayedCall(.7f, () =>
            {
                chargedTileState = chargedState;
            });
        }
        else
        {
            chargedTileState = chargedState;
            InitCharged();
        }
    }

    /// <summary>
    /// Clears the charged state at once, so TileState and Update revert immediately. The visuals
    /// take about 2 seconds: the white overlay fades in over 1 second, then the overlays, the timer
    /// and the charged text hide, the icon and base text return, and the white fades out.
    /// </summary>
    public void Uncharge()
    {
        chargedTileState = null;
        chargedTileWhite.gameObject.SetActive(true);
        chargedTileWhite.color = new Color(1f, 1f, 1f, 0);
        chargedTileWhite.DOFade(1, 1);

        float chargeTime = 1f;
        Utils.DelayedCall(chargedTileWhite.transform, chargeTime, () =>
        {        
            chargedTileWhite.DOFade(0, 1).OnComplete(() => chargedTileWhite.gameObject.SetActive(false));
            chargedTileBase.gameObject.SetActive(false);
            chargedTileGlow.gameObject.SetActive(false);
            chargedTileBlur.gameObject.SetActive(false);
            textTimer.gameObject.SetActive(false);
            chargedPrizeText.gameObject.SetActive(false);

            if (tileIcon != null)
            {
                tileIcon.gameObject.SetActive(true);
                tileIcon.enabled = true;
                ResetTileIcon();    
            }
            // Restores the alpha that InitCharged and PlayChargeSequence set to zero.
            prizeText.color = Color.white;
        });
    }
}
