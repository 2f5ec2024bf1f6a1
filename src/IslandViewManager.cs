/*
 * Drives the island screen. It binds an island GameObject and its IslandManager, owns the island
 * shop panel, and handles buying zone upgrades. InitiateZoneUpgrade deducts gold, locks UI
 * interaction, records the pending zone, cost and damage state, and decides whether a rate-us or
 * like-us popup is due. It then asks NetworkManager to perform the upgrade.
 * OnInitiateZoneUpgradeCompleted reads those fields back to report the result, play the upgrade,
 * show completion or a popup, and unlock the UI. Init must run before the other methods use the
 * island or the shop.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine.Events;

public class IslandViewManager : MonoBehaviour {

    public delegate void TutorialCompleted();

    [SerializeField]
    private GameObject m_island;
    private IslandShop m_islandShop;

    public bool FullyUpgraded;
    public bool ZoneVisualUpgradeInProgress;

    public IslandManager IslandManager { get; set; }
    /// <summary>
    /// These are set by InitiateZoneUpgrade and read later by the network callback.
    /// m_upgradeButtonClicked blocks a second purchase until that callback clears it.
    /// </summary>
    private int m_lastUpgradeCost;
    private ZoneType? m_pendingUpgradeZone;
    private bool m_pendingUpgradeZoneDamaged;
    private bool m_upgradeButtonClicked;

    /// <summary>
    /// Computed when the purchase is made and acted on in the network callback.
    /// </summary>
    private bool m_showRateUsPopup;
    private bool m_showLikeUsPopup;

    public void Dismiss()
    {
        HideIslandShop();
    }


    public void Init(UserState userState, bool hasWorshipper, GameObject island) {

        this.m_island = island;
        this.IslandManager = m_island.GetComponent<IslandManager>();

        ZoneVisualUpgradeInProgress = false;

        // The shop object is created only once and is reused by later Init calls.
        if (this.m_islandShop == null) {
            this.m_islandShop = AssetUtils.GetGameObject("UI/IslandShop/IslandShop").GetComponent<IslandShop>();
        }

        this.m_islandShop.Init(this.IslandManager.islandState.islandName);

        // It stays hidden until Show or ShowIslandShop displays it.
        this.m_islandShop.gameObject.SetActive(false);
    }

    public void InitiateZoneUpgrade(ZoneType zoneToUpgrade) {

        Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_buildings_count);

        int zoneUpgradeCost = UserState.CurrentPlayer.currIsland.GetUpgradeCost(zoneToUpgrade);
        m_lastUpgradeCost = zoneUpgradeCost;
        // Captured here because the callback reads these fields rather than the island state.
        m_pendingUpgradeZone = zoneToUpgrade;
        m_pendingUpgradeZoneDamaged = UserState.CurrentPlayer.currIsland.DamagedZones.Contains(zoneToUpgrade);
		

        // If gold is short or a request is already pending, no purchase is made.
        if (UserState.CurrentPlayer.goldBalance >= zoneUpgradeCost  && !m_upgradeButtonClicked) {
            UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.IslandZoneUpgrade);

            // Gold is deducted locally before the server answers.
            UserState.CurrentPlayer.goldBalance -= zoneUpgradeCost;
            m_upgradeButtonClicked = true;
            // Example: with thresholds [5, 20], RatePopupState 0 and 4 buildings purchased, 4 + 1
            // >= 5 holds, so the rate popup is due. Once the state reaches 2, the Count check
            // prevents indexing past the list. A LikePopupState of -1 turns the like popup off.
            m_showRateUsPopup = !UserState.CurrentPlayer.neverShowRatePopup &&
                                UserState.CurrentPlayer.RatePopupState < GameConfig.Instance.rateUsPopupBuildingsPurchased.Count &&
                                UserState.CurrentPlayer.buildingsPurchased + 1 >= GameConfig.Instance.rateUsPopupBuildingsPurchased[UserState.CurrentPlayer.RatePopupState];

            m_showLikeUsPopup = UserState.CurrentPlayer.LikePopupState > -1 &&
                                UserState.CurrentPlayer.LikePopupState < GameConfig.Instance.likeUsPopupBuildingsPurchased.Count &&
                                UserState.CurrentPlayer.buildingsPurchased + 1 >= GameConfig.Instance.likeUsPopupBuildingsPurchased[UserState.CurrentPlayer.LikePopupState];

            if (m_showRateUsPopup || m_showLikeUsPopup) {
                // A second lock key keeps interactions disabled until the callback decides what to
                // do about the popup.
                UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.RateUsPopup);
            }

            Singleton<NetworkManager>.Instance.InitiateZoneUpgrade(zoneToUpgrade, OnInitiateZoneUpgradeCompleted);
        }
    }

    public void Show(float shopDelay)
    {
        if (UserState.CurrentPlayer.currIsland.IslandComplete) {
            // GetInt returns 0 for a missing key, so the completion popup also shows when the flag
            // was never saved.
            if (PlayerPrefs.GetInt("AllDoneMessageShown") == 0)
            {
                ShowIslandCompletePopup();
            } else {
                Utils.DelayedCall(transform, shopDelay, UIManager.Instance.navigationBar.Show);
            }
        }
        else if (UserState.CurrentPlayer.inboxMessages.Count <= 0)
        {
            m_islandShop.Init(IslandManager.islandState.islandName);
			Utils.DelayedCall(transform, shopDelay, () => {
				// The player may have left the island screen during the delay, so the shop only
				// appears if they are still there.
				if (GameManager.Instance.currentScreen == ScreenType.Island) {
					if (!GameManager.Instance.ShouldShowMapTutorial() || !MapManager.Instance.shouldDisplayMapTutorial) {
						ShowIslandShop(true);
					}
					else {
						// The map tutorial runs once: the flag is cleared, and the shop is shown
						// from the tutorial step's callback.
						MapManager.Instance.shouldDisplayMapTutorial = false;
						Singleton<TutorialManager>.Instance.StartTutorialStep(TutorialStep.NavigateToMap, () => ShowIslandShop());
					}
				}

                UIManager.Instance.navigationBar.Show();
            });

        }
        else
        {
            m_islandShop.Init(IslandManager.islandState.islandName);
        }
    }

    public void ShowIslandCompletePopup()
    {
        HideIslandShop();
        UIManager.Instance.navigationBar.Hide(true);
        IslandCompletePopup p = AssetUtils.GetGameObject("Island/IslandComplete").GetComponent<IslandCompletePopup>();
        p.Init();
    }

	public void TweenToCenterOfScreen() {
		m_island.transform.DOLocalMoveY(MapManager.IslandPosY, 0.5f).SetEase(Ease.InQuad);
	}

    public void TweenToTopOfScreen()
    {
        m_island.transform.DOLocalMoveY(1.6f, 0.5f).SetEase(Ease.InQuad);
    }

    private void OnInitiateZoneUpgradeCompleted(NetworkResponse response) {
        var dict = new Dictionary<string, object>();
        dict["success"] = response.IsSuccessful;
        dict["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
        // When no zone is pending, the analytics event records the string "null".
        dict["zone"] = m_pendingUpgradeZone.HasValue ? m_pendingUpgradeZone.Value.ToString() : "null";
        dict["cost"] = m_lastUpgradeCost;
        GameOpsUtils.ReportEvent("zone_upgrade_init", dict);

        // Cleared before branching, so another purchase is possible whatever the outcome.
        m_upgradeButtonClicked = false;
        this.ZoneVisualUpgradeInProgress = false;
        if (response.IsSuccessful) {

            Singleton<TutorialManager>.Instance.StartTutorialStep(TutorialStep.GoToWheel, null);

            // UpgradeZone returns a delay that is later used to time the badge.
            float delay = IslandManager.UpgradeZone(m_pendingUpgradeZone.Value, m_pendingUpgradeZoneDamaged);
            m_pendingUpgradeZone = null;

            if (UserState.CurrentPlayer.currIsland.IslandComplete) {
                this.m_islandShop.DisplayBadge();
                ShowIslandCompletePopup();

                // The completion popup takes priority; the rate/like lock is released without
                // showing either popup.
                if (m_showRateUsPopup || m_showLikeUsPopup) {
                    UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.RateUsPopup);
                }
            }
            else {
                if (m_showRateUsPopup || m_showLikeUsPopup) {
                    // Moves the camera 3 units relative on Z; safeHandler moves it back by -3.
                    GameManager.Instance.worldCamera.transform.DOMoveZ(3, 0.5f).SetRelative();

                    this.HideIslandShop();
                    UIManager.Instance.navigationBar.Hide(true);
                    UIManager.Instance.resourceBar.Hide(true);

                    Utils.DelayedCall(transform, 3.5f, () => {
                        UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.RateUsPopup);

                        // When both popups are due, the rate-us popup is chosen.
                        Popup popup = AssetUtils.GetGameObject(string.Format("UI/Popups/{0}", m_showRateUsPopup ? "RateUs" : "LikeUs")).GetComponent<Popup>();
                        if (m_showLikeUsPopup) {
                            LikeUs.IncreaseLikeUsPopupState();
                        }

                        // The same handler serves both the close and main buttons, restoring the
                        // camera, shop and both bars.
                        UnityAction safeHandler = () => {
                            GameManager.Instance.worldCamera.transform.DOMoveZ(-3, 0.5f).SetRelative();
                            ShowIslandShop(true);
                            UIManager.Instance.navigationBar.Show();
                            UIManager.Instance.resourceBar.Show();
                        };

                        popup.AddOnCloseBtnClick(safeHandler);
                        popup.AddOnMainBtnClick(safeHandler);
                    });
                }
                else {

                    if (Singleton<TutorialManager>.Instance.IsTutorialStepCompleted(TutorialStep.GoToWheel)) {
                        // The badge appears one second before the upgrade delay ends, and only
                        // once the GoToWheel tutorial step is completed.
                        DOVirtual.DelayedCall(delay - 1, delegate() {
                            this.m_islandShop.DisplayBadge();

                        });
                    }
                }
            }

            SocialManager.Instance.ReportBuild();
        }
        else {
            Singleton<ErrorHandler>.Instance.errorDebugInfo["zone_upgrade_init_failed_reason"] = response.FailureReason;
            Singleton<ErrorHandler>.Instance.errorDebugInfo["zone_upgrade_init_failed_zone"] = m_pendingUpgradeZone.HasValue ? m_pendingUpgradeZone.Value.ToString() : "null";
            Debug.LogError("zone upgrade init failed");
            // On failure the app waits for a reboot and shows an error message whose button
            // triggers the reboot.
            Singleton<AppStateManager>.Instance.WaitForReboot();
            Message.Display("error", "whoops_restart_requierd", "ok").AddOnMainBtnClick(Singleton<AppStateManager>.Instance.Reboot);
        }
        // Both branches re-initialize the shop and release the upgrade lock.
        this.m_islandShop.Init(this.IslandManager.islandState.islandName);
        UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.IslandZoneUpgrade);
        // The event name carries the running total, for example zone_upgraded_12.
        GameOps.ReportAppsFlyerEvent("zone_upgraded_" + UserState.CurrentPlayer.TotalZoneUpgradesPurchased, "1");
    }

    public void PrepareWelcomeTutorial()
    {
        // Scaled nearly to zero so that StartWelcomeTutorial can grow it to full size.
        m_island.transform.localScale = 0.001f * Vector3.one;
        HideIslandShop();
        MapManager.Instance.playerUI.Hide(false);
    }

    public void StartWelcomeTutorial()
    {
        m_island.transform.DOScale(Vector3.one, 2.0f);
        // The base sprite starts fully transparent and fades in over the same 2 seconds as the
        // scale tween.
        var spr = m_island.transform.Find("Island").Find("Base").GetComponent<SpriteRenderer>();
        var col = spr.color;
        col.a = 0.0f;
        spr.color = col;
        spr.DOFade(1.0f, 2.0f);
    }

    public IslandShop IslandShop { get { return this.m_islandShop; } }

    public void ShowIslandShop(bool animate = true)
    {
        // Calls made before Init created the shop do nothing.
        if (this.m_islandShop != null)
        {
            this.m_islandShop.Show(animate);
        }
    }

    public void HideIslandShop()
    {
        if(this.m_islandShop != null)
        {
            this.m_islandShop.Hide();
        }
    }
}
