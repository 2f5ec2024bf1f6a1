/*
 * Builds an island's visuals from its saved state and plays its map, attack and upgrade effects.
 * CreateIsland loads the island prefab and calls Init, which stacks the base, worshipper and
 * per-zone building prefabs under the "Island" child found in Awake, swapping in damaged sprites
 * and, in attack mode, pulsing glows. During an attack, EnableAttackTargets arms Update to turn
 * one click into a zone for the callback, and AttackZone then plays lightning, shield or explosion
 * effects and flies glory to the resource bar. UpgradeZone swaps a zone's building through a timed
 * chain of tweens, driven by helpers that write ClippingAndGradients values, and returns that
 * chain's last start time. The lock, unlock and worshipper methods animate changes on the objects
 * Init created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class IslandManager : MonoBehaviour
{
    /// <summary>
    /// The "Island" child found in Awake; bases, buildings, effects and the bob tween are parented
    /// to or applied on it, not on this root.
    /// </summary>
    private GameObject island;
    /// <summary>
    /// Container made on the first UpgradeZone and reused; it holds the beam, swish and sparkles
    /// and takes the old building, so a later UpgradeZone can force all of them to their end
    /// together.
    /// </summary>
    private GameObject currUpgrade;
    public IslandState islandState;
    public Color shadowColor;
    /// <summary>
    /// Zone anchors keyed by ZoneType, filled in Awake from "Zones/&lt;name&gt;"; Init, Update,
    /// AttackZone and UpgradeZone index it directly.
    /// </summary>
    public Dictionary<ZoneType, Transform> zones;
    /// <summary>
    /// Sparkle alpha sequence from the last UpgradeZone; the sparkle loop reassigns it, so it holds
    /// the last sparkle's sequence.
    /// </summary>
    private Sequence upgradeSparklesSequence;
    private float upgradeProgress;
    /// <summary>
    /// Set once FlattenLayers has run, so a second call does not add the offsets again.
    /// </summary>
    private bool flat;
    /// <summary>
    /// Active worshipper; UpgradeWorshipper points it at the upgraded one after the swap.
    /// </summary>
    private Worshipper worshipper;
    /// <summary>
    /// Lock overlay created by Init only when locked and toggled on later calls; ShakeLock returns
    /// early while it is null.
    /// </summary>
    private GameObject lockObj;
    /// <summary>
    /// Arms Update's click handling; set by EnableAttackTargets and cleared by the first click that
    /// hits an allowed zone.
    /// </summary>
    private bool attackTargetsEnabled;
    private List<ZoneType> attackZones;
    private Action<ZoneType> attackCallback;
    private int attackLightningLoopsLeft;
    private const string DamagedSpriteSuffix = "_damaged";
    /// <summary>
    /// Looping glow pulses built by Init in attack mode; the first zone pick in Update stops them
    /// all.
    /// </summary>
    private List<Sequence> glowSequences;
    /// <summary>
    /// Glow objects matching glowSequences; Update fades them and AttackZone destroys them.
    /// </summary>
    private List<GameObject> glowingSprites;
    /// <summary>
    /// Mirrors the locked flag passed to Init; UnlockIsland clears it.
    /// </summary>
    public bool isLocked;

    /// <summary>
    /// Builds the lists and zone map that Init uses, so it has to run before Init; Enum.GetValues
    /// walks every ZoneType.
    /// </summary>
    private void Awake() {
        glowSequences = new List<Sequence>();
        glowingSprites = new List<GameObject>();
        island = transform.Find("Island").gameObject;
        zones = new Dictionary<ZoneType, Transform> ();
        foreach (var zone in (ZoneType[])Enum.GetValues(typeof(ZoneType))) {
            // Transform.Find returns null for a missing path, and that null is stored as the
            // zone's entry.
            zones[zone] = island.transform.Find (string.Format ("Zones/{0}", zone));
        }
    }
    /// <summary>
    /// Loads an asset under Islands/&lt;islandName&gt;/, so islandState must already be set, as
    /// Init does on its first line.
    /// </summary>
    private GameObject GetObject(string objectName)
    {
        return AssetUtils.GetGameObject(
            string.Format("Islands/{0}/{1}", islandState.islandName, objectName));
    }
    /// <summary>
    /// Same path scheme as GetObject, returning a Sprite instead.
    /// </summary>
    private Sprite GetSprite(string spriteName)
    {
        return AssetUtils.GetSprite(
            string.Format("Islands/{0}/{1}", islandState.islandName, spriteName));
    }
    
    /// <summary>
    /// Loads the root prefab named after the island itself, so an island named A loads Islands/A/A,
    /// then hands it to Init; the prefab must carry an IslandManager.
    /// </summary>
    public static GameObject CreateIsland(IslandState islandState, bool hasWorshipper, bool locked, UserState userState, string tag = null, bool isAttack = false, bool isAttackResume = false, bool isUseOverlay = false) {
        var island = AssetUtils.GetGameObject( 
            string.Format("Islands/{0}/{1}", islandState.islandName, islandState.islandName));

        var islandManager = island.GetComponent<IslandManager> ();
        islandManager.Init (islandState, hasWorshipper, locked, userState, isAttack, isAttackResume, isUseOverlay);
        return island;
    }
    /// <summary>
    /// Order matters: islandState first so asset paths resolve, then base and worshipper, the bob
    /// tween, the glow reset, the building loop, and last the mood, lock, colliders and clipping,
    /// which read what the loop found.
    /// </summary>
    private void Init(IslandState islandState, bool hasWorshipper, bool locked, UserState userState, bool isAttack, bool isAttackResume, bool isUseOverlayShader) {
        this.islandState = islandState;

        // A locked island gets the dark base; UnlockIsland later fades a lit base in over it.
        var baseObj = GetObject(locked ? "BaseDark" : "Base");
        // Stripping the clone suffix keeps the name findable by path; UnlockIsland looks up
        // "Island/BaseDark" this way.
        baseObj.name = baseObj.name.Replace ("(Clone)", string.Empty);
        // Local position and scale are read before reparenting and written back after, because
        // setting parent keeps world values; this keeps the prefab's authored offsets relative to
        // the island.
        var localPos = baseObj.transform.localPosition;
        var localScale = baseObj.transform.localScale;
        baseObj.transform.parent = island.transform;
        baseObj.transform.localPosition = localPos;
        baseObj.transform.localScale = localScale;
        baseObj.SetActive(true);
        // Counts as completed only when the island is complete and is not the last entry of the
        // history; the last entry keeps the plain worshipper.
        var isIslandCompleted = islandState.IslandComplete && islandState != userState.islandHistory [userState.islandHistory.Count - 1];
        var worshipperObj = GetObject( isIslandCompleted ? "WorshipperUpgrade" : "Worshipper");
        // PrepareWorshipperUpgrade and UpgradeWorshipper find "Island/Worshipper" and
        // "Island/WorshipperUpgrade" by these stripped names.
        worshipperObj.name =  worshipperObj.name.Replace ("(Clone)", string.Empty);
        localPos = worshipperObj.transform.localPosition;
        localScale = worshipperObj.transform.localScale;
        
        worshipperObj.transform.parent = island.transform;
        worshipperObj.transform.localPosition = localPos;
        worshipperObj.transform.localScale = localScale;
        worshipperObj.SetActive(true);
        worshipper = worshipperObj.GetComponent<Worshipper>();

        // Killing the island's tweens first keeps a repeated Init from stacking bob tweens, and
        // zeroing the position gives the relative move the same start.
        DOTween.Kill(island.transform);
        island.transform.localPosition = Vector3.zero;
        // Bobs 0.16 units up and back forever, 2.3 s each way, starting after 1 s.
        island.transform.DOLocalMoveY(0.16f, 2.3f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(1f);

        // Cleared so a repeated Init tracks only the glows built in this pass.
        glowSequences.Clear ();
        glowingSprites.Clear ();

        MapManager.Instance.AddIslandScrollItem (this);

		var isZoneDamaged = false;
        var glowObjCounter = 0;
        // Only zones above level 0 get a building; the path is Zones/<zone>/lvl<level>, so level 2
        // loads lvl2 under that zone's folder.
        foreach (var zoneUpgradeKVP in islandState.UpgradeLevels) {
            if (zoneUpgradeKVP.Value > 0) {
                var zoneTransform = zones[zoneUpgradeKVP.Key];
                var buildingObj = GetObject(
                    string.Format("Zones/{0}/lvl{1}", zoneUpgradeKVP.Key, zoneUpgradeKVP.Value));
                localPos = buildingObj.transform.localPosition;
                localScale = buildingObj.transform.localScale;
                buildingObj.transform.parent = zoneTransform;
                buildingObj.transform.localPosition = localPos;
                buildingObj.transform.localScale = localScale;
                Utils.SetActiveRecursively(buildingObj, true);

                // Every sprite under the building, inactive ones included, gets a
                // ClippingAndGradients, which the attack and upgrade effects later read per
                // sprite.
                foreach (var spriteRenderer in buildingObj.GetComponentsInChildren<SpriteRenderer>(true)) {
                    spriteRenderer.gameObject.AddComponent<ClippingAndGradients>();
                }

                // A damaged zone swaps to a "_damaged" sprite; an undamaged one may instead get an
                // attack glow or the overlay shader.
                var showDamaged = islandState.DamagedZones.Contains(zoneUpgradeKVP.Key);

				// The building's root SpriteRenderer; its sprite name and sorting drive the
				// damaged copy and the glow name.
				var building = buildingObj.GetComponent<SpriteRenderer> ();
				if (showDamaged) {

					isZoneDamaged = true;

                    var buildingDamagedSprite = GetSprite(
                        string.Format("Sprites/{1}{2}", islandState.islandName, building.sprite.name, DamagedSpriteSuffix));
                    
                    // The damaged copy is a sibling with the original's local position, scale,
                    // sorting layer and order; the original is hidden, not destroyed, and
                    // UpgradeZone with fromDamaged takes that inactive original back.
                    var buildingDamagedObj = new GameObject(
                        string.Format("lvl{0}{1}", zoneUpgradeKVP.Value, DamagedSpriteSuffix));
                    buildingDamagedObj.transform.parent = building.transform.parent;
                    buildingDamagedObj.transform.localPosition = building.transform.localPosition;
                    buildingDamagedObj.transform.localScale = building.transform.localScale;

                    building.gameObject.SetActive(false);
                    

                    var buildingDamagedSpriteRenderer = buildingDamagedObj.AddComponent<SpriteRenderer>();
                    buildingDamagedSpriteRenderer.sprite = buildingDamagedSprite;
                    buildingDamagedSpriteRenderer.sortingLayerName = building.sortingLayerName;
                    buildingDamagedSpriteRenderer.sortingOrder = building.sortingOrder;

					buildingDamagedObj.AddComponent<ClippingAndGradients>();

		            // BeamOffsetX is copied so AttackZone and UpgradeZone, which read it from the
		            // visible sprite, still aim at the same spot.
		            var bap = building.gameObject.GetComponent<AdditionalParams> ();
		            if (bap != null) {
				        var damagedAP = buildingDamagedObj.AddComponent<AdditionalParams> ();
				        damagedAP.BeamOffsetX = bap.BeamOffsetX;
		            }

                    // Children of the original, plus the first Animator and first
                    // BuildingAnimation found, are deactivated one by one.
                    foreach (Transform transform in building.transform) {
                        transform.gameObject.SetActive(false);
                    }
                    var buildingAnimator = buildingObj.GetComponentInChildren<Animator>();
                    var buildingAnimation = buildingObj.GetComponentInChildren<BuildingAnimation>();
                    if (buildingAnimator != null) {
                        buildingAnimator.gameObject.SetActive(false);
                    }
                    if (buildingAnimation != null) {
                        buildingAnimation.gameObject.SetActive(false);
                    }

                    // Smoke sits a quarter of the damaged sprite's height above its origin (half
                    // the extents) and one sorting order above it, so it draws in front.
                    var smoke = AssetUtils.GetGameObject("Island/SmokePS").transform;
                    smoke.gameObject.name = "SmokePS";
                    smoke.parent = buildingDamagedObj.transform;
                    smoke.localPosition = buildingDamagedObj.GetComponent<SpriteRenderer>().bounds.extents.y * Vector3.up / 2;
                    foreach (var ps in smoke.GetComponentsInChildren<ParticleSystem>()) {
                        ps.GetComponent<Renderer>().sortingLayerName = buildingDamagedObj.GetComponent<Renderer>().sortingLayerName;
                        ps.GetComponent<Renderer>().sortingOrder = buildingDamagedObj.GetComponent<Renderer>().sortingOrder + 1;
                    }
                    // On the Steal screen the smoke particles stop after 2 s.
                    if (GameManager.Instance.currentScreen == ScreenType.Steal)
                        Utils.DelayedCall(transform, 2f, () => {
                            foreach (var particleSystem in smoke.GetComponentsInChildren<ParticleSystem>())
                                particleSystem.GetComponent<ParticleSystem>().Stop();
                        });
                } else {               
                    // Attack mode gives each intact building a pulsing glow, parented to the
                    // building, that marks it as a target.
                    if (isAttack) {
                        Debug.Log("CREATING GLOW SPRITE FOR BUILDING " + zoneUpgradeKVP.Key + " " + zoneUpgradeKVP.Value);
                        var glowObj = SpriteGlow.Create (buildingObj, GameManager.Instance.worldCamera, shadowColor, false);
                        glowObj.transform.parent = buildingObj.transform;
                        glowObj.name = building.sprite.name + "_glow";
                        // The glow starts invisible; _AlphaMult is the value the pulse animates.
                        glowObj.GetComponent<Renderer> ().material.SetFloat ("_AlphaMult", 0.0f);
                        glowObj.GetComponent<Renderer> ().material.SetFloat ("_B", 1.2f);
                        glowingSprites.Add (glowObj);
                        var swapColorsDuration = 0.5f;
                        var colorDuration = 0.5f;
                        var intervalDuration = 0.5f;
                        // One cycle lasts 1.5 s: alpha multiplier 0 to 8 over 0.5 s, back to 0
                        // over the next 0.5 s, then a 0.5 s pause, restarting forever.
                        var glowSequence = DOTween.Sequence();
                        glowSequence.Insert(0f, glowObj.GetComponent<Renderer>().material.DOFloat(8f, "_AlphaMult", swapColorsDuration));
                        glowSequence.Insert(swapColorsDuration, glowObj.GetComponent<Renderer>().material.DOFloat(0f, "_AlphaMult", colorDuration));
                        glowSequence.AppendInterval(intervalDuration);
                        glowSequence.SetLoops (-1, LoopType.Restart);
                        // Held paused and started after 3.5 s, or at once when an attack is
                        // resumed.
                        glowSequence.Pause ();

                        Utils.DelayedCall (glowObj.transform, isAttackResume ? 0f : 3.5f, () => {
                            glowSequence.Play();
                        });
                        
                        glowSequences.Add (glowSequence);
                        glowObjCounter++;
                    }
                    // Intact buildings can use the Unlit/Overlay shader tinted by shadowColor;
                    // reading .material gives this renderer its own material instance.
                    if (isUseOverlayShader) {
                        var mat = buildingObj.GetComponent<Renderer> ().material;
                        mat.shader = Shader.Find ("Unlit/Overlay");
                        mat.SetColor ("_DarkenColor", shadowColor);
                    }
                }
            }
        }
        // Mood precedence is upgraded over sad over happy, and it is set even when the worshipper
        // object is hidden.
        worshipper.gameObject.SetActive(hasWorshipper);
        if (isIslandCompleted) {
            worshipper.Upgraded();
        } else if (isZoneDamaged) {
            worshipper.Sad();
        } else {
            worshipper.Happy();
        }

        isLocked = locked;
        // The lock is created once, one unit up at four times scale, and only shown or hidden on
        // later Init calls.
        if (isLocked) {
			if (lockObj == null) {
				lockObj = AssetUtils.GetGameObject ("Island/Map/MapIslandLock");
				lockObj.transform.parent = transform;
				lockObj.transform.localPosition = Vector3.up;
				lockObj.transform.localScale = 4 * Vector3.one;
			} else {
				lockObj.SetActive (true);
			}
        }
        else if (lockObj != null) {
            lockObj.SetActive (false);
        }

        // Every collider, inactive ones included, is enabled only when isAttack is true.
        foreach (var island_col in gameObject.GetComponentsInChildren<Collider2D> (true))
			island_col.enabled = isAttack;
        
        // A complete island turns off every ClippingAndGradients component under it.
        if (islandState.IslandComplete) {
            foreach (var clipper in gameObject.GetComponentsInChildren<ClippingAndGradients> (true))
                clipper.enabled = false;
        }
    }

    /// <summary>
    /// Turns one left click into a zone while targets are armed: it maps the pointer onto the
    /// island's plane, tests each allowed zone's first Collider2D, and when several hit, keeps the
    /// one on the highest PlanetN layer.
    /// </summary>
    private void Update() {
        if (attackTargetsEnabled && Input.GetMouseButtonDown(0)) {
            var cam = GameManager.Instance.worldCamera.GetComponent<Camera>();
            // ScreenToWorldPoint needs depth from the camera; the z gap to the island puts the
            // point on the island's plane.
            var planeDistance = island.transform.position.z - cam.transform.position.z;
            var touchPowerPos = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, planeDistance));

            // Get possible zones
            var hitZones = new List<ZoneType>();
            foreach (var zone in attackZones) {
                // Only the first Collider2D under each zone is tested, in 2D, so z plays no part.
                if (zones[zone].GetComponentInChildren<Collider2D>().OverlapPoint(new Vector2(touchPowerPos.x, touchPowerPos.y))) {
                    hitZones.Add(zone);
                }
            }

            // Stays null when nothing is hit, which leaves targets armed for the next click.
            ZoneType? attackedZone = null;
            // Get zone with highest layer
            if (hitZones.Count == 1) {
                attackedZone = hitZones[0];
            } else if (hitZones.Count > 1) {
                // Planet0 to Planet9 rank by digit: a zone on Planet5 beats one on Planet2, a tie
                // keeps the earlier zone, and a zone on any other layer is never chosen when
                // several hit.
                var highestIdx = -1;
                foreach (var zone in hitZones) {
                    var sprite = zones[zone].GetComponentInChildren<Collider2D>();
                    for (var i = 0; i < 10; ++i)
						if (sprite.GetComponent<Renderer>().sortingLayerName == string.Format("Planet{0}", i) && i > highestIdx) {
                            attackedZone = zone;
                            highestIdx = i;
                        }
                }
            }
            
            if (attackedZone != null) {
                // All glow loops stop, then the picked zone's glows fade to full (8) and all
                // others to 0 over 0.2 s.
                glowSequences.ForEach(t => Utils.DestroyTween(t));

                // IsChildOf is tested against the zone's first sprite, which is the building the
                // glows were parented to in Init.
                var zoneTransform = zones[attackedZone.Value];
                glowingSprites.ForEach(s => {
                    if (s.transform.IsChildOf(zoneTransform.GetComponentInChildren<SpriteRenderer>().transform))
                        s.GetComponentInChildren<SpriteRenderer>().material.DOFloat(8f, "_AlphaMult", 0.2f);
                    else
                        s.GetComponentInChildren<SpriteRenderer>().material.DOFloat(0f, "_AlphaMult", 0.2f);
                });
                    
                // Disarmed before the callback, so each EnableAttackTargets yields at most one
                // pick.
                attackTargetsEnabled = false;
                attackCallback(attackedZone.Value);
            }
        }
    }

    /// <summary>
    /// Arms click picking for the given zones; the list is kept by reference and the callback
    /// receives the picked zone once.
    /// </summary>
    public void EnableAttackTargets(List<ZoneType> attackZones, Action<ZoneType> callback) {
        attackTargetsEnabled = true;
        this.attackZones = attackZones;
        attackCallback = callback;
    }

    /// <summary>
    /// Plays a strike on one zone: a bolt from above the island to the building, an impact and a
    /// flash, then a shield and glory on failure or a blink, explosion, damaged swap and glory on
    /// success. Positions and sorting come from the zone's first SpriteRenderer, which exists only
    /// when the zone's level is above 0.
    /// </summary>
    public void AttackZone(ZoneType zone, bool attackSucceeded, int gloryWon) {
        var spriteList = new List<SpriteRenderer>();
        var level = islandState.UpgradeLevels[zone];
        var beamOffset = 0f;
        SpriteRenderer primarySprite = null;

        if (level > 0) {
            primarySprite = zones[zone].GetComponentInChildren<SpriteRenderer>();
            spriteList.Add(primarySprite);
            var primaryAP = primarySprite.GetComponent<AdditionalParams>();
            if (primaryAP != null) {
                beamOffset = primaryAP.BeamOffsetX;
            }

            // Direct child sprites with a named sprite join the list so they blink and hide with
            // the building.
            foreach (Transform transform in primarySprite.transform) {
                var childSprite = transform.GetComponent<SpriteRenderer>();
                if (childSprite != null && !string.IsNullOrEmpty(childSprite.sprite.name)) {
                    spriteList.Add(childSprite);
                }
            }
        }

        // Attack lightning animation
        var lightning = AssetUtils.GetGameObject("Attack/LightningAnimation");
        var lightningAnim = lightning.GetComponent<Animator>();
        lightningAnim.transform.parent = island.transform;
        // Effects take the building's sorting layer at one order higher so they draw in front of
        // it.
        lightningAnim.GetComponent<Renderer>().sortingLayerName = primarySprite.GetComponent<Renderer>().sortingLayerName;
        lightningAnim.GetComponent<Renderer>().sortingOrder = primarySprite.GetComponent<Renderer>().sortingOrder + 1;

        Vector3 lightningDest;
        float animDelay;
        if (attackSucceeded) {
            animDelay = 1f;
            // Target in island space: the sprite, zone and Zones local positions summed, plus the
            // beam offset in x; y is the sprite bottom (pivot over pixels per unit) plus 20% of
            // its height. Sum 1.5, pivot 32 px at 100 ppu, height 2 gives 1.5 - 0.32 + 0.4 = 1.58.
            lightningDest = new Vector3(
                primarySprite.transform.localPosition.x + primarySprite.transform.parent.localPosition.x + primarySprite.transform.parent.parent.localPosition.x + beamOffset,
                primarySprite.transform.localPosition.y + primarySprite.transform.parent.localPosition.y + primarySprite.transform.parent.parent.localPosition.y - 
                        primarySprite.sprite.pivot.y / primarySprite.sprite.pixelsPerUnit + 0.2f * primarySprite.bounds.size.y
            );
        }
        else {
            // A blocked strike lands higher, at half the sprite's height above its bottom (2.18 in
            // the same example), and its bolt lives 1.5 s instead of 1 s.
            animDelay = 1.5f;
            lightningDest = new Vector3(
                primarySprite.transform.localPosition.x + primarySprite.transform.parent.localPosition.x + primarySprite.transform.parent.parent.localPosition.x + beamOffset,
                primarySprite.transform.localPosition.y + primarySprite.transform.parent.localPosition.y + primarySprite.transform.parent.parent.localPosition.y - 
                        primarySprite.sprite.pivot.y / primarySprite.sprite.pixelsPerUnit + primarySprite.bounds.extents.y * 1f
            );
        }

        // Start is 7.5 up with the manager's own local position subtracted, so the bolt comes from
        // the same spot above the parent wherever the island sits; z cancels to 0.
        var lightningStart = new Vector3(0f, 7.5f, base.transform.localPosition.z) - base.transform.localPosition;
        var lightningHeight = Vector3.Distance(lightningStart, lightningDest);
        // Y scale stretches the bolt sprite to the start-to-target distance; x scale follows it
        // but is capped at 2.
        var lightningScaleY = lightningHeight / lightningAnim.GetComponent<SpriteRenderer> ().bounds.size.y;
        // Vector3.Angle is unsigned, so the sign comes from the side the start is on. Start (0,
        // 7.5), target (1, 0.5): (-1, 7) is about 8.1 degrees from up, positive since the start
        // lies left, which turns the sprite's up axis toward the start.
        var lightningRotation = (lightningStart.x > lightningDest.x ? -1 : 1) * Vector3.Angle(Vector3.up, lightningStart - lightningDest);
        // Placed at the midpoint of the two ends.
        lightningAnim.transform.localPosition = 0.5f * (lightningStart + lightningDest);
        lightningAnim.transform.localRotation = Quaternion.AngleAxis(lightningRotation, Vector3.forward);
        lightningAnim.transform.localScale = new Vector3(Mathf.Min(2, lightningScaleY), lightningScaleY, 1);
        lightningAnim.Play("Lightning");
        MasterAudio.PlaySoundAndForget("attack_lightning");

        // The bolt is removed after 1 s or 1.5 s and the impact after 1.3 s.
        Utils.Destroy(lightningAnim.gameObject, animDelay);

        // Attack lightning impact animation
        var impact = AssetUtils.GetGameObject("Attack/LightningImpact");
        impact.transform.parent = island.transform;
        impact.GetComponent<Renderer>().sortingLayerName = primarySprite.GetComponent<Renderer>().sortingLayerName;
        impact.GetComponent<Renderer>().sortingOrder = primarySprite.GetComponent<Renderer>().sortingOrder + 1;
        impact.transform.localPosition = lightningDest;
        Utils.Destroy(impact, 1.3f);

        // Attack flash
        var whiteFlash = AssetUtils.GetGameObject("Attack/AttackFlash");
        whiteFlash.transform.parent = transform;
        // Minus the manager's local position puts the flash at the parent's origin.
        whiteFlash.transform.localPosition = -1 * transform.localPosition;
        var whiteFlashSprite = whiteFlash.GetComponent<SpriteRenderer>();
        // The first alpha is kept so the success path's second flash can use 60% of it.
        var whiteFlashSpriteInitColor = whiteFlashSprite.color;

        if (!attackSucceeded) {

            // A blocked strike removes the target glows at once and hides the flash after 0.1 s.
            glowingSprites.ForEach(g => Utils.Destroy(g));

            Utils.DelayedCall(transform, 0.1f, () => {
                whiteFlash.gameObject.SetActive(false);
            });

            // Shield keeps its prefab scale and centers on the island.
            var shield = AssetUtils.GetGameObject("Attack/Shield");
            var shieldScale = shield.transform.localScale;
            shield.transform.parent = island.transform;
            shield.transform.localScale = shieldScale;
            shield.transform.localPosition = Vector3.zero;
            var shieldCape = shield.transform.Find("Cape").gameObject;
            var shieldIcon = shield.transform.Find("Icon").gameObject;

            var shieldTime = 0.5f;
            var shieldFadeTime = 0.3f;
            var shieldFadeDelay = shieldTime + 1.5f;

            var maxHeight = float.MinValue;
            // Scans every sprite under all zones (the zone's parent), skipping unnamed sprites,
            // for the highest top edge in world y; the cape then sits 1 unit above that minus half
            // its height, widened by 20%.
            foreach (var sp in zones[zone].transform.parent.GetComponentsInChildren<SpriteRenderer>())
            {
				if (string.IsNullOrEmpty (sp.sprite.name))
					continue;
				
                maxHeight = Mathf.Max(maxHeight, sp.transform.position.y -
                    sp.sprite.pivot.y / sp.sprite.pixelsPerUnit + sp.bounds.size.y);
            }
            var shieldCapeSpriteRenderer = shieldCape.GetComponent<SpriteRenderer>();
            shieldCapeSpriteRenderer.transform.position = new Vector3(
                shieldCapeSpriteRenderer.transform.position.x,
                maxHeight - shieldCapeSpriteRenderer.bounds.extents.y + 1f,
                shieldCapeSpriteRenderer.transform.position.z);
            shieldCapeSpriteRenderer.transform.localScale = new Vector3(
                shieldCapeSpriteRenderer.transform.localScale.x * 1.2f,
                shieldCapeSpriteRenderer.transform.localScale.y,
                shieldCapeSpriteRenderer.transform.localScale.z);
            // Cape and icon fade in over 0.5 s and out over 0.3 s from 2 s; the icon also grows
            // from 0 and starts shrinking 0.2 s earlier, at 1.8 s.
            shieldCapeSpriteRenderer.color = new Color(1f, 1f, 1f, 0f);
            shieldCapeSpriteRenderer.DOColor(Color.white, shieldTime);
            shieldCapeSpriteRenderer.DOColor(new Color(1f, 1f, 1f, 0f), shieldFadeTime).SetDelay(shieldFadeDelay);

            var shieldIconSpriteRenderer = shieldIcon.GetComponent<SpriteRenderer>();
            shieldIconSpriteRenderer.color = new Color(1f, 1f, 1f, 0f);
            shieldIconSpriteRenderer.DOColor(Color.white, shieldTime);
            shieldIconSpriteRenderer.DOColor(new Color(1f, 1f, 1f, 0f), shieldFadeTime).SetDelay(shieldFadeDelay);
            shieldIconSpriteRenderer.transform.localPosition = lightningDest;
            shieldIconSpriteRenderer.transform.localScale = new Vector3(0f, 0f, 1f);
            shieldIconSpriteRenderer.transform.DOScale(Vector3.one, shieldTime);
            shieldIconSpriteRenderer.transform.DOScale(new Vector3(0f, 0f, 1f), shieldFadeTime).SetDelay(shieldFadeDelay - 0.2f);

            // Shield impact sits at the bolt target.
            var impactShield = AssetUtils.GetGameObject("Attack/LightningImpactShield");
            impactShield.transform.parent = island.transform;
            impactShield.transform.localPosition = lightningDest;

            MasterAudio.PlaySoundAndForget("attack_shield");

            // After 1.5 s one glory point spawns per gloryWon, within ±0.75 in x and up to 1 above
            // the target, drifting 0.2 to 0.7 s; the glory bar refreshes 1.5 s after each spawn,
            // and 0 spawns none.
            Utils.DelayedCall(transform, 1.5f, () => {
                for (var i = 0; i < gloryWon; ++i) {
                    var shieldGloryDelta = new Vector3(lightningDest.x + Mathf.Lerp(-0.75f, 0.75f, UnityEngine.Random.value),
						lightningDest.y + UnityEngine.Random.value);
                    SpawnGlory(primarySprite, shieldGloryDelta, Mathf.Lerp(0.2f, 0.7f, UnityEngine.Random.value));

					Utils.DelayedCall(transform, 1.5f, UIManager.Instance.UpdateGlory);
                }
            });

        } else {

            // On success every hit sprite gets ShaderChange 1 and no forced material before the
            // blink flips its gradient values.
            foreach (var sprite in spriteList) {
                var clipper = sprite.GetComponent<ClippingAndGradients>();
                clipper.ForceMaterial = null;
                clipper.ShaderChange = 1;
            }

            // Timeline: flash off at 0.1 s, then 12 blinks of 0.08 s (0.04 s per state), so the
            // explosion callback runs at 1.06 s; after it the flash stays off 0.3 s, returns at
            // 60% alpha for 0.1 s, then goes off.
            var blinkSequence = DOTween.Sequence();
            blinkSequence.AppendInterval(0.1f);
            blinkSequence.AppendCallback(() => whiteFlash.gameObject.SetActive(false));
            for (var i = 0; i < 12; ++i) {
                blinkSequence.AppendCallback(() => {
                    foreach (var sprite in spriteList) {
                        var clipper = sprite.GetComponent<ClippingAndGradients>();
                        clipper._MinGrad = 0f;
                        clipper._ShineSize = 1f;
                    }
                });
                blinkSequence.AppendInterval(0.04f);
                blinkSequence.AppendCallback(() => {
                    foreach (var sprite in spriteList) {
                        var clipper = sprite.GetComponent<ClippingAndGradients>();
                        clipper._MinGrad = 1f;
                        clipper._ShineSize = 0f;
                    }
                });
                blinkSequence.AppendInterval(0.04f);
            }
            
            // Uses the bolt target's summed x, but y sits 20% of the sprite's height below the
            // sprite origin, with no pivot term.
            var explosionDest = new Vector3(
                primarySprite.transform.localPosition.x + primarySprite.transform.parent.localPosition.x + primarySprite.transform.parent.parent.localPosition.x + beamOffset,
                primarySprite.transform.localPosition.y + primarySprite.transform.parent.localPosition.y + primarySprite.transform.parent.parent.localPosition.y -
                    0.2f * primarySprite.bounds.size.y
            );
            // Every explosion renderer gets Planet6 at order 100, regardless of the building's own
            // sorting; the object stays hidden until the blink ends.
            var explosionObj = AssetUtils.GetGameObject("Attack/LightningExplosion");
            explosionObj.transform.parent = island.transform;
            foreach (var renderer in explosionObj.GetComponentsInChildren<Renderer>()) {
                renderer.sortingLayerName = "Planet6";
                renderer.sortingOrder = 100;
            }
            explosionObj.transform.localPosition = explosionDest;
            explosionObj.SetActive(false);

            blinkSequence.AppendCallback(() => {
                glowingSprites.ForEach(g => Utils.Destroy(g));
                explosionObj.SetActive(true);
                Utils.Destroy(explosionObj, 5f);
                MasterAudio.PlaySoundAndForget("attack_building_hit");

                // Each glory point starts 0.5 to 1 s after the explosion, up to ±0.75 in x and 10%
                // of the sprite's height plus up to 1 above the explosion, drifting 1.5 to 2.5 s;
                // the bar updates 3 s after each start.
                for (var i = 0; i < gloryWon; ++i) {
                    Utils.DelayedCall(transform, Mathf.Lerp(0.5f, 1f, UnityEngine.Random.value), () => {
                        var shieldGloryDelta = new Vector3(
                                explosionDest.x + Mathf.Lerp(-0.75f, 0.75f, UnityEngine.Random.value),
                                explosionDest.y + 0.1f * primarySprite.bounds.size.y + 1f * UnityEngine.Random.value
                                );
                        SpawnGlory(primarySprite, shieldGloryDelta, Mathf.Lerp(1.5f, 2.5f, UnityEngine.Random.value));

                        Utils.DelayedCall(transform, 3f, UIManager.Instance.UpdateGlory);
                    });
                }

                // Every blinked sprite is hidden with its own Animator object, its first particle
                // system (inactive included) and its first BuildingAnimation.
                foreach (var sprite in spriteList) {
                    sprite.gameObject.SetActive(false);
                    var animator = sprite.GetComponent<Animator>();
                    if (animator != null) {
                        animator.gameObject.SetActive(false);
                    }
                    var particleSystem = sprite.GetComponentInChildren<ParticleSystem>(true);
                    if (particleSystem != null) {
						particleSystem.gameObject.SetActive(false);
                    }
                    var animation = sprite.GetComponentInChildren<BuildingAnimation>();
                    if (animation != null) {
                        animation.gameObject.SetActive(false);
                    }
                }

				// Same damaged swap as Init: a sibling with the _damaged sprite, matching
				// transform and sorting, and the original hidden so a later fromDamaged upgrade
				// can bring it back; this one is unnamed and copies no AdditionalParams.
				var buildingDamagedSprite = GetSprite(
                    string.Format("Sprites/{1}{2}", islandState.islandName, primarySprite.sprite.name, DamagedSpriteSuffix));
                var damagedObj = new GameObject();
                damagedObj.transform.parent = primarySprite.transform.parent;
                damagedObj.transform.localPosition = primarySprite.transform.localPosition;
                damagedObj.transform.localScale = primarySprite.transform.localScale;
                primarySprite.gameObject.SetActive(false);

                var damagedSpriteRenderer = damagedObj.AddComponent<SpriteRenderer>();
                damagedSpriteRenderer.sprite = buildingDamagedSprite;
                damagedSpriteRenderer.sortingLayerName = primarySprite.sortingLayerName;
                damagedSpriteRenderer.sortingOrder = primarySprite.sortingOrder;
                damagedObj.AddComponent<ClippingAndGradients>();

                // Smoke placement and sorting match Init's damaged smoke.
                var smoke = AssetUtils.GetGameObject("Island/SmokePS");
                smoke.gameObject.name = "SmokePS";
                smoke.transform.parent = damagedObj.transform;
                smoke.transform.localPosition = damagedObj.GetComponent<SpriteRenderer>().bounds.extents.y * Vector3.up / 2;
                foreach (var ps in smoke.GetComponentsInChildren<ParticleSystem>()) {
                    ps.GetComponent<Renderer>().sortingLayerName = damagedObj.GetComponent<Renderer>().sortingLayerName;
                    ps.GetComponent<Renderer>().sortingOrder = damagedObj.GetComponent<Renderer>().sortingOrder + 1;
                }
            });

            blinkSequence.AppendInterval(0.1f);
            blinkSequence.AppendCallback(() => whiteFlash.gameObject.SetActive(false));
            blinkSequence.AppendInterval(0.2f);
            blinkSequence.AppendCallback(() => {
                whiteFlashSprite.color = new Color(1, 1, 1, 0.6f * whiteFlashSpriteInitColor.a);
                whiteFlash.gameObject.SetActive(true);
            });
            blinkSequence.AppendInterval(0.1f);
            blinkSequence.AppendCallback(() => whiteFlash.gameObject.SetActive(false));
        }
    }

    /// <summary>
    /// Spawns one glory point in island space, lets it drift for tweenDelay seconds, then moves it
    /// into UI space and flies it to the glory counter. The world-camera-to-screen-to-UI-camera
    /// conversion keeps the point where it was on screen when it changes cameras.
    /// </summary>
    private void SpawnGlory(SpriteRenderer buildingSprite, Vector3 spawnPosition, float tweenDelay) {
        var gloryPoint = AssetUtils.GetGameObject("Attack/AttackGlory");
        foreach (var renderer in gloryPoint.GetComponentsInChildren<Renderer>())
        {
            renderer.sortingLayerName = buildingSprite.GetComponent<Renderer>().sortingLayerName;
            renderer.sortingOrder = buildingSprite.GetComponent<Renderer>().sortingOrder + 1;
        }
        gloryPoint.transform.parent = island.transform;
        gloryPoint.transform.localPosition = spawnPosition;
        // Relative drift of up to ±2 in x and ±1 in y, lasting tweenDelay, which is also the wait
        // before the handoff.
        gloryPoint.transform.DOMove(new Vector3(
            2f * Mathf.Lerp(-1f, 1f, UnityEngine.Random.value),
            Mathf.Lerp(-1f, 1f, UnityEngine.Random.value)
        ), tweenDelay).SetRelative().SetEase(Ease.OutSine);

        Utils.DelayedCall(transform, tweenDelay, () => {
            // Layer and every renderer switch to UI before the point is repositioned.
            gloryPoint.gameObject.layer = LayerMask.NameToLayer("UI");
            foreach (var renderer in gloryPoint.GetComponentsInChildren<Renderer>()) {
                renderer.sortingLayerName = "UI";
                renderer.sortingOrder = 1;
            }
            var screenPos = GameManager.Instance.worldCamera.WorldToScreenPoint(gloryPoint.transform.position);
            var uiPos = GameManager.Instance.uiCamera.ScreenToWorldPoint(screenPos);
            gloryPoint.transform.position = new Vector3(uiPos.x, uiPos.y, 0);
            // Reparented after its position is set; setting parent keeps world position, so the
            // converted spot holds.
            gloryPoint.transform.parent = GameObject.Find("GloryParticlesDestination").transform;
            MasterAudio.PlaySoundAndForget("glory_flying_to_bar");
            var gloryPos = UIManager.Instance.resourceBar.GetGloryPosition();

            // Particles stop 0.7 s into the 1 s flight, and the point is destroyed 0.5 s after it
            // lands.
            Utils.DelayedCall(transform, 0.7f, () => {
                foreach (var particleSystem in gloryPoint.GetComponentsInChildren<ParticleSystem>()) {
                    particleSystem.Stop();
                }
            });
            
            gloryPoint.transform.DOMove(gloryPos, 1f).SetEase(Ease.InOutSine).OnComplete(() => {
                Utils.Destroy(gloryPoint, 0.5f);
                MasterAudio.PlaySoundAndForget("glory_counter");
            });
        });
    }
    
    /// <summary>
    /// Replaces the zone's visible building with the stored level, or brings back the hidden
    /// original when fromDamaged, through effects timed from the call: beam at 0.2 s, beam slide at
    /// 0.6 s, sparkles and swish at 1.1 s, clip sweep at 1.15 s, cheer at 1.65 s, shines at 2.65 s
    /// and 4.65 s. It returns 4.65, the start of the second shine.
    /// </summary>
    public float UpgradeZone(ZoneType zoneToUpgrade, bool fromDamaged) {
        var initialDelay = 0.2f;

        // Progress markers: the last UpgradeZoneDebugStep written into errorDebugInfo, next to
        // these inputs, shows how far the method got.
        Singleton<ErrorHandler>.Instance.errorDebugInfo["zoneToUpgrade"] = zoneToUpgrade.ToString();
        Singleton<ErrorHandler>.Instance.errorDebugInfo["fromDamaged"] = fromDamaged.ToString();
        // The level comes from UserState.CurrentPlayer.currIsland, not islandState, and the prefab
        // loaded below uses it as the level to show.
        Singleton<ErrorHandler>.Instance.errorDebugInfo["newUpgradeLevel"] = UserState.CurrentPlayer.currIsland.UpgradeLevels[zoneToUpgrade].ToString();
        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 0;

        // An earlier upgrade still running is forced to its end: DOKill(true) completes the
        // container's and its children's tweens before killing them, and the sparkle sequence is
        // completed too.
        if (currUpgrade == null) {
            currUpgrade = new GameObject("currUpgrade");
        } else {
            foreach (Transform trans in currUpgrade.transform) {
                trans.DOKill(true);
            }
            currUpgrade.transform.DOKill(true);
            upgradeSparklesSequence.Kill(true);
        }

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 1;

        var upgradeOld = new List<SpriteRenderer>();
        var upgradeNew = new List<SpriteRenderer>();

        var UpgradeZoneBuildingLevel = UserState.CurrentPlayer.currIsland.UpgradeLevels [zoneToUpgrade];

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 2;

        // Zone transform the container and new building attach to.
        var zoneTransform = zones[zoneToUpgrade];
        
        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 3;

        // With no offset or scale on the container, its local space matches the zone's, so local
        // positions need no conversion.
        currUpgrade.transform.parent = zoneTransform;
        currUpgrade.transform.localPosition = Vector3.zero;
        currUpgrade.transform.localScale = Vector3.one;

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 4;

        SpriteRenderer oldBuilding = null;
        // The old building is the first child with an active SpriteRenderer; if none matches,
        // oldBuilding keeps what the last child returned.
        foreach (Transform t in zoneTransform) {
            oldBuilding = t.GetComponent<SpriteRenderer>();
            if (oldBuilding != null && oldBuilding.gameObject.activeSelf) {
                break;
            }
        }

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 5;
        
        GameObject oldBuildingGO = null;
        if (oldBuilding != null) {
            oldBuildingGO = oldBuilding.gameObject;
            // Moving the old building into the container takes it out of the zone's children, so
            // the searches below see only the rest; its sprites, inactive included, go to
            // upgradeOld.
            oldBuildingGO.transform.parent = currUpgrade.transform;
            foreach (var sprite in oldBuildingGO.GetComponentsInChildren<SpriteRenderer>(true)) {
                upgradeOld.Add(sprite);
            }
        }

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 6;
        
        GameObject buildingObj = null;
        if (fromDamaged) {

            Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 7;

            // With fromDamaged the old building is the visible _damaged copy, and the new one is
            // the first inactive child, the original that Init or AttackZone hid.
            foreach (Transform t in zoneTransform) {
                if (!t.gameObject.activeSelf) {
                    buildingObj = t.gameObject;
                    break;
                }
            }
            // Smoke is destroyed immediately, before the damaged copy is clipped away.
            var damageSmoke = oldBuildingGO.transform.Find("SmokePS");
            if (damageSmoke != null)
                UnityEngine.Object.DestroyImmediate(damageSmoke.gameObject);
        } else {
            Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 8;
            // Otherwise the level prefab is loaded with colliders off and kept inactive until its
            // sprites are set to start clipped.
            buildingObj = GetObject(string.Format("Zones/{0}/lvl{1}", zoneTransform.name, UpgradeZoneBuildingLevel));
            foreach (var collider in buildingObj.GetComponentsInChildren<Collider2D>(true)) {
                collider.enabled = false;
            }
            buildingObj.SetActive (false);
            var localPos = buildingObj.transform.localPosition;
            var localScale = buildingObj.transform.localScale;
            buildingObj.transform.parent = zoneTransform;
            buildingObj.transform.localPosition = localPos;
            buildingObj.transform.localScale = localScale;
        }

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 9;

        // First sprite of the new building, inactive included; its position and size place the
        // beam, swish and sparkles.
        var spr = buildingObj.GetComponentInChildren<SpriteRenderer>(true);

        // Each new sprite starts fully clipped (_ClipUp 1, the value the sweep writes below a
        // sprite) with both gradients at 0, and joins upgradeNew.
        foreach (var sprRend in buildingObj.GetComponentsInChildren<SpriteRenderer>(true)) {

            var clip = sprRend.GetComponent<ClippingAndGradients>();
            if (clip == null) {
                clip = sprRend.gameObject.AddComponent<ClippingAndGradients>();
            }

            clip._ClipUp = 1f;
            clip._MaxGrad = 0f;
            clip._MinGrad = 0f;

            upgradeNew.Add(sprRend);
        }

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 10;

        Utils.SetActiveRecursively(buildingObj, true);


        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 11;

        var beamOffset = 0f;
        var ap = buildingObj.GetComponent<AdditionalParams> ();
        if (ap != null) {
            beamOffset = ap.BeamOffsetX;
        }

        // Without an old building the beam starts at the new one's offset, so it does not slide
        // sideways.
        var oldBeamOffset = 0f;
        if (oldBuildingGO == null) {
            oldBeamOffset = beamOffset;
        } else {
            var oldAP = oldBuildingGO.GetComponent<AdditionalParams> ();
            if (oldAP != null) {
                oldBeamOffset = oldAP.BeamOffsetX;
            }
        }

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 12;

        // The old building's particles are hidden after 2 s and its animation after 1 s, while it
        // whitens and clips away.
        if (oldBuilding)
        {
            var duration = 2f;
            Utils.DelayedCall (transform, duration, () => {
                foreach(var particleSystem in oldBuilding.GetComponentsInChildren<ParticleSystem>(true))
                    particleSystem.gameObject.SetActive (false);
            });

            var oldBuildingAnimation = oldBuilding.GetComponentInChildren<BuildingAnimation>(true);
            if (oldBuildingAnimation != null)
            {
                Utils.DelayedCall (transform, 1f, () => {
                    oldBuildingAnimation.gameObject.SetActive (false);
                });
            }
        }

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 13;

        // The new building's particles and animation are held off for 1.5 s and 2 s, after the
        // reveal begins.
        var newPS = spr.GetComponentInChildren<ParticleSystem>(true);
        if (newPS != null)
        {
            newPS.gameObject.SetActive (false);
            Utils.DelayedCall (transform, 1.5f, () => {
                newPS.gameObject.SetActive (true);
            });
        }

        var newBuildingAnimation = spr.GetComponentInChildren<BuildingAnimation>(true);
        if (newBuildingAnimation != null)
        {
            newBuildingAnimation.gameObject.SetActive (false);
            Utils.DelayedCall (transform, 2f, () => {
                newBuildingAnimation.gameObject.SetActive (true);
            });
        }

        // Bottom of the new sprite in zone space: a sprite at y 1 with a 50 px pivot at 100 ppu
        // has its bottom at 0.5.
        var buildingBottom = spr.transform.localPosition.y - spr.sprite.pivot.y / spr.sprite.pixelsPerUnit;
        var buildingHeight = spr.bounds.size.y;
        var buildingWidth = spr.bounds.size.x;

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 14;

        // Beam is parented to the container, keeps its prefab scale, takes the building's sorting
        // layer and stays hidden until the 0.2 s step.
        var beamObj = AssetUtils.GetGameObject("Island/Upgrade/Beam");
        var upgradeBeam = beamObj.GetComponent<SlicedMesh>();
        var upgradeBeamScale = upgradeBeam.transform.localScale;
        upgradeBeam.transform.parent = currUpgrade.transform;
        upgradeBeam.transform.localScale = upgradeBeamScale;
        upgradeBeam.GetComponent<Renderer>().sortingLayerName = spr.GetComponent<Renderer>().sortingLayerName;

        var beamMinWidth = 1.3f;
        // Beam widens from 1.3 to one plus half the building width, so a building 3 wide ends at
        // 2.5.
        var beamMaxWidth = 1f + spr.bounds.extents.x;
        upgradeBeam.Width = beamMinWidth;

        // Beam slides from the old building's x plus its offset to the new one's.
        var beamEndX = spr.transform.localPosition.x + beamOffset;
        float beamStartX;
        if (oldBuilding)
            beamStartX = oldBuilding.transform.localPosition.x + oldBeamOffset;
        else
            beamStartX = beamEndX;

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 15;

        // Centered half the beam height above the building bottom, so its lower edge rests there.
        upgradeBeam.transform.localPosition = new Vector3(beamStartX, buildingBottom + 0.5f * upgradeBeam.Height);
        beamObj.SetActive(false);

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 16;

        var swishObj = AssetUtils.GetGameObject("Island/Upgrade/SwishAnimation");
        var upgradeSwish = swishObj.GetComponent<Animator>();
        var swishWidthExtend = upgradeSwish.GetComponent<SpriteRenderer>().sprite.bounds.extents.x;
        var swishHeightExtend = upgradeSwish.GetComponent<SpriteRenderer>().sprite.bounds.extents.y;
        upgradeSwish.transform.parent = currUpgrade.transform;
        upgradeSwish.GetComponent<Renderer>().sortingLayerName = spr.GetComponent<Renderer>().sortingLayerName;
        upgradeSwish.GetComponent<Renderer>().sortingOrder = spr.GetComponent<Renderer>().sortingOrder + 1;
        // Scaled so the swish spans 75% of the building width: width 4 and a half-width of 1 give
        // scale 1.5 and a 3-unit swish, set 20% up the building plus its own scaled half-height.
        upgradeSwish.transform.localScale = 0.75f * buildingWidth / (2 * swishWidthExtend) * Vector3.one;
        upgradeSwish.transform.localPosition = new Vector3(spr.transform.localPosition.x + beamOffset,
            buildingBottom + 0.2f * buildingHeight + swishHeightExtend * upgradeSwish.transform.localScale.y);
        
        upgradeSwish.gameObject.SetActive(false);

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 17;

        var sparkles = new List<SpriteRenderer>();
        var sparkleSprite = AssetUtils.GetSprite("Island/Upgrade/Sprites/GG_VFX_creation_sparkle");
        // Bound is ceil(1.5 × width + (-1 or 0)) clamped to 4..10, since integer Random.Range
        // excludes its max, and it is redrawn on each check; width 3 yields 4 or 5 sparkles, width
        // 8 yields 10.
        for (var i = 0; i < Mathf.Clamp(Mathf.CeilToInt(1.5f * buildingWidth +
            UnityEngine.Random.Range(-1, 1)), 4, 10); ++i) {
			GameObject sparkleObj = new GameObject ("sparkle");
			SpriteRenderer sparkle = sparkleObj.AddComponent<SpriteRenderer>();
			sparkle.sprite = sparkleSprite;
			sparkleObj.transform.parent = currUpgrade.transform;
            // This scale is overwritten when the sparkles start.
            sparkleObj.gameObject.transform.localScale = new Vector3(2, 2);
            sparkleObj.GetComponent<Renderer>().sortingLayerName = spr.GetComponent<Renderer>().sortingLayerName;
            sparkleObj.GetComponent<Renderer>().sortingOrder = spr.GetComponent<Renderer>().sortingOrder + 1;
            sparkleObj.SetActive(false);
            sparkles.Add(sparkle);
        }
        worshipper.WaveWhenIdle = false;

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 18;

        var time = initialDelay;
        // At 0.2 s: sound and beam on, old sprites whiten toward progress 0.5 over 1 s, and new
        // sprites come out of white over 1.8 s after another 1 s; the end of that second tween
        // destroys the old building.
        Utils.DelayedCall(currUpgrade.transform, time, () => {

            Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 19;

            MasterAudio.PlaySoundAndForget("building_upgrade");
            beamObj.SetActive(true);
            if (oldBuilding != null) {
                var updateUpgradeToWhiteGradientProgress = 0f;
                // OnKill also fires when a finished tween is auto-killed, so the final gradient
                // state is written whether the tween ends or is cut short.
                DOTween.To(() => updateUpgradeToWhiteGradientProgress, x => updateUpgradeToWhiteGradientProgress = x, 0.5f, 1f).SetEase(Ease.InQuad).OnUpdate(() => {
                    UpdateUpgradeWhiteGradient(upgradeOld, true, updateUpgradeToWhiteGradientProgress);
                }).OnKill(() => {
                    UpdateUpgradeWhiteGradient(upgradeOld, true, 0.5f);  
                });
            }

            var updateUpgradeFromWhiteGradientProgress = 0f;
            DOTween.To(() => updateUpgradeFromWhiteGradientProgress, x => updateUpgradeFromWhiteGradientProgress = x, 1.5f, 1.8f).SetEase(Ease.OutQuad).SetDelay(1f).OnUpdate(() => {
                UpdateUpgradeWhiteGradient(upgradeNew, false, updateUpgradeFromWhiteGradientProgress);
            }).OnKill(() => {
                UpdateUpgradeWhiteGradient(upgradeNew, false, 1.5f);
                if (oldBuildingGO != null) {
                    Utils.Destroy(oldBuildingGO);
                }
            });  
            return;
        });

        // From 0.6 s the beam widens and slides over 0.8 s, then is destroyed.
        time += 0.4f;
        var tweenProgress = 0f;
        DOTween.To(() => tweenProgress, x => tweenProgress = x, 1f, 0.8f).SetEase(Ease.InCubic).SetDelay (time).OnUpdate(() => {
            var w = Mathf.Lerp(beamMinWidth, beamMaxWidth, tweenProgress);
            upgradeBeam.Width = w;
            var beamX = Mathf.Lerp(beamStartX, beamEndX, tweenProgress);
            upgradeBeam.transform.localPosition = new Vector3(beamX, upgradeBeam.transform.localPosition.y);
        }).OnComplete(() => {
            Utils.Destroy(upgradeBeam.gameObject);
        });
        time += 0.5f;


        Utils.DelayedCall(currUpgrade.transform, time, () => {

            Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 20;

            // Sparkles spread over the middle half of the width: width 4 with 4 sparkles puts them
            // at -0.75, -0.25, 0.25 and 0.75 around the beam end; they start in the lower quarter
            // and rise to half height plus 0.5.
            for (var i = 0; i < sparkles.Count; ++i) {
                var sparkle = sparkles[i];
                sparkle.gameObject.SetActive(true);
                sparkle.color = new Color(1, 1, 1, 0);
                var sparkleX = beamEndX - 0.25f * buildingWidth + (i + 0.5f) * buildingWidth * 0.5f / sparkles.Count;
                var sparkleY = buildingBottom + UnityEngine.Random.Range(0, 0.5f) * buildingHeight * 0.5f;
                sparkle.transform.localPosition = new Vector3(sparkleX,
                    sparkleY);
                // Random sign and size per axis; the x scale then yo-yos to its mirror forever.
                var sparklesScaleX = (UnityEngine.Random.value < 0.5f ? 1 : -1) * UnityEngine.Random.Range(0.5f, 0.9f);
                sparkle.transform.localScale = new Vector3(sparklesScaleX,
                    (UnityEngine.Random.value < 0.5f ? 1 : -1) * UnityEngine.Random.Range(0.5f, 0.9f));
                var sparkleTweenDuration = UnityEngine.Random.Range(1f, 4f);
                var sparkleTweenDelay = UnityEngine.Random.Range(0f, 1f);
                sparkle.transform.DOLocalMoveY(buildingBottom + buildingHeight * 0.5f + 0.5f, sparkleTweenDuration).SetEase(Ease.Linear)
                    .SetDelay(sparkleTweenDelay);
                var sparkleScaleXDuration = UnityEngine.Random.Range(0.5f, 1.2f);
                sparkle.transform.DOScaleX(-1 * sparklesScaleX, sparkleScaleXDuration).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
                var sparkleTime = 0f;
                upgradeSparklesSequence = DOTween.Sequence();
                upgradeSparklesSequence.AppendInterval(sparkleTweenDelay);
				// Alternates a 0.3 s flash to white with a 0.5 to 1 s fade to a random alpha; the
				// segment passing duration - 0.3 is shortened and fades to 0. Duration 2: 0.3 +
				// 0.8 reaches 1.1, then 1.4 + 0.9 = 2.3 passes 1.7, so the last fade is 0.9 - 0.4
				// = 0.5, ending at 1.9.
				while (sparkleTime < sparkleTweenDuration) {
	                upgradeSparklesSequence.Append(sparkle.DOColor(Color.white, 0.3f).SetEase(Ease.InExpo));
					sparkleTime += 0.3f;
					var nextDuration = UnityEngine.Random.Range(0.5f, 1f);
					var nextAlpha = UnityEngine.Random.Range(0.3f, 0.7f);
					sparkleTime += nextDuration;
					if(sparkleTime > sparkleTweenDuration - 0.3f){
						nextDuration -= sparkleTime - sparkleTweenDuration + 0.1f;
						nextAlpha = 0f;
					}
	                upgradeSparklesSequence.Append(sparkle.DOColor(new Color(1, 1, 1, nextAlpha), nextDuration).SetEase(Ease.Linear));
				}
                // Each sparkle is destroyed 0.5 s after its sequence ends.
                upgradeSparklesSequence.OnComplete(() => {
                    Utils.DelayedCall(transform, 0.5f, () => {
                        if (sparkle.gameObject)
                            Utils.Destroy(sparkle.gameObject);
                    });
                });
                upgradeSparklesSequence.Play();
            }
        });

        // Swish plays at 1.1 s and is removed 1 s later.
        Utils.DelayedCall(currUpgrade.transform, time, () => {

            Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 21;

            upgradeSwish.gameObject.SetActive(true);
            upgradeSwish.Play("Swish");
            Utils.Destroy(upgradeSwish.gameObject, 1f);
        });
        time += 0.05f;
        var upgradeClippingProgress = 0f;
        // From 1.15 s a 0.3 s sweep reveals new sprites and hides old ones bottom-up.
        DOTween.To(() => upgradeClippingProgress, x => upgradeClippingProgress = x, 1f, 0.3f).SetEase(Ease.Linear).SetDelay(time).OnUpdate(() => {
            UpdateUpgradeClipping(upgradeOld, upgradeNew, upgradeClippingProgress);
        }).OnKill(() => {
            UpdateUpgradeClipping(upgradeOld, upgradeNew, 1f);
        });
        time += 0.5f;

        // At 1.65 s the worshipper cheers, turning sad 3 s later if the current island still has
        // damaged zones.
        Utils.DelayedCall(transform, time, () => {
            Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 22;
            worshipper.HappyLong();
            if (UserState.CurrentPlayer.currIsland.DamagedZones.Count > 0) {
                Utils.DelayedCall(transform, 3f, worshipper.Sad);
            }
        });
        // Shine length follows the new building's height: 0.15 s per unit, at least 0.3 s, so 4
        // units take 0.6 s; the second shine uses 0.25 s per unit, at least 0.5 s.
        var upgradeHeights = GetMinMaxHeight(upgradeNew);
        var upgradeMinY = upgradeHeights[0];
        var upgradeMaxY = upgradeHeights[1];
        var upgradeHeight = upgradeMaxY - upgradeMinY;
        time += 1f;
        var updateUpgradeShineProgress = 0f;
        DOTween.To(() => updateUpgradeShineProgress, x => updateUpgradeShineProgress = x, 1f, Mathf.Max(upgradeHeight * 0.15f, 0.3f)).SetEase(Ease.InQuad).SetDelay(time)
            .OnUpdate(() => {
                UpdateUpgradeShine(upgradeNew, updateUpgradeShineProgress);
            }).OnKill(() => {
                UpdateUpgradeShine(upgradeNew, 1f);
            });
        time += 0.5f;
        time += 1.5f;

        var updateUpgradeSecondShineProgress = 0f;
        DOTween.To(() => updateUpgradeSecondShineProgress, x => updateUpgradeSecondShineProgress = x, 1f, Mathf.Max(upgradeHeight * 0.25f, 0.5f)).SetEase(Ease.InQuad).SetDelay(time)
            .OnUpdate(() => {
                UpdateUpgradeShine(upgradeNew, updateUpgradeSecondShineProgress);
            }).OnKill(() => {
                UpdateUpgradeShine(upgradeNew, 1f);
            });

        Singleton<ErrorHandler>.Instance.errorDebugInfo["UpgradeZoneDebugStep"] = 23;

        return time;
    }

    /// <summary>
    /// Returns {lowest bottom, highest top} in world y over non-null sprites; bottom is position
    /// minus the pivot scaled by lossy scale, top adds the bounds height. An empty or all-null list
    /// returns {float.MaxValue, float.MinValue}.
    /// </summary>
    private float[] GetMinMaxHeight(List<SpriteRenderer> spriteRenderers) {
        var minY = float.MaxValue;
        var maxY = float.MinValue;
        foreach (var sprite in spriteRenderers) {
            if (sprite == null)
                continue;
            minY = Mathf.Min(minY, sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y);
            maxY = Mathf.Max(maxY, sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y + sprite.bounds.size.y);
        }
        return new []{minY, maxY};
    }

    /// <summary>
    /// Places a white band on each sprite from two heights across the group. Toward white, the
    /// lower edge climbs from bottom to mid-height as progress runs 0 to 0.5 while the upper edge
    /// sits at 80 to 90%; away from white, progress 0 to 1.5 lowers both, with Mathf.Lerp clamping
    /// so the lower edge rests at the bottom past 1 and the upper stays at the top below 0.5.
    /// </summary>
    private void UpdateUpgradeWhiteGradient(List<SpriteRenderer> upgrade, bool isToWhite, float progress) {
        var heights = GetMinMaxHeight(upgrade);
        var upgradeMinY = heights[0];
        var upgradeMaxY = heights[1];
        var lowerProgress = Mathf.Lerp(upgradeMinY, upgradeMaxY, isToWhite ? progress : 1 - progress);
        var upperProgress = Mathf.Lerp(upgradeMinY, upgradeMaxY, isToWhite ? 0.8f + 0.2f * progress : 1.5f - progress);
        foreach (var sprite in upgrade) {
            if (sprite == null)
                continue;
            var clip = sprite.GetComponent<ClippingAndGradients>();
            var spriteMinY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y;
            var spriteMaxY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y + sprite.bounds.size.y;
            // Each edge becomes a 0..1 value measured down from the sprite's top, 1 below the
            // sprite and 0 above it. Range 0..2 at progress 0.25 toward white gives edges 0.5 and
            // 1.7, so a sprite spanning 0..2 gets _MaxGrad 0.75 and _MinGrad 0.15.
            if (lowerProgress < spriteMinY) {
                clip._MaxGrad = 1f;
            } else if (lowerProgress > spriteMaxY) {
                clip._MaxGrad = 0f;
            } else {
                clip._MaxGrad = (spriteMaxY - lowerProgress) / (spriteMaxY - spriteMinY);
            }
            if (upperProgress < spriteMinY) {
                clip._MinGrad = 1f;
            } else if (upperProgress > spriteMaxY) {
                clip._MinGrad = 0f;
            } else {
                clip._MinGrad = (spriteMaxY - upperProgress) / (spriteMaxY - spriteMinY);
            }
        }
    }

    /// <summary>
    /// One sweep line over the combined height of old and new sprites: new sprites' _ClipUp falls
    /// from 1 to 0 as it passes, old sprites' _ClipDown rises from 0 to 1. Range 0..4 at progress
    /// 0.5 puts the line at 2, giving 0.5 on a new sprite spanning 1..3 and 0.5 on an old one
    /// spanning 0..4.
    /// </summary>
    private void UpdateUpgradeClipping(List<SpriteRenderer> upgradeOld, List<SpriteRenderer> upgradeNew, float progress) {
        var heights = GetMinMaxHeight(upgradeOld);
        var upgradeMinY = heights[0];
        var upgradeMaxY = heights[1];
        heights = GetMinMaxHeight(upgradeNew);
        upgradeMinY = Mathf.Min(upgradeMinY, heights[0]);
        upgradeMaxY = Mathf.Max(upgradeMaxY, heights[1]);
        var nextProgress = Mathf.Lerp(upgradeMinY, upgradeMaxY, progress);
        foreach (var sprite in upgradeNew) {
            if (sprite == null)
                continue;
            var clip = sprite.GetComponent<ClippingAndGradients>();
            var spriteMinY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y;
            var spriteMaxY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y + sprite.bounds.size.y;
            if (nextProgress > spriteMaxY) {
                clip._ClipUp = 0;
            } else if (nextProgress < spriteMinY) {
                clip._ClipUp = 1;
            } else {
                clip._ClipUp = (spriteMaxY - nextProgress) / (spriteMaxY - spriteMinY);
            }
        }
        foreach (var sprite in upgradeOld) {
            if (sprite == null)
                continue;
            var clip = sprite.GetComponent<ClippingAndGradients>();
            var spriteMinY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y;
            var spriteMaxY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y + sprite.bounds.size.y;
            if (nextProgress < spriteMinY) {
                clip._ClipDown = 0;
            } else if (nextProgress > spriteMaxY) {
                clip._ClipDown = 1;
            } else {
                clip._ClipDown = (nextProgress - spriteMinY) / (spriteMaxY - spriteMinY);
            }
        }
    }

    /// <summary>
    /// Moves a shine band up the group; a sprite shows it only while the band is within it, and
    /// progress exactly 1, as in the OnKill calls, clears every sprite.
    /// </summary>
    private void UpdateUpgradeShine(List<SpriteRenderer> upgrade, float progress) {
        var heights = GetMinMaxHeight(upgrade);
        var upgradeMinY = heights[0];
        var upgradeMaxY = heights[1];
        var currentProgress = Mathf.Lerp(upgradeMinY, upgradeMaxY, progress);
        foreach (var sprite in upgrade) {
            if (sprite == null)
                continue;
            var clip = sprite.GetComponent<ClippingAndGradients>();
            var spriteMinY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y;
            var spriteMaxY = sprite.transform.position.y - sprite.sprite.pivot.y / sprite.sprite.pixelsPerUnit * sprite.transform.lossyScale.y + sprite.bounds.size.y;
            if (currentProgress > spriteMaxY || currentProgress < spriteMinY || progress == 1) {
                clip._ShineSize = 0;
            } else {
                // Band size is min(25% of group height, 0.3) world units as a fraction of texture
                // height: a group 2 tall gives 0.3, which at 100 ppu on a 200 px texture is 0.15;
                // _ShinePos is the band's fraction up the sprite.
                clip._ShineSize = Mathf.Min((upgradeMaxY - upgradeMinY) * 0.25f, 0.3f) *  sprite.sprite.pixelsPerUnit / sprite.sprite.textureRect.height;
                clip._ShinePos = (currentProgress - spriteMinY) / (spriteMaxY - spriteMinY);
            }
        }
    }

    /// <summary>
    /// Hides an active building after 1 s; an already inactive one is left as is.
    /// </summary>
    protected void RemoveBuildingUpgrade(GameObject building) {
        if (!building.activeSelf) {
            return;
        }
        Utils.DelayedCall(transform, 1f, () => {
            building.SetActive(false);
        });
    }
    
    /// <summary>
    /// Moves every island sprite to Planet0 and keeps layer order by adding offset plus ten per
    /// layer digit: Planet3 at order 5 with offset 100 becomes Planet0 at 135. Stacking holds only
    /// while a layer's own orders span less than 10, and the flat flag makes repeat calls do
    /// nothing.
    /// </summary>
    public void FlattenLayers(int offset) {
        if (!flat) {
            foreach (var sprite in island.GetComponentsInChildren<SpriteRenderer>(true)) {
                var ren = sprite.GetComponent<Renderer>();
                for (var i = 0; i < 10; ++i) {
                    if (ren.sortingLayerName == string.Format("Planet{0}", i)) {
                        ren.sortingLayerName = "Planet0";
                        ren.sortingOrder += offset + i * 10;
                    }
                }
            }
            flat = true;
        }
    }

    /// <summary>
    /// Crossfades from BaseDark to a newly loaded lit base over 1 s while the lock shrinks and
    /// fades; it works on the BaseDark and lock that Init made for a locked island.
    /// </summary>
    public void UnlockIsland() {
        var baseObj = GetObject("Base");
        baseObj.name = baseObj.name.Replace("(Clone)", string.Empty);
        var localPos = baseObj.transform.localPosition;
        var localScale = baseObj.transform.localScale;
        baseObj.transform.parent = island.transform;
        baseObj.transform.localPosition = localPos;
        baseObj.transform.localScale = localScale;
        baseObj.SetActive(true);
        var newBase = baseObj.GetComponent<SpriteRenderer>();
        var oldBase = transform.Find("Island/BaseDark").GetComponent<SpriteRenderer>();
        newBase.gameObject.SetActive(true);
        newBase.color = new Color(1f, 1f, 1f, 0f);
        oldBase.DOColor(new Color(1f, 1f, 1f, 0f), 1f);
        newBase.DOColor(Color.white, 1f);
        // Lock shrinks over 1 s with an overshoot and fades from 0.3 s over 0.7 s.
        lockObj.transform.DOScale(0f, 1f).SetEase(Ease.InBack);
        lockObj.GetComponent<SpriteRenderer>().DOColor(new Color(1f, 1f, 1f, 0f), 0.7f).SetDelay(0.3f);
        isLocked = false;
    }
    
    /// <summary>
    /// Shows the worshipper and drops it from 15 units above in 0.5 s, squashing to 80% height and
    /// 120% width over 0.4 s, then springing back to its own scale over 0.5 s.
    /// </summary>
    public void UnlockWorshipper() {
        worshipper.gameObject.SetActive(true);
        var localPos = worshipper.transform.localPosition;
        worshipper.transform.localPosition += 15 * Vector3.up;
        var localScale = worshipper.transform.localScale;
        worshipper.transform.DOLocalMove(localPos, 0.5f).SetEase(Ease.OutBack, 0.8f, 1f);
        worshipper.transform.DOScaleY(0.8f * localScale.y, 0.4f).SetEase(Ease.InOutCubic);
        worshipper.transform.DOScaleX(1.2f * localScale.x, 0.4f).SetEase(Ease.InOutCubic);
        worshipper.transform.DOScale(localScale, 0.5f).SetDelay(0.4f).SetEase(Ease.OutBack);
    }

	/// <summary>
	/// Loads the upgraded worshipper hidden beside the current one, both under stripped names, so
	/// UpgradeWorshipper can find them by path; it must run first.
	/// </summary>
	public void PrepareWorshipperUpgrade() {
		var worshipperOld = transform.Find("Island/Worshipper").gameObject;
		var worshipperObj = GetObject("WorshipperUpgrade");
		worshipperObj.name =  worshipperObj.name.Replace ("(Clone)", string.Empty);
		var localPos = worshipperObj.transform.localPosition;
		var localScale = worshipperObj.transform.localScale;

		worshipperObj.transform.parent = island.transform;
		worshipperObj.transform.localPosition = localPos;
		worshipperObj.transform.localScale = localScale;

		worshipperOld.SetActive (true);
		worshipperObj.SetActive (false);
	}
	
    /// <summary>
    /// At 1.4 s the old worshipper shrinks to half in 0.1 s; at 1.5 s the new one takes its place
    /// and size, grows back, becomes the tracked worshipper and the beams stop; Upgraded runs on it
    /// at 3 s and the beams are destroyed at 5 s.
    /// </summary>
    public void UpgradeWorshipper() {
		var worshipperOld = transform.Find("Island/Worshipper").gameObject;
		var worshipperNew = transform.Find("Island/WorshipperUpgrade").gameObject;
        var worshipperScale = worshipperOld.transform.localScale;
        var upgradeBeams = AssetUtils.GetGameObject("Island/WorshipperUpgradeBeams");
        upgradeBeams.transform.parent = transform;

		upgradeBeams.transform.position = worshipperOld.transform.position + Vector3.up;
		worshipperOld.transform.DOScale(0.5f * worshipperScale, 0.1f).SetEase(Ease.InSine).SetDelay(1.4f);
        Utils.Destroy(upgradeBeams, 5f);
        
		Utils.DelayedCall(transform, 1.5f, () => {
			worshipperNew.SetActive(true);
			worshipperOld.gameObject.SetActive(false);
			worshipperNew.transform.position = worshipperOld.transform.position;
			worshipperNew.transform.localScale = worshipperOld.transform.localScale;

			worshipperNew.transform.DOScale(worshipperScale, 0.1f).SetEase(Ease.OutSine);
			worshipper = worshipperNew.GetComponent<Worshipper>();
			upgradeBeams.GetComponent<ParticleSystem>().Stop();
        });
        Utils.DelayedCall(transform, 3f, () => {
            worshipper.Upgraded();
        });
    }

    /// <summary>
    /// Wobbles the lock ±5 degrees four times at 0.07 s each and settles in 0.1 s, 0.38 s in all,
    /// with a sound; does nothing without a lock.
    /// </summary>
    public void ShakeLock() {
        if (lockObj == null) {
            return;
        }
        MasterAudio.PlaySoundAndForget("not_enough_gold");
        var seq = DOTween.Sequence();
        seq = seq.Append(lockObj.transform.DOLocalRotate(-5 * Vector3.forward, 0.07f));
        seq = seq.Append(lockObj.transform.DOLocalRotate(5 * Vector3.forward, 0.07f));
        seq = seq.Append(lockObj.transform.DOLocalRotate(-5 * Vector3.forward, 0.07f));
        seq = seq.Append(lockObj.transform.DOLocalRotate(5 * Vector3.forward, 0.07f));
        seq = seq.Append(lockObj.transform.DOLocalRotate(Vector3.zero, 0.1f));
    }

}
