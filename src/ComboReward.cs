/*
 * Shows a combo reward as a container that appears, breaks open in timed stages, and then reveals
 * spins, spin packs, gold and upgrade level-ups before it removes itself. Callers must run Init
 * with the reward JSON and a container size, then call Show. Show either opens the container at
 * once or waits for a tap that calls Open. Open schedules the whole reveal as a chain of delayed
 * calls placed on one running time offset. Init writes the reward JSON to PlayerPrefs and Open
 * deletes it, so a reward that was shown but never opened can be rebuilt later by
 * ShowUnopenedReward.
 */
using Boomlagoon.JSON;
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ComboReward : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key that holds the reward JSON from Init until Open deletes it; a non-empty
    /// value means a reward exists that has not been opened.
    /// </summary>
    private const string HaveComboRewardKey = "haveComboReward";
    /// <summary>
    /// Bool key that Open sets when the reward raises the gold tiles level;
    /// ShouldDisplayWheelUpgradeSequence and the end of Open read it back.
    /// </summary>
    public const string ShouldDisplayWheelUpgradeSequenceKey = "shouldDisplayWheelUpgradeSequence";
    /// <summary>
    /// Int key that Open writes with the gold tiles level as it was before this reward.
    /// </summary>
    public const string BaseWheelUpgradeLevelKey = "baseWheelUpgradeLevelKey";

    /// <summary>
    /// Full-screen tint that starts transparent, fades to half-opaque black in Show, and fades back
    /// to transparent near the end of Open.
    /// </summary>
    private SpriteRenderer overlay;

    /// <summary>
    /// Prefab chosen by the container size passed to Init; the child sprites below are the stages
    /// of the breaking animation, and Init looks them all up.
    /// </summary>
    private GameObject container;
    private SpriteRenderer containerGlow;
    private SpriteRenderer containerImage;
    private SpriteRenderer containerLight;
    private SpriteRenderer containerCracks1;
    private SpriteRenderer containerCracks2;
    private SpriteRenderer containerCracks3;
    private SpriteRenderer containerCracks4;
    private SpriteRenderer containerBroken;
    private SpriteRenderer containerExplosion;
    private SpriteRenderer containerBeam1;
    private SpriteRenderer containerBeam2;
    private SpriteRenderer containerBeam3;
    /// <summary>
    /// These particle objects start inactive and are switched on at set points on the Open
    /// timeline.
    /// </summary>
    private GameObject containerBackPSObj;
    private GameObject containerInnerPSObj;
    private GameObject containerExplosionPSObj;
    private GameObject spinsPSObj;
    private GameObject goldPSObj;

    private GameObject upgrade;
    /// <summary>
    /// goldText is a clone of spinsText made in Awake; all four texts start at zero scale and grow
    /// only when their part of the reward is revealed.
    /// </summary>
    private KZText spinsText;
    private KZText goldText;
    private KZText upgradeNameText;
    private KZText upgradeLevelText;

    /// <summary>
    /// Upgrade types in reward order; a type listed twice stands for two levels and is revealed
    /// twice.
    /// </summary>
    private List<UpgradeType> levelUps = new List<UpgradeType>();

    /// <summary>
    /// Level of each upgrade before this reward, computed in Init; ShowUpgrade increments the entry
    /// before each reveal, so the shown number climbs to the current level.
    /// </summary>
    private Dictionary<UpgradeType, int> baseLevels = new Dictionary<UpgradeType, int>();

    UnityEngine.UI.Button button;
    /// <summary>
    /// Zero means the reward JSON had no such entry; Open skips the spins and gold reveals when
    /// their value is not positive.
    /// </summary>
    private int spins;
    private int gold;
    private int spinPacks;
    /// <summary>
    /// Picks the particle burst pattern in Init and, in Open, adds 0.2 s per step to the wait
    /// before the spins and gold texts.
    /// </summary>
    private int comboSize;

    /// <summary>
    /// The looping light pulse started by Show and the latest shake sequence; Open kills both, with
    /// complete set to true, before the cracks appear.
    /// </summary>
    private Tween containerLightTween;
    private Sequence containerMoveSequence;

    /// <summary>
    /// Raised after the overlay has faded out, one second before the object is destroyed.
    /// </summary>
    public event Action Finished;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is non-null only while a ComboReward object
    /// exists.
    /// </summary>
    public static ComboReward Instance { get; private set; }

    /// <summary>
    /// True when saved reward JSON exists and no ComboReward is alive; while one is on screen, its
    /// own saved JSON is not counted as unopened.
    /// </summary>
    public static bool HaveUnopenedReward()
    {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString(HaveComboRewardKey, null)) && Instance == null;
    }

    /// <summary>
    /// Rebuilds a saved reward with container size "1" and waits for the player's tap. UI
    /// interactions stay disabled under the ComboReward key until Finished restores them, shows the
    /// resource and navigation bars, moves on to the next popup and, on the wheel screen, shows the
    /// wheel buttons.
    /// </summary>
    public static void ShowUnopenedReward()
    {
        var dataJson = PlayerPrefs.GetString(HaveComboRewardKey, null);

        if (!string.IsNullOrEmpty(dataJson))
        {
            var data = JSONObject.Parse(dataJson);

            // If the JSON string fails to parse, nothing is shown and the key stays in place.
            if (data != null)
            {
                UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.ComboReward);

                var comboReward = AssetUtils.GetGameObject("UI/ComboUpgrade/ComboReward").GetComponent<ComboReward>();
                comboReward.Init(data, "1");
                comboReward.Show(true);
                // Subscribing after Show still works, because Finished is raised only at the end
                // of Open, several seconds later.
                comboReward.Finished += () => 
                {
                    UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.ComboReward);
                    UIManager.Instance.resourceBar.Show();
                    UIManager.Instance.navigationBar.Show();
                    GameManager.Instance.ShowNextPopup();  

                    if (GameManager.Instance.currentScreen == ScreenType.Wheel)
                    {
                        GameManager.Instance.roulette.ShowWheelUIButtons();
                    }
                };
            }
        }
    }

    /// <summary>
    /// Reads the flag that Open sets when the gold tiles level went up; returns false when the flag
    /// was never set.
    /// </summary>
    public static bool ShouldDisplayWheelUpgradeSequence()
    {
        return (PlayerPrefsX.GetBool(ShouldDisplayWheelUpgradeSequenceKey, false));
    }

    /// <summary>
    /// Runs before Init, which relies on the texts and particle objects found here.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        overlay = transform.Find("Overlay").GetComponent<SpriteRenderer>();
        overlay.color = new Color(0f, 0f, 0f, 0f);

        containerBackPSObj = transform.Find("ContainerBackPS").gameObject;
        containerBackPSObj.SetActive(false);
        containerInnerPSObj = transform.Find("ContainerInnerPS").gameObject;
        containerInnerPSObj.SetActive(false);
        containerExplosionPSObj = transform.Find("ContainerExplosionPS").gameObject;
        // Each of the three burst objects is moved along world z by the perspective UI camera's z
        // plus 22; for a camera at z = -10, that is 12 units forward.
        containerExplosionPSObj.transform.position += (GameManager.Instance.perspectiveUICamera.transform.position.z + 22) * Vector3.forward;
        containerExplosionPSObj.SetActive(false);
        spinsPSObj = transform.Find("SpinsBurstPS").gameObject;
        spinsPSObj.transform.position += (GameManager.Instance.perspectiveUICamera.transform.position.z + 22) * Vector3.forward;
        spinsPSObj.SetActive(false);
        goldPSObj = transform.Find("GoldBurstPS").gameObject;
        goldPSObj.transform.position += (GameManager.Instance.perspectiveUICamera.transform.position.z + 22) * Vector3.forward;
        goldPSObj.SetActive(false);

        spinsText = transform.Find("Canvas/Spins").GetComponent<KZText>();
        spinsText.transform.localScale = Vector3.zero;
        // Cloned after spinsText was scaled to zero, so the gold text also starts at zero scale;
        // SetParent with false keeps its local layout under the same canvas.
        goldText = Instantiate(spinsText.gameObject).GetComponent<KZText>();
        goldText.transform.SetParent(spinsText.transform.parent, false);
        goldText.gameObject.name = "Gold";
        upgradeNameText = transform.Find("Canvas/UpgradeName").GetComponent<KZText>();
        upgradeNameText.transform.localScale = Vector3.zero;
        upgradeLevelText = transform.Find("Canvas/UpgradeLevel").GetComponent<KZText>();
        upgradeLevelText.transform.localScale = Vector3.zero;
        button = GetComponentInChildren<UnityEngine.UI.Button>();
        // The button stays disabled until Show is called with openOnClick and the container has
        // finished scaling in.
        button.onClick.AddListener(Open);
        button.interactable = false;

        // Background music fades to silence here and is restarted near the end of Open.
        Singleton<SoundManager>.Instance.FadeBackgroundMusic(0f, 0.3f);
    }

    private void Start()
    {
        // Parented with worldPositionStays set to false, so the prefab keeps its local layout
        // under UIRoot.
        transform.SetParent(GameObject.Find("UIRoot").transform, false);
        GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void Init(JSONObject rewardData, string containerSize)
    {
        // Saved before anything else, so the reward survives if the game stops before Open deletes
        // the key.
        PlayerPrefs.SetString(HaveComboRewardKey, rewardData.ToString());

        container = AssetUtils.GetGameObject(string.Format("UI/ComboUpgrade/ComboContainer_{0}", containerSize));
        container.transform.parent = transform;
        container.transform.localScale = Vector3.zero;

        if (rewardData.ContainsKey("spins"))
        {
            spins = rewardData.GetInt("spins");
            spinsText.text = string.Format(Localize.Get("+x_spins"), spins);
        }

        if (rewardData.ContainsKey("spinPacks"))
        {
            // Spin packs overwrite the spins text with the pack count times the player's maximum
            // spins; for example, 2 packs with a maximum of 50 reads as 100. The spins field
            // itself is left as it was.
            spinPacks = rewardData.GetInt("spinPacks");
            spinsText.text = string.Format(Localize.Get("+x_spins"), spinPacks * UserState.CurrentPlayer.SpinsMax);
        }

        if (rewardData.ContainsKey("gold"))
        {
            gold = rewardData.GetInt("gold");
            goldText.text = string.Format(Localize.Get("+x_gold"), Utils.NumberToShortString(gold));
        }

        if (rewardData.ContainsKey("upgrades"))
        {
            foreach (var upgradeString in rewardData.GetArray("upgrades"))
            {
                // Enum.Parse throws ArgumentException on any name that is not an UpgradeType
                // member.
                levelUps.Add((UpgradeType)(Enum.Parse(typeof(UpgradeType), upgradeString.Str)));
            }
        }

        // The player state already includes the reward, so the base level is the current level
        // minus how often the type appears. For example, 5 active gold tiles with two
        // RouletteGoldTiles entries gives a base of 3, later shown as 4 and then 5. Only these
        // three types get an entry.
        baseLevels[UpgradeType.RouletteGoldTiles] = UserState.CurrentPlayer.activeRouletteGoldTiles - levelUps.FindAll(x => x == UpgradeType.RouletteGoldTiles).Count;
        baseLevels[UpgradeType.StealMinMaxGold] = UserState.CurrentPlayer.activeStealMinMaxGold - levelUps.FindAll(x => x == UpgradeType.StealMinMaxGold).Count;
        baseLevels[UpgradeType.ChargedTile] = UserState.CurrentPlayer.activeChargedTile - levelUps.FindAll(x => x == UpgradeType.ChargedTile).Count;

        containerGlow = container.transform.Find("Glow").GetComponent<SpriteRenderer>();
        containerImage = container.transform.Find("Image").GetComponent<SpriteRenderer>();
        containerLight = container.transform.Find("Light").GetComponent<SpriteRenderer>();
        // The light starts fully transparent; Show fades it in.
        containerLight.color = new Color(1f, 1f, 1f, 0f);
        containerCracks1 = container.transform.Find("Cracks1").GetComponent<SpriteRenderer>();
        containerCracks1.gameObject.SetActive(false);
        containerCracks2 = container.transform.Find("Cracks2").GetComponent<SpriteRenderer>();
        containerCracks2.gameObject.SetActive(false);
        containerCracks3 = container.transform.Find("Cracks3").GetComponent<SpriteRenderer>();
        containerCracks3.gameObject.SetActive(false);
        containerCracks4 = container.transform.Find("Cracks4").GetComponent<SpriteRenderer>();
        containerCracks4.gameObject.SetActive(false);
        containerBroken = container.transform.Find("Broken").GetComponent<SpriteRenderer>();
        containerBroken.gameObject.SetActive(false);
        containerExplosion = container.transform.Find("Explosion").GetComponent<SpriteRenderer>();
        containerExplosion.gameObject.SetActive(false);
        containerBeam1 = container.transform.Find("Beam1").GetComponent<SpriteRenderer>();
        containerBeam1.gameObject.SetActive(false);
        containerBeam2 = container.transform.Find("Beam2").GetComponent<SpriteRenderer>();
        containerBeam2.gameObject.SetActive(false);
        containerBeam3 = container.transform.Find("Beam3").GetComponent<SpriteRenderer>();
        containerBeam3.gameObject.SetActive(false);

        ParticleSystem.Burst[] bursts;
        // Size 0 gives one burst of 30 particles; size 1 gives 70 at 0 s and 70 at 0.2 s; any
        // larger size adds a third burst of 100 at 0.4 s. Spins and gold share the same pattern.
        if (comboSize == 0)
            bursts = new ParticleSystem.Burst[]
            {
                new ParticleSystem.Burst(0f, 30)
            };
        else if (comboSize == 1)
            bursts = new ParticleSystem.Burst[]
            {
                new ParticleSystem.Burst(0f, 70),
                new ParticleSystem.Burst(0.2f, 70)
            };
        else
            bursts = new ParticleSystem.Burst[]
            {
                new ParticleSystem.Burst(0f, 70),
                new ParticleSystem.Burst(0.2f, 70),
                new ParticleSystem.Burst(0.4f, 100)
            };
        spinsPSObj.GetComponent<ParticleSystem>().emission.SetBursts(bursts);
        goldPSObj.GetComponent<ParticleSystem>().emission.SetBursts(bursts);
    }

    /// <summary>
    /// The overlay fade and the container scale-in start together; the container's 0.7 s scale-in
    /// ends just as the 0.7 s delay before the open step runs out.
    /// </summary>
    public void Show(bool openOnClick = false)
    {
        overlay.DOColor(new Color(0f, 0f, 0f, 0.5f), 0.3f);
        container.transform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack, 1f);
        
        var time = 0.3f;

        // At 0.3 s the back particles start and the light fades to opaque. It then pulses between
        // full and 0.95 alpha in an endless yoyo loop until Open kills it.
        Utils.DelayedCall(transform, time, () => 
        {
            containerBackPSObj.SetActive(true);

            containerLight.DOColor(Color.white, 0.3f).OnComplete(() =>
            {
                containerLightTween = containerLight.DOColor(new Color(1f, 1f, 1f, 0.95f), 1.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
            });          
        });

        time = 0.7f;
        // With openOnClick the player must tap, and the container shakes until then; otherwise
        // Open runs on its own.
        Utils.DelayedCall(transform, time, () =>
        {
            if (openOnClick)
            {
                button.interactable = true;
                Shake();
            }
            else
            {
                Open();
            }
        });
    }

    /// <summary>
    /// Each call plays one 0.4 s wiggle and schedules the next call after a random 1 to 4 s. The
    /// chain ends when Open disables the button, because the next call then does nothing.
    /// </summary>
    private void Shake()
    {
        if (button.interactable)
        {
            containerMoveSequence = DOTween.Sequence();
            // The X offsets +0.1, -0.2, +0.2 and -0.1 add up to zero, and the last rotation
            // returns to 0, so each wiggle ends where it began.
            containerMoveSequence.Insert(0f * 0.1f, container.transform.DOMoveX(0.1f, 0.1f, false).SetRelative());
            containerMoveSequence.Insert(0.5f * 0.1f, container.transform.DORotate(new Vector3(0f, 0f, 3f), 0.1f, RotateMode.Fast));
            containerMoveSequence.Insert(1f * 0.1f, container.transform.DOMoveX(-0.2f, 0.1f, false).SetRelative());
            containerMoveSequence.Insert(1.5f * 0.1f, container.transform.DORotate(new Vector3(0f, 0f, -3f), 0.1f, RotateMode.Fast));
            containerMoveSequence.Insert(2f * 0.1f, container.transform.DOMoveX(0.2f, 0.1f, false).SetRelative());
            containerMoveSequence.Insert(2.5f * 0.1f, container.transform.DORotate(new Vector3(0f, 0f, 3f), 0.1f, RotateMode.Fast));
            containerMoveSequence.Insert(3f * 0.1f, container.transform.DOMoveX(-0.1f, 0.1f, false).SetRelative());
            containerMoveSequence.Insert(3.5f * 0.1f, container.transform.DORotate(new Vector3(0f, 0f, 0f), 0.1f, RotateMode.Fast));
            Utils.DelayedCall(transform, UnityEngine.Random.Range(1f, 4f), () => 
            {
                Shake();
            });
            // The loop bound is redrawn on every check, but it is always 3 or 4, so 3 or 4 sounds
            // play: the first at once, the rest at random offsets that grow with i.
            for (int i = 0; i < UnityEngine.Random.Range(3, 5); i++)
            {
                MasterAudio.PlaySoundAndForget("reward_anticipation", 1f, null, UnityEngine.Random.Range(0.1f, 0.4f) * i, null);
            }
        }
    }

    /// <summary>
    /// Every step of the reveal is a delayed call on this transform, placed by adding to time. With
    /// spins and gold present, one upgrade and combo size 0: the container breaks at 2.4 s, the
    /// spins text starts at 2.6 s, the gold burst at 3.6 s, the upgrade at 4.7 s, and Finished
    /// fires at 10.2 s.
    /// </summary>
    public void Open()
    {
        button.interactable = false;

        // The saved reward is cleared as soon as opening starts, so it is not offered again even
        // if the sequence is cut short.
        PlayerPrefs.DeleteKey(HaveComboRewardKey);

        // A base level below the current one means this reward contains gold tile upgrades, so the
        // wheel is told to play its upgrade sequence and is given the old level to start from.
        if (baseLevels[UpgradeType.RouletteGoldTiles] < UserState.CurrentPlayer.activeRouletteGoldTiles)
        {
            PlayerPrefsX.SetBool(ShouldDisplayWheelUpgradeSequenceKey, true);
            PlayerPrefs.SetInt(BaseWheelUpgradeLevelKey, baseLevels[UpgradeType.RouletteGoldTiles]);
            GameManager.Instance.roulette.displayUpgradeSequenceOnShow = true;
        }

        if (baseLevels[UpgradeType.ChargedTile] < UserState.CurrentPlayer.activeChargedTile)
        {
            GameManager.Instance.roulette.ResetChargedTile();
        }

        containerLightTween.Kill(true);
        containerMoveSequence.Kill(true);
        containerCracks1.gameObject.SetActive(true);
        container.transform.localScale = 1.05f * Vector3.one;
        container.transform.DOShakePosition(0.1f, 0.5f, 5, 90, false);

        // Cracks appear at 0, 0.5, 0.8 and 1.1 s, each with a short shake; a 1.2 s shake and the
        // three beams follow at 1.4, 1.5 and 1.6 s.
        var time = 0.5f;
        Utils.DelayedCall(transform, time, () =>
        {
            container.transform.DOShakePosition(0.1f, 0.5f, 5, 90, false);
            containerCracks2.gameObject.SetActive(true);
        });
        time += 0.3f;

        Utils.DelayedCall(transform, time, () =>
        {
            container.transform.DOShakePosition(0.1f, 0.5f, 5, 90, false);
            containerCracks3.gameObject.SetActive(true);
        });
        time += 0.3f;

        Utils.DelayedCall(transform, time, () =>
        {
            container.transform.DOShakePosition(0.1f, 0.5f, 5, 90, false);
            containerCracks4.gameObject.SetActive(true);
        });
        time += 0.3f;

        Utils.DelayedCall(transform, time, () =>
        {
            container.transform.DOShakePosition(1.2f, 0.5f, 25, 90, false);
            containerBeam1.gameObject.SetActive(true);
        });
        time += 0.1f;

        Utils.DelayedCall(transform, time, () =>
        {
            containerBeam2.gameObject.SetActive(true);
        });
        time += 0.1f;

        Utils.DelayedCall(transform, time, () =>
        {
            containerBeam3.gameObject.SetActive(true);
        });
        time += 0.6f;

        // The explosion particles start at 2.2 s and the inner particles at 2.3 s.
        Utils.DelayedCall(transform, time, () =>
        {
            containerExplosionPSObj.SetActive(true);
        });
        time += 0.1f;

        Utils.DelayedCall(transform, time, () =>
        {
            containerInnerPSObj.SetActive(true);
        });
        time += 0.1f;

        // At 2.4 s every intact part is hidden and replaced for 0.1 s by the broken and explosion
        // sprites.
        Utils.DelayedCall(transform, time, () =>
        {
            containerGlow.gameObject.SetActive(false);
            containerImage.gameObject.SetActive(false);
            containerLight.gameObject.SetActive(false);
            containerCracks1.gameObject.SetActive(false);
            containerCracks2.gameObject.SetActive(false);
            containerCracks3.gameObject.SetActive(false);
            containerCracks4.gameObject.SetActive(false);
            containerBeam1.gameObject.SetActive(false);
            containerBeam2.gameObject.SetActive(false);
            containerBeam3.gameObject.SetActive(false);

            containerBroken.gameObject.SetActive(true);
            containerExplosion.gameObject.SetActive(true);
        });

        time += 0.1f;
        Utils.DelayedCall(transform, time, () =>
        {
            containerBroken.gameObject.SetActive(false);
            containerExplosion.gameObject.SetActive(false);
            // Undoes the 1.05 scale set at the start of Open, so upgrade prefabs later parented to
            // the container appear at normal size.
            container.transform.localScale = Vector3.one;
            if (spins > 0)
            {
                spinsPSObj.SetActive(true);
            }
            MasterAudio.PlaySoundAndForget("reward");
        });
        // The spins text scales in over 0.7 s, automatic UI updates are turned back on, the text
        // holds for 0.7 s, then the text and each shadow's colour fade over 0.3 s. The block then
        // advances time by one second; without spins, time moves back one second instead.
        if (spins > 0)
        {
            time += 0.1f + 0.2f * comboSize;

            Utils.DelayedCall(transform, time, () =>
            {
                var sequence = DOTween.Sequence();
                sequence.Append(spinsText.transform.DOScale(1f, 0.7f).SetEase(Ease.OutBack, 1f));
                sequence.AppendCallback(() => 
                {
                    UIManager.Instance.EnableAutomaticUIUpdates();
                });
                sequence.AppendInterval(0.7f);
                sequence.AppendCallback(() =>
                {
                    spinsText.DOFade(0f, 0.3f);

                    foreach (var shadow in spinsText.GetComponents<UnityEngine.UI.Shadow>())
                    {
                        var localShadow = shadow;
                        // DOTween.To, with a getter and a setter, fades each Shadow's effect
                        // colour to transparent white; the local copy ties each lambda to its own
                        // shadow.
                        DOTween.To(() => { return localShadow.effectColor; }, c => { localShadow.effectColor = c; }, new Color(1f, 1f, 1f, 0f), 0.3f);
                    }
                });
            });
            time++;
        }
        else
            time -= 1f;

        // The spin pack animation runs one second after the current time, and four seconds are
        // reserved for it.
        if (spinPacks > 0)
        {
            Utils.DelayedCall(transform, time + 1f, () =>
            {
                CommonAnimations.ReceiveSpinPacks(spinPacks);
            });
            time += 4f;
        }

        // Gold follows the same pattern as spins: the burst starts at the current time, and the
        // text follows after 0.1 s plus 0.2 s per combo size step.
        if (gold > 0)
        {
            Utils.DelayedCall(transform, time, () =>
            {
                goldPSObj.SetActive(true);
            });
            time += 0.1f + 0.2f * comboSize;

            Utils.DelayedCall(transform, time, () =>
            {
                var sequence = DOTween.Sequence();
                sequence.Append(goldText.transform.DOScale(1f, 0.7f).SetEase(Ease.OutBack, 1f));
                sequence.AppendCallback(() =>
                {
                    UIManager.Instance.EnableAutomaticUIUpdates();
                });
                sequence.AppendInterval(0.7f);
                sequence.AppendCallback(() =>
                {
                    goldText.DOFade(0f, 0.3f);

                    foreach (var shadow in goldText.GetComponents<UnityEngine.UI.Shadow>())
                    {
                        var localShadow = shadow;
                        DOTween.To(() => { return localShadow.effectColor; }, c => { localShadow.effectColor = c; }, new Color(1f, 1f, 1f, 0f), 0.3f);
                    }
                });
            });
            time++;
        }     

        // Each upgrade is shown 3.5 s after the previous one; since C# 5 the foreach variable is
        // fresh on each iteration, so each delayed call shows its own upgrade.
        foreach (var upgrade in levelUps)
        {
            Utils.DelayedCall(transform, time, () =>
            {
                ShowUpgrade(upgrade);
            });
            time += 3.5f;
        }

        // The back and inner particles are stopped one second before the last reveal slot ends;
        // Stop lets already emitted particles finish.
        time -= 1f;
        Utils.DelayedCall(transform, time, () =>
        {
            containerBackPSObj.GetComponent<ParticleSystem>().Stop();
            containerInnerPSObj.GetComponent<ParticleSystem>().Stop();
        });

        // The overlay fades over 1 s and the music restarts at the same moment, two seconds after
        // the particles stop.
        time += 2f;
        Utils.DelayedCall(transform, time, () =>
        {
            overlay.DOFade(0f, 1f);
            Singleton<SoundManager>.Instance.RestartMusic();
        });

        time += 1f;
        // Finished runs before the object is scheduled for destruction one second later. The wheel
        // upgrade sequence starts here only when the wheel screen is current and the flag set in
        // Open is true.
        Utils.DelayedCall(transform, time, () =>
        {
            if (Finished != null)
            {
                Finished();
            }
            
            Utils.Destroy(gameObject, 1f);

            if (GameManager.Instance.currentScreen == ScreenType.Wheel && PlayerPrefsX.GetBool(ShouldDisplayWheelUpgradeSequenceKey, false))
            {
                GameManager.Instance.roulette.StartGoldTilesUpgradeSequence();
            }
        });
    }

    /// <summary>
    /// Reveals one upgrade over about 3.6 s: the prefab and both shared texts scale in after 1 s,
    /// then rise 15 units starting between 2.7 and 2.9 s. On completion the shared texts are moved
    /// back down and set to zero scale, so the next call, 3.5 s later, can reuse them.
    /// </summary>
    private void ShowUpgrade(UpgradeType upgradeType)
    {
        // Each upgrade type's name is used for both the localization key and the asset path; the
        // charged tile's upgrade is the Greedy Time level-up.
        var upgradeName = string.Empty;
        if (upgradeType == UpgradeType.RouletteGoldTiles)
        {
            upgradeName = "Wheel";
        }
        else if (upgradeType == UpgradeType.ChargedTile)
        {
            upgradeName = "Greedy Time";
        }
        else if (upgradeType == UpgradeType.StealMinMaxGold)
        {
            upgradeName = "Steal";
        }

        // The level is incremented before display, so the first reveal shows the base level plus
        // 1; a type without an entry in baseLevels would throw KeyNotFoundException here.
        ++baseLevels[upgradeType];
        // "Greedy Time" becomes the key greedy_time, while the prefab path keeps the name with its
        // space.
        upgradeNameText.text = Localize.Get(upgradeName.ToLower().Replace(" ", "_"));
        upgradeLevelText.text = baseLevels[upgradeType].ToString();
        GameObject upgrade = AssetUtils.GetGameObject(string.Format("UI/ComboUpgrade/ComboUpgrade_{0}", upgradeName));
        upgrade.transform.parent = container.transform;
        upgrade.transform.localPosition = Vector3.zero;
        upgrade.transform.localScale = Vector3.zero;
        upgrade.transform.DOScale(1f, 0.7f).SetEase(Ease.OutBack, 1f).SetDelay(1f);
        upgradeNameText.transform.DOScale(1f, 0.7f).SetEase(Ease.OutBack, 1f).SetDelay(1f);
        upgradeLevelText.transform.DOScale(1f, 0.7f).SetEase(Ease.OutBack, 1f).SetDelay(1f);

        upgradeNameText.transform.DOMoveY(15f, 0.7f).SetRelative().SetEase(Ease.InBack, 1f).SetDelay(2.7f)
            .OnComplete(() =>
            {
                upgradeNameText.transform.position -= 15f * Vector3.up;
                upgradeNameText.transform.localScale = Vector3.zero;
            });
        // The prefab is not reset after it rises; it stays parented to the container.
        upgrade.transform.DOMoveY(15f, 0.7f).SetRelative().SetEase(Ease.InBack, 1f).SetDelay(2.9f);
        upgradeLevelText.transform.DOMoveY(15f, 0.7f).SetRelative().SetEase(Ease.InBack, 1f).SetDelay(2.8f)
            .OnComplete(() =>
            {
                upgradeLevelText.transform.position -= 15f * Vector3.up;
                upgradeLevelText.transform.localScale = Vector3.zero; ;
            });
    }
}
