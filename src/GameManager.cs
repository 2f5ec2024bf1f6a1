/*
 * Sets up the main scene at startup, then moves the player between the wheel, island, map, friends
 * leaderboard and the steal and attack mini-games. Awake finds the cameras and builds the
 * roulette, the inactive mini-game objects, the island view, the backgrounds and the transition
 * clouds. Last, it picks a start path: resume a saved mini-game, run an unfinished tutorial, or
 * open the wheel or island. Navigation bar presses reach NavigationButtonPressed, which chooses a
 * GoFromXToY transition from the pair (currentScreen, button). Each transition disables UI
 * interactions under the Transition key and re-enables them from a timer or animation callback.
 * ShowNextPopup picks the first eligible popup from a fixed priority list.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.EventSystems;
using Facebook.Unity;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; Instance returns whichever GameManager ran Awake most recently, and null
    /// before any has.
    /// </summary>
    private static GameManager instance;
    public IslandViewManager islandView {get;set;}
    /// <summary>
    /// Read by NavigationButtonPressed and by several ShowNextPopup branches. It is written by the
    /// start methods, GoToSteal, GoToAttack, ResumeMiniGame and the end of NavigationButtonPressed.
    /// </summary>
    public ScreenType currentScreen;
    public ScreenType startScreen;
    public Roulette roulette;
    public Leaderboard leaderboard;
    public Camera worldCamera;
    public Camera uiCamera;
    public Camera perspectiveUICamera;
    public StealMiniGame steal;
    public AttackMiniGame attack;
    /// <summary>
    /// Has the same default as CameraRoulettePosition, but that field is public and can be changed
    /// in the Inspector, while this one cannot.
    /// </summary>
    Vector3 CameraInitPosition = new Vector3(0, 00f, -22f);
    public Vector3 CameraRoulettePosition = new Vector3(0, 00f, -22f);
    /// <summary>
    /// Used both as the IslandViewManager position and as the camera position in StartAtIsland, so
    /// the island camera sits exactly at the island view's origin.
    /// </summary>
    Vector3 IslandViewPosition = new Vector3(0f, 0f, 76.6f);
    Vector3 StealViewPosition = new Vector3(0f, 62f, 1.5f);
    /// <summary>
    /// Relative to StealViewPosition (0, 62, 1.5), the resumed-steal camera is 15.5 units higher
    /// and 16.5 units further back on z.
    /// </summary>
    Vector3 StealCameraPosition = new Vector3(0f, 77.5f, -15f);
    Vector3 AttackViewPosition = new Vector3(0f, 62f, 1.5f);
    /// <summary>
    /// Same height as AttackViewPosition and 16.5 units back, so a resumed attack is viewed
    /// straight on.
    /// </summary>
    Vector3 AttackCameraPosition = new Vector3(0f, 62f, -15f);
    /// <summary>
    /// Also added to stealTransitionClouds, so it is shown and hidden together with the small steal
    /// clouds.
    /// </summary>
    GameObject largeCloud;
    /// <summary>
    /// Both lists are filled once in Awake, hidden by ClearTransitionClouds and shown again by
    /// GoToSteal or GoToAttack.
    /// </summary>
    List<GameObject> stealTransitionClouds = new List<GameObject>();
    List<GameObject> attackTransitionClouds = new List<GameObject>();
    /// <summary>
    /// These flags hold "already shown" state for one GameManager instance only, so each popup they
    /// guard appears at most once per instance. ShowNextPopup's ShouldShow checks read them.
    /// </summary>
    public bool isInboxShown;
    public bool isLoginDialogShown;
    bool isNewFriendsPopupShown;
    bool isGetFreeSpinsShown;
    public bool isSyranorPurchasesAnimationShown;
    public bool isSpinPacksPopupShown;
    public bool isPopupOnEndOfSessionShown;
    /// <summary>
    /// Parented to the world camera; ResumeMiniGame moves it down to y -110 while keeping the same
    /// depth.
    /// </summary>
    public GameObject backgroundClouds;
    
	public static GameManager Instance
	{
        get { return instance; }
    }
    /// <summary>
    /// Shared by Awake and ResumeMiniGame so the background clouds keep one camera-local depth
    /// wherever they are moved.
    /// </summary>
    private const float BackgroundCloudsZ = 100f;

    void Awake()
    {
        // Must come first: ResumeMiniGame, reached from this method, reads
        // Instance.backgroundClouds.
        instance = this;
        Singleton<PushNotifications>.Instance.ClearAll();
		// Each lookup needs an active object with this exact name. GameObject.Find returns null
		// otherwise, and the GetComponent call then throws.
		worldCamera = GameObject.Find("Camera").GetComponent<Camera>();
		uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
		// Keeps the UI camera's x and y and only forces its local z to -15.
		uiCamera.transform.localPosition = new Vector3(uiCamera.transform.localPosition.x, uiCamera.transform.localPosition.y, -15f);
		perspectiveUICamera = GameObject.Find("UIPerspectiveCamera").GetComponent<Camera>();
		var eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        // The drag threshold is 1.2% of screen height, rounded. A 1080 px screen gives 12.96, so
        // 13 px; a 720 px screen gives 8.64, so 9 px.
        eventSystem.pixelDragThreshold = Mathf.RoundToInt(Screen.height * 0.012f);

		worldCamera.transform.position = CameraInitPosition;
        GameObject bg = AssetUtils.GetGameObject("UI/Background");
        bg.name = "Background";
        // Parenting to the world camera makes the background follow every camera move and
        // animation.
        bg.transform.parent = worldCamera.transform;

        roulette = AssetUtils.GetGameObject("Wheel/Roulette").GetComponent<Roulette>();
        roulette.gameObject.name = "Roulette";
        // Init runs before the start path below, which calls roulette.Show or other roulette
        // methods.
        roulette.Init();

        // Both mini-games are created inactive at their view positions. GoToSteal, GoToAttack and
        // ResumeMiniGame activate them and call Init.
        steal = new GameObject("StealMiniGame").AddComponent<StealMiniGame>();
        steal.transform.position = StealViewPosition;
        steal.gameObject.SetActive(false);
        attack = new GameObject("AttackMiniGame").AddComponent<AttackMiniGame>();
        attack.transform.position = AttackViewPosition;
        attack.gameObject.SetActive(false);

        CommonAnimations.Init();

        leaderboard = Leaderboard.Create();
         
        GameObject islandViewManagerObject = new GameObject("IslandViewManager");
        islandView = islandViewManagerObject.AddComponent<IslandViewManager>();
        islandView.transform.position = IslandViewPosition;

        // map needs to be preloaded
        GameObject mapManager = AssetUtils.GetGameObject("Island/Map/MapManager");
        MapManager mapManagerComponent = mapManager.GetComponent<MapManager>();

        // The bar stays hidden during boot; StartFirstScene shows it from the boot cloud callback
        // when no inbox or combo reward is waiting.
        UIManager.Instance.navigationBar.ButtonPressed += NavigationButtonPressed;
        UIManager.Instance.navigationBar.Hide(false);

        backgroundClouds = AssetUtils.GetGameObject("UI/CloudsEnvironment");
        backgroundClouds.transform.parent = worldCamera.transform;
        // Placed 100 units along the camera's local z, the same depth ResumeMiniGame keeps.
        backgroundClouds.transform.localPosition = new Vector3(0, 0, BackgroundCloudsZ);

        // The steal set ends with four objects: these three small clouds plus the large cloud
        // added below at y 43.5.
        Vector3[] stealCloudPositions = new Vector3[] {
            new Vector3(-4.2f, 15.1f), new Vector3(6.5f, 19.5f), new Vector3(-3.1f, 29.7f)
        };
        foreach (var position in stealCloudPositions)
        {
            var cloud = AssetUtils.GetGameObject("Common/Transitions/transition_cloud_small");
            cloud.transform.position = position;
            stealTransitionClouds.Add(cloud);
        }
        largeCloud = AssetUtils.GetGameObject("Common/Transitions/transition_cloud_large");
        largeCloud.transform.position = new Vector3(0, 43.5f);
        stealTransitionClouds.Add(largeCloud);

        // The attack set uses four small clouds and no large cloud; the first three positions
        // match the steal set.
        Vector3[] attackCloudPositions = new Vector3[] {
            new Vector3(-4.2f, 15.1f), new Vector3(6.5f, 19.5f), new Vector3(-3.1f, 29.7f), new Vector3(4.5f, 38.2f)
        };
        foreach (var position in attackCloudPositions)
        {
            var cloud = AssetUtils.GetGameObject("Common/Transitions/transition_cloud_small");
            cloud.transform.position = position;
            attackTransitionClouds.Add(cloud);
        }
        // Indices follow the order of attackCloudPositions: index 3 is the cloud at (4.5, 38.2),
        // which is tinted and scaled to 1.3, and index 2 is the cloud at (-3.1, 29.7), which is
        // tinted. Reordering or shortening that array changes or breaks these lines.
        attackTransitionClouds[3].GetComponent<SpriteRenderer>().color = new Color(0xaf / 255f, 0x86 / 255f, 0xda / 255f, 255 / 255f);
        attackTransitionClouds[3].transform.localScale = new Vector3(1.3f, 1.3f, 1);
        attackTransitionClouds[2].GetComponent<SpriteRenderer>().color = new Color(0xc7 / 255f, 0xb6 / 255f, 0xd8 / 255f, 255 / 255f);

        // Hides every cloud just created, so none is visible until a steal or attack transition
        // turns on its set.
        ClearTransitionClouds();

        AssetUtils.InitCache();

        // The inbox and new-friends popups are prepared here so that they exist before
        // ShowNextPopup may display them.
        if (ShouldShowInbox())
        {
            UIManager.Instance.InitInbox();
        }

        if (ShouldShowNewFriendsPopup()) {
            UIManager.Instance.InitNewFriendsPopup();
        }

        // The start path is chosen in this priority: saved steal, saved attack, Welcome tutorial,
        // Build tutorial, normal first scene. If a saved-game flag is set but no restored data
        // exists, the game falls back to StartFirstScene. A failed steal resume does not go on to
        // check the attack flag.
        if (PlayerPrefsX.GetBool("StealInProgress"))
        {
            var stealResumed = ResumeSteal();
            if (!stealResumed)
            {
                StartFirstScene();
            }
        }
        else if (PlayerPrefsX.GetBool("AttackInProgress"))
        {
            var attackResumed = ResumeAttack();
            if (!attackResumed)
            {
                StartFirstScene();
            }
        }
        else if (!Singleton<TutorialManager>.Instance.IsTutorialStepCompleted(TutorialStep.Welcome))
        {
            StartWelcomeTutorial();
        }
        else if (!Singleton<TutorialManager>.Instance.IsTutorialStepCompleted(TutorialStep.Build))
        {
            StartBuildTutorial();
        }
        else
        {
            StartFirstScene();
        }
    }

    /// <summary>
    /// Runs every frame: it advances the estimated server time and, while the roulette exists, its
    /// spin handling.
    /// </summary>
    void Update()
    {
        GameState.Instance.UpdateEstimatedServerTime();
        if (roulette != null)
        {
            roulette.UpdateSpins();
        }
    }

    /// <summary>
    /// Divides pixel height by the visible world height. A 1080 px camera with orthographic size 5
    /// sees 10 units, giving 108 pixels per unit.
    /// </summary>
    public float UIPixelsPerUnit()
    {
        return uiCamera.pixelHeight / (uiCamera.orthographicSize * 2f);
    }

    public bool ShouldShowInbox()
    {
        return UserState.CurrentPlayer.inboxMessages.Count > 0 && !isInboxShown;
    }

    public bool ShouldShowLoginDialog()
    {
        // Requires the player's spin count to be at least twice SpinsMax; with a SpinsMax of 50,
        // that means 100 or more. Both the stored player flag and the session flag must also be
        // false.
        return
            UserState.CurrentPlayer.spinCount >= UserState.CurrentPlayer.SpinsMax * 2 &&
            !UserState.CurrentPlayer.isLoginDialogShown &&
            !isLoginDialogShown;
    }

    public bool ShouldShowNewFriendsPopup()
    {
        return UserState.CurrentPlayer.newFbFriends.Length > 0 && !isNewFriendsPopupShown;
    }

    public bool ShouldShowGetFreeSpinsPopup()
    {
        // Only offered when the roulette reports it has no spins and the player has never received
        // free spins.
        return !UserState.CurrentPlayer.gotFreeSpins && roulette.state == Roulette.State.NoSpins && !isGetFreeSpinsShown;
    }

    public bool ShouldShowMapTutorial()
    {
        // The map tutorial becomes eligible once the island history holds more than one island.
        return !Singleton<TutorialManager>.Instance.IsTutorialStepCompleted(TutorialStep.NavigateToMap) && UserState.CurrentPlayer.islandHistory.Count > 1;
    }

    public bool ShouldOpenSpecialOffer()
    {
        // Opens only when the offer data contains an "is_shown" key set to false; a missing key
        // makes this false. The openOnShow check keeps the offer from being opened while it is
        // already queued to open on show.
        return
            SpecialOffer.IsSupported &&
            UserState.CurrentPlayer.HaveSpecialOffer() &&
            UserState.CurrentPlayer.specialOffer.ContainsKey("is_shown") &&
            !UserState.CurrentPlayer.specialOffer.GetBoolean("is_shown") &&
            !roulette.specialOffer.openOnShow;
    }

    public bool ShouldShowSpecialOfferBubble()
    {
        return
            SpecialOffer.IsSupported &&
            UserState.CurrentPlayer.HaveSpecialOffer() &&
            !roulette.specialOffer.displaySpecialOfferBubbleOnShow &&
            !roulette.specialOffer.specialOfferBubbleShown &&
            !roulette.specialOffer.openOnShow;
    }

    public bool ShouldShowReceiveInstallFromWebReward()
    {
        return !UserState.CurrentPlayer.gotInstallFromWebReward && PlayerPrefsX.GetBool("ShouldReceiveInstallFromWebReward");
    }

    public bool ShouldShowSyranorPurchasesPopup()
    {
        return UserState.CurrentPlayer.syranorPendingPurchasesAmount > 0 && !isSyranorPurchasesAnimationShown;
    }

    public bool ShouldShowEndOfSessionPopup()
    {
        // Holds when spins and packs are both zero, at least one spin happened this session, and
        // UI input is enabled.
        return
            UserState.CurrentPlayer.spinsBalance == 0 &&
            UserState.CurrentPlayer.spinPacks == 0 &&
            roulette.anySpinOnCurrentSession &&
            UIManager.Instance.IsUIInteractionsEnabled &&
            !isPopupOnEndOfSessionShown; 
    }

    public bool ShouldShowSpinPacksPopup()
    {
        // This differs from ShouldShowSpinsShop only in requiring spinPacks above zero instead of
        // equal to zero. Both need the spin button held, and both share the isSpinPacksPopupShown
        // flag.
        return UserState.CurrentPlayer.spinPacks > 0 && UserState.CurrentPlayer.spinsBalance == 0 && roulette.spinButtonUI.IsPressed && UIManager.Instance.IsUIInteractionsEnabled && !isSpinPacksPopupShown;
    }

    public bool ShouldShowSpinsShop()
    {
        return UserState.CurrentPlayer.spinsBalance == 0 && UserState.CurrentPlayer.spinPacks == 0 && roulette.spinButtonUI.IsPressed && UIManager.Instance.IsUIInteractionsEnabled && !isSpinPacksPopupShown;
    }

    /// <summary>
    /// Only the first matching branch runs. Branches that defer or skip work set a flag that makes
    /// their own condition false and then call this again, so the chain continues without repeating
    /// them. Restored purchase animations come first and the spins shop comes last.
    /// </summary>
    public void ShowNextPopup()
    {
        if (SpecialOffer.ShouldDisplayRestoredReward())
        {
            SpecialOffer.DisplayRestoredReward();
        }
        else if (IAPStoreItemBehaviour.ShouldDisplayRestoredAnimation())
        {
            IAPStoreItemBehaviour.DisplayRestoredAnimation();
        }
        else if (FreeOffer.ShouldDisplayRestoredAnimation())
        {
            FreeOffer.DisplayRestoredAnimation();
        }
        else if (ShouldShowInbox())
        {
            // Each popup shown at session start bumps its own counter before it is displayed.
            Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_start_inbox);
            UIManager.Instance.ShowInbox();
            isInboxShown = true;
        }
        else if (ShouldShowLoginDialog())
        {
            Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_start_fb_connect_popup);
            UIManager.Instance.ShowLoginDialog(true);
            // ShowLoginDialog sets isLoginDialogShown, so the dialog shows once a session.
            roulette.spinButtonUI.Release();
        }
        else if (ShouldShowNewFriendsPopup())
        {
            Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_start_new_friends);
            UIManager.Instance.ShowNewFriendsPopup();
            isNewFriendsPopupShown = true;
        }
        else if (ShouldShowGetFreeSpinsPopup())
        {
            Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_start_free_spins_popup);
            UIManager.Instance.ShowGetFreeSpinPackPopup(false);
            isGetFreeSpinsShown = true;
        }
        else if (ShouldShowReceiveInstallFromWebReward())
        {
            Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_start_install_from_web_reward_popup);
            // No session flag is set here, so this branch stays eligible while both conditions in
            // ShouldShowReceiveInstallFromWebReward hold.
            UIManager.Instance.ShowGetFreeSpinPackPopup(true);
        }
        else if (ComboReward.HaveUnopenedReward())
        {
            ComboReward.ShowUnopenedReward();
        }
        else if (ComboReward.ShouldDisplayWheelUpgradeSequence() && !roulette.displayUpgradeSequenceOnShow)
        {
            // On the wheel, the upgrade sequence plays now and continues the chain when it
            // finishes. On other screens it is queued through displayUpgradeSequenceOnShow, which
            // also makes this branch's condition false for the recursive call.
            if (currentScreen == ScreenType.Wheel)
            {
                roulette.StartGoldTilesUpgradeSequence(() => ShowNextPopup());
            }
            else
            {
                roulette.displayUpgradeSequenceOnShow = true;
                ShowNextPopup();
            }
        }
        else if (ShouldShowMapTutorial() && !MapManager.Instance.shouldDisplayMapTutorial)
        {
            if (currentScreen == ScreenType.Island)
            {
                // Cleared because the tutorial runs immediately here instead of being queued for
                // when the map is shown.
                MapManager.Instance.shouldDisplayMapTutorial = false;

                Singleton<TutorialManager>.Instance.StartTutorialStep(TutorialStep.NavigateToMap, () =>
                {
                    islandView.ShowIslandShop(true);
                    ShowNextPopup();
                });
            }
            else
            {
                // Queues the tutorial for the map and makes this branch's condition false, so the
                // recursive call below moves on to the next popup.
                MapManager.Instance.shouldDisplayMapTutorial = true;
                ShowNextPopup();
            }
        }
        else if (ShouldOpenSpecialOffer())
        {
            // Input stays locked for 1.5 s in total: the offer opens after 0.5 s, and interactions
            // return 1 s after that.
            UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.SpecialOfferPopup);

            Utils.DelayedCall(transform, 0.5f, () => {
                Utils.DelayedCall(transform, 1f, () => UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.SpecialOfferPopup) );

                roulette.spinButtonUI.Release();
                roulette.specialOffer.Open();
                ShowNextPopup();
            });
        }
        else if (ShouldShowSyranorPurchasesPopup())
        {
            UIManager.Instance.ShowSyranorPurchasesPopup();
        }
        else if (ShouldShowEndOfSessionPopup())
        {
            // Set before anything else so the recursive ShowNextPopup below cannot enter this
            // branch again.
            isPopupOnEndOfSessionShown = true;

            if (SpecialOffer.IsSupported && UserState.CurrentPlayer.HaveSpecialOffer())
            {
                // Writing false adds the "is_shown" key. The recursive call then finds
                // ShouldOpenSpecialOffer true, provided openOnShow is false, and opens the offer.
                UserState.CurrentPlayer.specialOffer["is_shown"] = false;
                ShowNextPopup();
            }
            else if (string.IsNullOrEmpty(UserState.CurrentPlayer.fbUserID) && FacebookConnect.IsSupported && !UIManager.Instance.isLoginDialogShowing)
            {
                // Passes true only if the player has never seen the login dialog before.
                UIManager.Instance.ShowLoginDialog(!UserState.CurrentPlayer.isLoginDialogShown);
            }
            else if (UserState.CurrentPlayer.LikePopupState > -1)
            {
                AssetUtils.GetGameObject("UI/Popups/LikeUs");
            }
            else if (!string.IsNullOrEmpty(UserState.CurrentPlayer.fbUserID) && FacebookConnect.IsSupported && FB.IsLoggedIn)
            {
                UIManager.Instance.ShowFBInvitePopup();
            }
        }
        else if (ShouldShowSpinPacksPopup())
        {
            UIManager.Instance.ShowSpinPacksPopup();
        }
        else if (ShouldShowSpinsShop())
        {
            UIManager.Instance.ShowSpinsShopPopup();
        }
    }
    /// <summary>
    /// Pairs of (currentScreen, button) with no matching branch run no transition, such as pressing
    /// Wheel while on the Wheel. The screen is still reassigned at the end. The Friends button
    /// returns early, so it leaves currentScreen unchanged.
    /// </summary>
    public void NavigationButtonPressed(SideNavigationButton button)
    {
        // NOTE: Friends can be accessed from any screen
        if (button == SideNavigationButton.Friends)
        {
            Leaderboard.Instance.Show();
            return;
        }

        if (currentScreen == ScreenType.Wheel && button == SideNavigationButton.Island)
            GoFromWheelToIsland();

        if (currentScreen == ScreenType.Wheel && button == SideNavigationButton.Map)
            GoFromWheelToMap();

        if (currentScreen == ScreenType.Wheel && button == SideNavigationButton.Friends)
            GoFromWheelToFriends();

        if (currentScreen == ScreenType.Island && button == SideNavigationButton.Wheel)
            GoFromIslandToWheel();

        if (currentScreen == ScreenType.Island && button == SideNavigationButton.Map)
            GoFromIslandToMap();

        if (currentScreen == ScreenType.Island && button == SideNavigationButton.Friends)
            GoFromIslandToFriends();

        if (currentScreen == ScreenType.Map && button == SideNavigationButton.Wheel)
            GoFromMapToWheel();

        if (currentScreen == ScreenType.Map && button == SideNavigationButton.Island)
            GoFromMapToIsland();

        if (currentScreen == ScreenType.Map && button == SideNavigationButton.Friends)
            GoFromMapToFriends();

        if (currentScreen == ScreenType.Friends && button == SideNavigationButton.Wheel)
            GoFromFriendsToWheel();

        if (currentScreen == ScreenType.Friends && button == SideNavigationButton.Island)
            GoFromFriendsToIsland();

        if (currentScreen == ScreenType.Friends && button == SideNavigationButton.Map)
            GoFromFriendsToMap();

        // Pressing Island while already on Island goes back to the home island; this is the only
        // same-screen case with a transition.
        if (currentScreen == ScreenType.Island && button == SideNavigationButton.Island)
            GoFromPreviousIslandToHomeIsland();

        // Converts by name, for example SideNavigationButton.Map becomes ScreenType.Map.
        // Enum.Parse throws if a button name has no matching ScreenType.
        currentScreen = (ScreenType)System.Enum.Parse(typeof(ScreenType), button.ToString());
    }

    /// <summary>
    /// The map manager is activated and the roulette deactivated 0.9 s in, during the camera
    /// animation. Input returns only when the animator reports the animation is finished.
    /// </summary>
    void GoFromWheelToIsland()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        Singleton<NetworkManager>.Instance.PingServer(false, null);
        roulette.Disable();
        UIManager.Instance.navigationBar.Hide(true);

        MapManager.Instance.GoFromWheelToIsland();

        Utils.DelayedCall(transform, 0.9f, () => {
            MapManager.Instance.gameObject.SetActive(true);
            roulette.gameObject.SetActive(false);
        });

        RunCameraAnimator("wheel_island_controller", () => {
            UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
        });

        Background.Switch("Default", 1f);

        MasterAudio.PlaySoundAndForget("transition_long");
    }

    void GoFromWheelToMap()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        roulette.Disable();

        MapManager.Instance.GoFromWheelToMap();

        Utils.DelayedCall(transform, 0.9f, () => {
            MapManager.Instance.gameObject.SetActive(true);
            roulette.gameObject.SetActive(false);
        });

        // No callback is passed here, so input is re-enabled by the fixed 2.6 s timer below rather
        // than by the animation's end.
        RunCameraAnimator("wheel_map_controller");

        Utils.DelayedCall(transform, 2.6f, () => {
            UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
        });

        Background.Switch("Map", 1f);

        MasterAudio.PlaySoundAndForget("transition_long");
    }

    /// <summary>
    /// The leaderboard appears 0.3 s in. At 1 s the roulette is deactivated and input returns.
    /// </summary>
    void GoFromWheelToFriends()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        roulette.Disable();
        roulette.GoFromWheelToShop(false);

        Utils.DelayedCall(transform, 0.3f, leaderboard.Show);

        Utils.DelayedCall(transform, 1f, () => {
            roulette.gameObject.SetActive(false);
            UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
        });

        MasterAudio.PlaySoundAndForget("ui_open", 1f, null, 0.3f);
    }

    void GoFromIslandToWheel()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);

        // The wheel transition waits until the island shop has been hidden.
        HideIslandShopAndThen(() => {
            GoFromIslandToWheelInner();
            roulette.Show(true);

            Utils.DelayedCall(transform, 1f, () => {
                UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
            });
        });
    }

    /// <summary>
    /// Shared by the island-to-wheel and island-to-friends paths. It dismisses the map, reactivates
    /// the roulette and tweens the camera back through GoToRoulette.
    /// </summary>
    void GoFromIslandToWheelInner()
    {
        MapManager.Instance.Dismiss();
        roulette.gameObject.SetActive(true);
        UIManager.Instance.navigationBar.Hide(true);
        GoToRoulette();
    }

    void GoFromIslandToMap()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);

        HideIslandShopAndThen(() => {
            MapManager.Instance.GoFromIslandToMap();

            Utils.DelayedCall(transform, 0.7f, () => {
                UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
            });

            Background.Switch("Map", 0.7f);
        });

        MasterAudio.PlaySoundAndForget("transition_short");
    }

    void GoFromIslandToFriends()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);

        // Returns to the wheel first, then after 0.3 s runs the full wheel-to-friends transition.
        HideIslandShopAndThen(() => {
            GoFromIslandToWheelInner();
            Utils.DelayedCall(transform, 0.3f, GoFromWheelToFriends);
        });
    }

    /// <summary>
    /// Waits 0.1 s only when the shop is open; otherwise the delay is 0. The then action always
    /// goes through a DOTween delayed call, and a null action is allowed.
    /// </summary>
    void HideIslandShopAndThen(System.Action then)
    {
        var delay = 0f;
        if (islandView.IslandShop != null && islandView.IslandShop.IsVisible)
        {
            if (islandView.IslandShop.IsOpen)
            {
                delay = 0.1f;
            }
            islandView.HideIslandShop();
        }

        DOVirtual.DelayedCall(delay, () => {
            if (then != null)
            {
                then();
            }
        });
    }

    /// <summary>
    /// Same shape as GoFromIslandToWheel, without waiting for the island shop.
    /// </summary>
    void GoFromMapToWheel()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        GoFromMapToWheelInner();
        roulette.Show(true);

        Utils.DelayedCall(transform, 1f, () => {
            UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
        });
    }

    void GoFromMapToWheelInner()
    {
        MapManager.Instance.Dismiss();
        roulette.gameObject.SetActive(true);
        UIManager.Instance.navigationBar.Hide(true);
        GoToRoulette();
    }

    void GoFromMapToIsland()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        Singleton<NetworkManager>.Instance.PingServer(false, null);

        MapManager.Instance.GoFromMapToIsland();

        Utils.DelayedCall(transform, 0.7f, () => {
            UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
        });

        Background.Switch("Default", 0.7f);

        MasterAudio.PlaySoundAndForget("transition_short");
    }

    void GoFromMapToFriends()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        GoFromMapToWheelInner();
        Utils.DelayedCall(transform, 0.3f, GoFromWheelToFriends);
    }

    void GoFromFriendsToWheel()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        GoFromFriendsToWheelInner();
        roulette.Show(true);

        Utils.DelayedCall(transform, 1f, () => {
            UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
        });
    }

    /// <summary>
    /// onlyEnvironment is passed straight through to roulette.GoFromShopToWheel; every caller in
    /// this class uses the default of false.
    /// </summary>
    void GoFromFriendsToWheelInner(bool onlyEnvironment = false)
    {
        roulette.GoFromShopToWheel(onlyEnvironment);
        roulette.gameObject.SetActive(true);
        leaderboard.Hide(true);

        MasterAudio.PlaySoundAndForget("ui_close", 1f, null, 0.3f);
    }

    /// <summary>
    /// Returns to the wheel first, then after 0.5 s runs the full wheel-to-island transition, which
    /// locks input again.
    /// </summary>
    void GoFromFriendsToIsland()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        GoFromFriendsToWheelInner();
        Utils.DelayedCall(transform, 0.5f, GoFromWheelToIsland);
    }

    void GoFromFriendsToMap()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        GoFromFriendsToWheelInner();
        Utils.DelayedCall(transform, 0.5f, GoFromWheelToMap);
    }

    void GoFromPreviousIslandToHomeIsland()
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
        MapManager.Instance.GoFromPreviousIslandToHomeIsland();

        // Input stays locked for a fixed 1.4 s while MapManager moves back to the home island.
        Utils.DelayedCall(transform, 1.4f, () => {
            UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
        });
    }

    private void RunCameraAnimator(string animationControllerName, System.Action callback = null)
    {
        // Kills running camera tweens so they do not fight the animator. DestroyImmediate, unlike
        // Destroy, which waits until the end of the frame, removes the old Animator before
        // AddComponent runs in the same frame.
        worldCamera.gameObject.transform.DOKill();
        DestroyImmediate(worldCamera.gameObject.GetComponent<Animator>());
        var animator = worldCamera.gameObject.AddComponent<Animator>();
        animator.runtimeAnimatorController = AssetUtils.GetAnimatorController("Common/Transitions/" + animationControllerName);

        // When the animation finishes, the Animator is removed, leaving the camera free for
        // tweens, and then the optional callback runs.
        StartCoroutine(Utils.WaitForAnimation(animator, () =>
        {
            Destroy(worldCamera.gameObject.GetComponent<Animator>());
            if (callback != null)
            {
                callback();
            }            
        }));
    }

    void StartFirstScene()
    {
        // The game starts on the island only when the inbox is due to show and at least one
        // message has messageType "attackMessage". Otherwise it starts on the wheel.
        var startAtIsland = false;
        if (ShouldShowInbox())
        {
            // Input is locked under the Inbox key, which is separate from the Transition key that
            // the boot cloud unlocks.
            UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Inbox);
            var inboxMessages = UserState.CurrentPlayer.inboxMessages;
            foreach (JSONObject m in inboxMessages)
            {
                if (m.GetString("messageType") == "attackMessage")
                {
                    startAtIsland = true;
                }
            }
        }
        if (startAtIsland)
        {
            StartAtIsland();
        }
        else
        {
            StartAtWheel();
        }

        // After the 1.4 s boot cloud, the bars and wheel buttons are shown only if no inbox or
        // unopened combo reward is waiting. The popup chain then starts.
        StartBootCloudAnimation(1.4f, () => {
            if (!ShouldShowInbox() && !ComboReward.HaveUnopenedReward())
            {
                UIManager.Instance.navigationBar.Show();
                UIManager.Instance.resourceBar.Show();
            }
            if (currentScreen == ScreenType.Wheel && !ShouldShowInbox() && !ComboReward.HaveUnopenedReward())
                roulette.ShowWheelUIButtons();

            roulette.DisableSkeletonAnimations();
            ShowNextPopup();
        });
    }

    void StartAtIsland()
    {
        startScreen = ScreenType.Island;
        MapManager.Instance.gameObject.SetActive(true);
        MapManager.Instance.StartAtIsland();

        // Jumps the camera straight to the island view with no tween, because the boot cloud hides
        // the cut.
        worldCamera.transform.position = IslandViewPosition;
        currentScreen = ScreenType.Island;
    }

    void StartAtWheel()
    {
        startScreen = ScreenType.Wheel;
        currentScreen = ScreenType.Wheel;
        roulette.Show(false);
    }

    void StartWelcomeTutorial()
    {
        StartAtIsland();
        islandView.PrepareWelcomeTutorial();
        // Timeline: a 2 s boot cloud, then 2.5 s later the Welcome step begins. When the step
        // completes, the resource bar appears, the shop is shown with true at +1 s, and at +2 s it
        // is shown with false and its button highlighted.
        StartBootCloudAnimation(2f, () => {
            islandView.StartWelcomeTutorial();

            Utils.DelayedCall(transform, 2.5f, () => {
                Singleton<TutorialManager>.Instance.StartTutorialStep(TutorialStep.Welcome, () => {
                    UIManager.Instance.resourceBar.Show();

                    Utils.DelayedCall(transform, 1f, () => {
                        islandView.ShowIslandShop(true);
                    });

                    Utils.DelayedCall(transform, 2f, () => {
                        islandView.ShowIslandShop(false);
                        islandView.IslandShop.HighlightShopButton();
                    });
                });
            });
            roulette.DisableSkeletonAnimations();
        });
    }

    void StartBuildTutorial()
    {
        StartAtIsland();
        // Unlike the Welcome tutorial, this path only reveals the resource bar and island view
        // after the boot cloud.
        StartBootCloudAnimation(2f, () => {
            UIManager.Instance.resourceBar.Show();
            islandView.Show(0.3f);

            roulette.DisableSkeletonAnimations();
        });
    }

    /// <summary>
    /// The cloud moves to y 0 over half the duration, the boot container is destroyed while the
    /// cloud covers the screen, and the cloud moves to y 40 over the other half. With a duration of
    /// 1.4 s, each half takes 0.7 s. After that, input returns, the cloud is destroyed and the
    /// callback runs; the callback is invoked directly, so it must be non-null.
    /// </summary>
    public void StartBootCloudAnimation(float duration, System.Action callback)
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);

        var cloud = Instantiate(Resources.Load("Boot/BootTransitionCloud")) as GameObject;

        var cloudSequence = DOTween.Sequence();
        cloudSequence.Append(cloud.transform.DOMoveY(0, 0.5f*duration).SetEase(Ease.Linear));
        cloudSequence.AppendCallback(() =>
                                    {
                                        Utils.Destroy(GameObject.Find("BootContainer"));
                                    });
        cloudSequence.Append(cloud.transform.DOMoveY(40, 0.5f*duration).SetEase(Ease.Linear));
        cloudSequence.AppendCallback(() =>
                                     {
                                          UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
                                         Utils.Destroy(cloud);
                                         callback();
                                     });

        MasterAudio.PlaySoundAndForget("transition_long");
    }

    public void GoToRoulette(float transitionTime = 0.7f)
    {
        MasterAudio.PlaySoundAndForget("transition_short");

        // Both the rotation and position tweens use an OutBack ease with an overshoot of 0.5. When
        // the position tween completes, the island view is deactivated, the transition clouds are
        // hidden and the resource bar is shown.
        worldCamera.transform.DORotate(Vector3.zero, transitionTime).SetEase(Ease.OutBack, 0.5f);
        worldCamera.transform.DOMove(CameraRoulettePosition, transitionTime).SetEase(Ease.OutBack, 0.5f).OnComplete(() => {
            islandView.gameObject.SetActive(false);
            ClearTransitionClouds();
            UIManager.Instance.EnableAutomaticUIUpdates();
            UIManager.Instance.resourceBar.Show();
        });

        Background.Switch("Default", 0.5f);
    }

    void ClearTransitionClouds()
    {
        foreach (var cloud in stealTransitionClouds)
        {
            cloud.SetActive(false);
        }
        foreach (var cloud in attackTransitionClouds)
        {
            cloud.SetActive(false);
        }
    }

    /// <summary>
    /// The steal clouds appear at once and Init is called with false, where ResumeMiniGame passes
    /// true. After 1 s the steal is shown and the camera plays the wheel_steal_controller
    /// animation; its Animator is removed when the animation ends.
    /// </summary>
    public void GoToSteal(JSONObject data)
    {
        UIManager.Instance.EnableAutomaticUIUpdates();
        currentScreen = ScreenType.Steal;

        foreach (var cloud in stealTransitionClouds)
        {
            cloud.SetActive(true);
        }
        steal.gameObject.SetActive(true);
        steal.Init(data, false);

        Utils.DelayedCall(transform, 1f, () => {
            steal.Show();
            var animator = worldCamera.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = AssetUtils.GetAnimatorController("Common/Transitions/wheel_steal_controller");

            StartCoroutine(Utils.WaitForAnimation(animator, () => {
                Destroy(worldCamera.gameObject.GetComponent<Animator>());
            }));
        });
    }

    /// <summary>
    /// Follows the same sequence as GoToSteal, but also fades the background to "Attack" over 2 s
    /// when the camera animation starts.
    /// </summary>
    public void GoToAttack(JSONObject data)
    {
        UIManager.Instance.EnableAutomaticUIUpdates();
        currentScreen = ScreenType.Attack;

        foreach (var cloud in attackTransitionClouds)
        {
            cloud.SetActive(true);
        }
        attack.gameObject.SetActive(true);
        attack.Init(data, false);

        Utils.DelayedCall(transform, 1f, () => {
            attack.Show();

            Background.Switch("Attack", 2f);

            var animator = worldCamera.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = AssetUtils.GetAnimatorController("Common/Transitions/wheel_attack_controller");

            StartCoroutine(Utils.WaitForAnimation(animator, () => {
                Destroy(worldCamera.gameObject.GetComponent<Animator>());
            }));
        });
    }

    bool ResumeSteal()
    {
        return ResumeMiniGame("Steal");
    }

    bool ResumeAttack()
    {
        return ResumeMiniGame("Attack");
    }

    /// <summary>
    /// The data comes from BootManager. A null restore, or a type other than "Steal" or "Attack",
    /// returns false, which makes Awake fall back to StartFirstScene. The method returns true as
    /// soon as the resume is scheduled, although the mini-game is shown 1 s later.
    /// </summary>
    private bool ResumeMiniGame(string miniGameType)
    {
        JSONObject data = null;
        if (miniGameType == "Steal")
        {
            data = BootManager.RestoredStealData;
        }
        else if (miniGameType == "Attack")
        {
            data = BootManager.RestoredAttackData;
        }
        if (data == null)
        {
            return false;
        }

        UIManager.Instance.EnableAutomaticUIUpdates();
        UIManager.Instance.resourceBar.Hide(false);

        // Moves the background clouds 110 units down at the usual depth.
        Instance.backgroundClouds.transform.localPosition = new Vector3(0, -110f, BackgroundCloudsZ);

        if (miniGameType == "Steal")
        {
            startScreen = currentScreen = ScreenType.Steal;
            steal.gameObject.SetActive(true);
            steal.Init(data, true);
            // The steal camera is placed immediately. The attack branch instead places its camera
            // 1 s later, together with Show.
            worldCamera.transform.position = StealCameraPosition;

            Utils.DelayedCall(transform, 1f, () => {
                steal.Show();
            });
        }
        else
        {
            startScreen = currentScreen = ScreenType.Attack;
            attack.gameObject.SetActive(true);
            attack.Init(data, true);
            attack.transform.position = AttackViewPosition;

            // A duration of 0 switches the background to the attack look immediately.
            Background.Switch("Attack", 0f);

            Utils.DelayedCall(transform, 1f, () => {
                attack.Show();
                worldCamera.transform.position = AttackCameraPosition;
            });
        }
        // After the boot cloud, the roulette is told that a mini-game is in progress, just as on
        // the live path.
        StartBootCloudAnimation(1.4f, () => {
            roulette.DisableSkeletonAnimations();
            roulette.HandleGoToMiniGame();
        });

        return true;
    }
}
