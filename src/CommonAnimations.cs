/*
 * Plays the reward feedback for shop and prize grants by chaining DOTween delayed calls over
 * spawned prefabs. The timings and object paths are all fixed in code. PlayAnimationByPrize is the
 * entry point and dispatches by prize type: a localized "+amount" popup, a sliding kid animation
 * and a particle burst for spins and gold, a flying Spine shield for shields, and flying pack
 * icons for spin packs. Every spawned object schedules its own destruction. The optional callback
 * runs after the longest step of the chosen sequence. Init must run before ShopAtlas is read,
 * because the property stays null until then.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Spine.Unity;

public class CommonAnimations
{
    /// <summary>
    /// Maps each sprite's name to the sprite from the shop atlas; filled only by Init.
    /// </summary>
    public static Dictionary<string, Sprite> ShopAtlas { get; private set; }

    public static void Init()
    {
        ShopAtlas = new Dictionary<string, Sprite>();
        Sprite[] sprites = AssetUtils.GetSpritesFromAtlas("UI/Shop/ShopAtlas");
        foreach (Sprite spr in sprites)
        {
            // Dictionary.Add throws if two sprites in the atlas share a name.
            ShopAtlas.Add(spr.name, spr);
        }
    }

    #region Prize Types

    // Play animation per prize (from words and particles)
    public static void PlayAnimationByPrize(int productAmount, PrizeType prizeType, Action callback = null)
    {
        // For spins and gold the timeline is: popup text at 0s, kid slide-in at 0.5s, particles at
        // 0.8s and callback at 1.8s. Any unhandled prize type runs the callback at once.
        switch (prizeType)
        {
            case PrizeType.Spins:
                string spinsText;
                if (productAmount == 1)
                    spinsText = Localize.Get("+one_spin");
                else
                    spinsText = string.Format(Localize.Get("+x_spins"), productAmount);
                ShowPlusProductText(spinsText, 1f);
                // The false argument means these delays follow Time.timeScale, so pausing or
                // slowing time delays the whole sequence.
                DOVirtual.DelayedCall(0.5f, () => ShowKidGivesAnimation(1), false);
                DOVirtual.DelayedCall(0.8f, () => ShowProductParticles(ProductType.Spins, productAmount), false);
                if (callback != null)
                    DOVirtual.DelayedCall(1.8f, () => callback(), false);
                break;

            case PrizeType.Gold:
                string coinsText = string.Format(Localize.Get("+x_gold"), Utils.NumberToShortString(productAmount));
                ShowPlusProductText(coinsText, 1f);
                DOVirtual.DelayedCall(0.5f, () => ShowKidGivesAnimation(1), false);
                // Particle count is scaled down from the gold amount, so 10000 gold throws
                // RoundToInt(5.0) = 5 coins, and amounts below 1000 round to zero particles.
                DOVirtual.DelayedCall(0.8f, () => ShowProductParticles(ProductType.Gold, Mathf.RoundToInt(productAmount * 0.0005f)), false);
                if (callback != null)
                    DOVirtual.DelayedCall(1.8f, () => callback(), false);
                break;

            case PrizeType.SpinsPack:
                ReceiveSpinPacks(productAmount, true, true, callback);
                break;

            case PrizeType.Shield:
                ShieldAnimation(callback);
                break;

            default:
                if (callback != null)
                    callback();
                break;
        }
    }

    public static void ShowKidGivesParticlesAnimation(ProductType productType, int productAmount, ParticleSystem.Burst[] bursts = null, float animationTimeAddition = 0f)
    {
        // The localization key comes from the enum name, so ProductType.Gold looks up "+x_gold".
        // Each product type needs a matching key.
        string productText = string.Format(Localize.Get("+x_" + productType.ToString().ToLower()), Utils.NumberToShortString(productAmount));
        ShowPlusProductText(productText, 0.7f + animationTimeAddition);
        DOVirtual.DelayedCall(0.5f, () => ShowKidGivesAnimation(1f + animationTimeAddition), false);
        DOVirtual.DelayedCall(0.8f, () =>
        {
            // Without explicit bursts, a single burst of productAmount particles is emitted at
            // time zero.
            if (bursts == null)
                ShowProductParticles(productType, productAmount);
            else
                ShowProductParticles(productType, bursts);
        }, false);
    }

    /// <summary>
    /// Slides the kid in to local x 3.2 over 0.3s. After showDuration seconds it resets the
    /// animator, plays the reverse clip and slides out to x 9.5 after a 0.2s pause. The object is
    /// destroyed 1s after the exit starts.
    /// </summary>
    public static void ShowKidGivesAnimation(float showDuration)
    {
        GameObject kidGivesGO = AssetUtils.GetGameObject("UI/Shop/KidGivesAnimation");
        Animator KidGivesAnimator = kidGivesGO.GetComponent<Animator>();
        KidGivesAnimator.Play("KidGivesAnimation");
        KidGivesAnimator.transform.DOLocalMoveX(3.2f, 0.3f);

        DOVirtual.DelayedCall(showDuration, () =>
        {
            KidGivesAnimator.StopPlayback();
            KidGivesAnimator.Rebind();
            KidGivesAnimator.Play("KidGivesReverseAnimation");
            KidGivesAnimator.transform.DOLocalMoveX(9.5f, 0.2f).SetDelay(0.2f);
            Utils.Destroy(KidGivesAnimator.gameObject, 1f);
        }, false);
    }

    // Produce particles of product type
    public static void ShowProductParticles(ProductType type, int amount)
    {
        // The amount is cast to short, so it has to fit in 16 bits to give the intended count.
        ShowProductParticles(type, new ParticleSystem.Burst[] {

            new ParticleSystem.Burst(0f, (short)amount)

        });
    }

    /// <summary>
    /// For spins, the prefab depends on the first burst's minCount: 1 gives the single-spin throw,
    /// 2 to 4 gives the offer throw, and 0 or 5 and up gives the shop throw. The array must have at
    /// least one element. Types other than spins and gold spawn nothing.
    /// </summary>
    public static void ShowProductParticles(ProductType type, ParticleSystem.Burst[] bursts)
    {
        string burstPrefabPath = null;

        switch (type)
        {
            case ProductType.Spins:
                if (bursts[0].minCount == 1)
                    burstPrefabPath = "SpinsBurstThrow_One";
                else if (bursts[0].minCount < 5)
                    burstPrefabPath = "SpinsBurstThrow_Offer";
                else
                    burstPrefabPath = "SpinsBurstThrow_Shop";
                break;
            case ProductType.Gold:
                burstPrefabPath = "CoinsBurstThrow";
                break;
            default:
                break;
        }

        if (burstPrefabPath != null)
        {
            var burstGO = AssetUtils.GetGameObject("Common/Particles/" + burstPrefabPath);
            // The burst is parented to the perspective UI camera at a fixed local offset, so it
            // stays in the same screen spot however the camera moves. It is destroyed once the
            // system's duration has elapsed.
            burstGO.transform.parent = GameManager.Instance.perspectiveUICamera.transform;
            burstGO.transform.localPosition = new Vector3(1.5f, -8.1f, 20f);
            burstGO.GetComponent<ParticleSystem>().startSize = 0.7f;
            burstGO.GetComponent<ParticleSystem>().emission.SetBursts(bursts);
            burstGO.GetComponent<ParticleSystem>().Play();

            Utils.Destroy(burstGO, burstGO.GetComponent<ParticleSystem>().duration);
        }
    }

    // Fade plus product text notification
    public static void ShowPlusProductText(string textToDisplay, float durationUntilFade = 1f)
    {
        GameObject plusProductTextGO = AssetUtils.GetGameObject("UI/Shop/PlusProductText");
        KZText text = plusProductTextGO.transform.Find("Canvas/Text").GetComponent<KZText>();
        text.transform.localScale = Vector3.zero;
        text.text = textToDisplay;

        // The popup scales up from zero to 1.5 times the font size multiplier over 0.7s with an
        // overshoot. It holds for durationUntilFade, then fades for 0.3s and destroys itself. With
        // the default of 1, it lasts about 2s.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(
            text.transform
                .DOScale(LocalizationManager.instance.FontSizeMultiplier * 1.5f, 0.7f)
                .SetEase<Tweener>(Ease.OutBack, 1f));
        sequence.AppendInterval(durationUntilFade);
        sequence.AppendCallback(() =>
        {
            text.DOFade(0, 0.3f).OnComplete(() =>
            {
                Utils.Destroy(plusProductTextGO, 0);
            }
            );
        });

        MasterAudio.PlaySoundAndForget("reward");
    }

    /// <summary>
    /// Spawns a burst and a Spine shield 22.6 units in front of the perspective UI camera. The
    /// shield rises 4 units from 0.2s and nudges in z at 0.5s. At 2.1s it flies into the resource
    /// bar while shrinking. After it is destroyed, the shield count is refreshed and the callback
    /// runs.
    /// </summary>
    public static void ShieldAnimation(Action callback)
    {
        MasterAudio.PlaySoundAndForget("reward");
        MasterAudio.PlaySoundAndForget("reward_shield");
        GameObject freeOfferPrizePS = AssetUtils.GetGameObject("UI/Shop/FreeOfferPrizePS");
        freeOfferPrizePS.transform.position = GameManager.Instance.perspectiveUICamera.transform.position + new Vector3(0, 0, 22.6f);
        freeOfferPrizePS.layer = LayerMask.NameToLayer("UIPerspective");
        freeOfferPrizePS.GetComponent<ParticleSystem>().Play();
        Utils.Destroy(freeOfferPrizePS, freeOfferPrizePS.GetComponent<ParticleSystem>().duration);
        var uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();


        GameObject iconShield = AssetUtils.GetGameObject("UI/Shop/IconShield");
        SkeletonAnimation shieldSkeletonAnim = iconShield.GetComponent<SkeletonAnimation>();
        shieldSkeletonAnim.transform.position = GameManager.Instance.perspectiveUICamera.transform.position + new Vector3(0, 0, 22.6f);
        shieldSkeletonAnim.transform.DOLocalMoveZ(-0.25f, 0.05f).SetDelay(0.5f);
        shieldSkeletonAnim.GetComponent<MeshRenderer>().sortingOrder = 110;

        Vector3 shieldTargetScreenPos = UIManager.Instance.resourceBar.GetNextShieldWorldPosition();
        // The target is the resource bar's next shield slot, raised 0.27 on y. Its z is set to the
        // negated UI camera z.
        shieldTargetScreenPos = new Vector3(shieldTargetScreenPos.x, (shieldTargetScreenPos.y + 0.27f), -uiCamera.transform.position.z);
        Vector3 shieldTargetPosition = shieldTargetScreenPos;

        shieldSkeletonAnim.state.SetAnimation(0, "animation", false);
        shieldSkeletonAnim.transform.DOLocalMoveY(4f, 0.5f).SetRelative().SetDelay(0.2f);

        DOVirtual.DelayedCall(2.1f, () =>
        {
            // The flight takes 0.7s with an InBack ease. On arrival a hit burst spawns 0.25 below
            // the target and lives for 3s.
            shieldSkeletonAnim.transform.DOMove(shieldTargetPosition, 0.7f)
                .SetEase<Tweener>(Ease.InBack)
                .OnComplete(() => {

                    GameObject burstGO = AssetUtils.GetGameObject("Common/Particles/ShieldHitPS");
                    var offsetBurstPosition = shieldTargetPosition - new Vector3(0, 0.25f, 0);
                    burstGO.transform.position = offsetBurstPosition;
                    burstGO.GetComponent<ParticleSystem>().Play();
                    Utils.Destroy(burstGO, 3f);

                });

            // Shrinking runs from 2.2s to 2.7s after the call. The shield is destroyed 0.15s
            // later, and after 0.1s the shields are updated and the callback runs.
            shieldSkeletonAnim.transform.DOScale(Vector3.one * 0.12f, 0.5f).SetDelay(0.1f)
                .OnComplete(() => {

                    Utils.Destroy(shieldSkeletonAnim.gameObject, 0.15f);
                    DOVirtual.DelayedCall(0.1f, () =>
                    {
                        UIManager.Instance.resourceBar.UpdateShields();

                        if (callback != null)
                            callback();
                    }, false);

                });
        }, false);

    }

    /// <summary>
    /// Shows one icon per spin pack, then flies each icon into the wheel's spin pack counter and
    /// increments its Amount. These delays pass true and ignore the time scale, except the final
    /// cleanup and callback.
    /// </summary>
    public static void ReceiveSpinPacks(int numberOfSpinPacks, bool showShine = true, bool showOverlay = false, Action callback = null)
    {
        GameObject spinPackReward = AssetUtils.GetGameObject("Wheel/SpinPackReward");
        SpriteRenderer overlay = spinPackReward.transform.Find("Overlay").GetComponent<SpriteRenderer>();
        overlay.gameObject.SetActive(showOverlay);
        if (showOverlay)
        {
            overlay.color = new Color(0f, 0f, 0f, 0f);
            overlay.DOColor(new Color(0f, 0f, 0f, 0.5f), 0.3f);
        }

        GameObject shine = spinPackReward.transform.Find("Shine").gameObject;
        shine.SetActive(showShine);
        GameObject icon = spinPackReward.transform.Find("Icon").gameObject;
        Vector3 iconLocalScale = icon.transform.localScale;

        List<GameObject> icons = new List<GameObject>();
        icons.Add(icon);

        // The original icon is cloned numberOfSpinPacks - 1 times, and each clone gets a higher
        // sorting order. Inserting clones at the front means 3 packs give [clone order+2, clone
        // order+1, original], so the topmost icon flies first. A count of 1 or less leaves only
        // the original.
        for (int i = 0; i < numberOfSpinPacks - 1; i++)
        {
            var newIcon = GameObject.Instantiate(icon);
            newIcon.transform.parent = icon.transform.parent;
            newIcon.transform.localPosition = icon.transform.localPosition;
            newIcon.transform.localScale = icon.transform.localScale;
            newIcon.GetComponent<SpriteRenderer>().sortingOrder = icon.GetComponent<SpriteRenderer>().sortingOrder + i + 1;

            icons.Insert(0, newIcon);
        }

        if (showShine)
        {
            DOVirtual.DelayedCall(2f, () => {
                shine.GetComponent<ParticleSystem>().Stop();
            }, true);
        }
        if (showOverlay)
        {
            DOVirtual.DelayedCall(3f, () => {
                overlay.DOColor(new Color(0f, 0f, 0f, 0f), 0.5f);
            }, true);
        }

        DOVirtual.DelayedCall(0.2f, () =>
        {
            // The popup shows total spins rather than packs, so 2 packs with SpinsMax 5 display
            // "+10".
            string text = string.Format(Localize.Get("+x_spins"), numberOfSpinPacks * UserState.CurrentPlayer.SpinsMax);
            ShowPlusProductText(text, 1f);
        }, true);

        SpinPackIcon spinPackIcon = GameManager.Instance.roulette.spinPack;
        // Captured now, before the delays run. If the call was made away from the wheel screen,
        // the counter is hidden again after the packs arrive.
        bool hideSpinPackIcon = (GameManager.Instance.currentScreen != ScreenType.Wheel);

        DOVirtual.DelayedCall(1.5f, () => {

            if (!spinPackIcon.IsVisible)
            {
                spinPackIcon.Show(false);
            }

            //Fix artifacts of main camera projection to UI cameras (collecting spin packs)
            //Increase sort order of canvas over main camera without spin packs
            spinPackIcon.transform.GetComponentInChildren<Canvas>().sortingOrder = 250;

        }, true);

        // iconObj is declared inside the loop, so each closure keeps its own icon. The start time
        // is computed when the delay is scheduled.
        for (int i = 0; i < icons.Count; i++)
        {
            GameObject iconObj = icons[i];
            iconObj.transform.localScale = Vector3.zero;

            DOVirtual.DelayedCall(0.2f, () => {
                iconObj.transform.DOScale(iconLocalScale, 0.7f)
                    .SetEase<Tweener>(Ease.OutBack, 1f);
            }, true);

            // Icon i leaves at 2 + 0.2i seconds and reaches the counter 0.7s later. The counter
            // ticks 0.5s after launch, and the icon is destroyed 1s after launch.
            DOVirtual.DelayedCall(2f + i * 0.2f, () => {
                iconObj.transform.DOMove(GameManager.Instance.roulette.spinPack.transform.position, 0.7f)
                    .SetEase<Tweener>(Ease.InBack);
                iconObj.transform.DOScale(0.2f * iconLocalScale, 0.2f)
                    .SetDelay(0.5f)
                    .SetEase(Ease.Linear);
                UnityEngine.Object.Destroy(iconObj, 1f);

                DOVirtual.DelayedCall(0.5f, () =>
                {
                    spinPackIcon.Amount++;
                }, true);

            }, true);
        }

        // The sorting order reset and hide land 1s after the last icon leaves. With 3 packs they
        // run at 4.1s, and the reward object is destroyed and the callback run at 5.1s.
        DOVirtual.DelayedCall(3.5f + icons.Count * 0.2f, () => {
            spinPackIcon.transform.GetComponentInChildren<Canvas>().sortingOrder = 0;

            if (hideSpinPackIcon)
            {
                spinPackIcon.Hide(false);
            }
        }, true);

        DOVirtual.DelayedCall(4.5f + icons.Count * 0.2f, () =>
        {
            UnityEngine.Object.Destroy(spinPackReward);
            if (callback != null)
                callback();
        }, false);
    }
    #endregion

}
