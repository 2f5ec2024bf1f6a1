/*
 * Builds the world map of islands and runs the transitions between wheel, map and island views.
 * Awake creates the visited islands, then upcoming ones in configured order, and lays them out 13
 * units apart. While the object is active, Update makes the island container and environment
 * follow the UI scroll content at one hundredth of its x, so each scroll target is an island's x
 * times -100. The transitions share islandsOffset, which keeps the two offset methods alternating,
 * and islandToView, which scroll-item clicks set and the transitions read and clear.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Boomlagoon.JSON;

public class MapManager : MonoBehaviour {

    private readonly Vector3 MapViewPosition = new Vector3(0, 0, 60);
    /// <summary>
    /// Island i sits at local x = i * 13. The third island (index 2) is at 26 and is centred by a
    /// scroll content x of -2600.
    /// </summary>
    public static readonly float IslandSpacingX = 13;
    public static readonly float IslandPosY = -3.6f;

    /// <summary>
    /// In island view, islands before the focused one move this far left and islands after it move
    /// this far right.
    /// </summary>
    private const int OtherIslandsOffsetX = 20;
    
    private const float IslandViewCameraZ = 77.5f;
    private const float MapViewCameraZ = 60f;
    private const float MapViewCameraY = 0;
    
    private const float FogIslandY = -45;
    private const float FogMapY = -36;
    
    private static MapManager instance;                     public static MapManager Instance { get { return instance; } }
    
    [SerializeField] Canvas canvas;

    public UnityEngine.UI.ScrollRect scrollRect;
    GameObject islandsContainer;
    GameObject environment;
    GameObject environmentFog;
    public HomeIslandIndicator HomeIslandIndicator;
    public MapTouchHandling MapTouchHandle;
    public SpriteRenderer TransitionCloud;
    public PlayerUI playerUI;

    /// <summary>
    /// Holds the visited islands in history order first, then the unvisited ones in configured
    /// order. Indices match the x layout.
    /// </summary>
    List<GameObject> islands;
    IslandViewManager islandViewManager;

    Vector3 originalIndicatorPos;
    
    /// <summary>
    /// Returns the last visited island: with three history entries it is islands[2].
    /// </summary>
    public GameObject HomeIsland { get { return islands[UserState.CurrentPlayer.islandHistory.Count - 1]; } }
    public GameObject LastIsland { get { return islands[islands.Count - 1]; } }

    /// <summary>
    /// True while the other islands are pushed aside for island view. Each offset method checks and
    /// flips it, so a repeated call of the same kind adds no second shift.
    /// </summary>
    bool islandsOffset;
    /// <summary>
    /// False until the map has been shown once. The first wheel-to-map transition pans from the
    /// first island instead of jumping.
    /// </summary>
    bool isMapShown;
    public bool shouldDisplayMapTutorial;

    /// <summary>
    /// Island picked from a scroll item. The transitions treat null as the home island.
    /// </summary>
    GameObject islandToView;
    GameObject currIsland;
    IslandManager currIslandManager;
    GameObject newIsland;
    
    public void Awake()
    {
        instance = this;
        // The object is hidden at once, so its Update does not run until something activates it.
        gameObject.SetActive(false);
        originalIndicatorPos = HomeIslandIndicator.transform.localPosition;

        // Create all added islands
        islands = new List<GameObject>();

	    // This will need to be modified when we want to have a limitation on the amount of islands we want on screen at once
        int maxIslandAvailableNumber = GameConfig.Instance.MaxIslandAvailableNumber();
        List<string> islandHistoryNames = new List<string>();
        // Every visited island is created, and its name is kept so the next loop skips it.
        foreach (IslandState state in UserState.CurrentPlayer.islandHistory)
        {
            islandHistoryNames.Add(state.islandName);
            GameObject added = IslandManager.CreateIsland(state, true, false, UserState.CurrentPlayer, null, false, false, false);
            islands.Add(added);
        }
        
        // Now, let's create the missing ones
        int playerIslandIndex = GameConfig.Instance.islandOrder.FindIndex(islandName => islandName == UserState.CurrentPlayer.currIsland.islandName);
        // Starts just after the player's current island in the configured order, or at the start
        // if FindIndex returns -1. Visited islands count toward the cap: with a cap of 5, three
        // visited islands and the current island at index 2, entries 3 and 4 are added (when
        // unvisited) and the loop stops.
        for (int i = playerIslandIndex + 1; i < GameConfig.Instance.islandOrder.Count; i++)
        {
            if(islands.Count >= maxIslandAvailableNumber)
                break;
            
            string s = GameConfig.Instance.islandOrder[i];
            if (!islandHistoryNames.Contains(s))
            {
                GameObject added = IslandManager.CreateIsland(new IslandState(s), false, true, UserState.CurrentPlayer, null, false, false, false);
                islands.Add(added);
            }
        }

        islandsContainer = transform.Find("Islands").gameObject;
        for (int i = 0; i < islands.Count; i++)
        {
            GameObject added = islands[i];
            added.transform.parent = islandsContainer.transform;
            added.transform.localPosition = new Vector3(i * IslandSpacingX, IslandPosY);
        }

        islandViewManager = GameManager.Instance.islandView;
        islandViewManager.Init(UserState.CurrentPlayer, true, HomeIsland);
        playerUI = AssetUtils.GetGameObject("UI/PlayerUI").GetComponent<PlayerUI>();
        playerUI.transform.parent = islandViewManager.IslandManager.transform;
        playerUI.transform.localPosition = new Vector3(0.25f, 9.8f);
        // The indicator moves under the home island and keeps only its local y, so it is centred
        // above it.
        HomeIslandIndicator.transform.SetParent(HomeIsland.transform);
        HomeIslandIndicator.transform.localPosition = Vector3.up * HomeIslandIndicator.transform.localPosition.y;

        environment = transform.Find("Environment").gameObject;
        environmentFog = environment.transform.Find("Fog").gameObject;
    }

    // Use this for initialization
    void Start () {
        // Runs on the first frame the object is active, which Awake delays by deactivating it.
        // playerUI was already loaded in Awake.
        playerUI.Init(UserState.CurrentPlayer, false);
	}

    public void StartAtIsland()
    {
        transform.position = MapViewPosition;
        // A content x of -homeX * 100 becomes a container x of -homeX in Update, which brings the
        // home island to local x 0. With home at 26, the content goes to -2600.
        scrollRect.content.transform.localPosition = new Vector3(-HomeIsland.transform.localPosition.x * 100f, scrollRect.content.transform.localPosition.y, scrollRect.content.transform.localPosition.z);
        SetIslandsOffsetToIslandView(false, HomeIsland);
        playerUI.Show(false);
        SetScroll(false);
    }

    public void GoFromWheelToMap()
    {
        transform.position = MapViewPosition;
        environmentFog.transform.localPosition = new Vector3(environmentFog.transform.localPosition.x, FogMapY, environmentFog.transform.localPosition.z);
        SetIslandsOffsetToMapView(true, HomeIsland);
        playerUI.Hide(false);
        TransitionCloud.transform.parent = GameManager.Instance.worldCamera.transform;
        TransitionCloud.gameObject.SetActive(true);
        Utils.DelayedCall(transform, 1.5f, () =>
            {
                TransitionCloud.gameObject.SetActive(false);
                TransitionCloud.transform.parent = gameObject.transform;
            });
        
        float scrollDelay = 2.6f;
        // Later visits jump straight to home. The first visit starts at the first island and pans
        // to home between 1.6 s and 3.6 s, so scrolling waits until 3.6 s.
        if (isMapShown)
            scrollRect.content.transform.localPosition = new Vector3(-HomeIsland.transform.localPosition.x * 100f, scrollRect.content.transform.localPosition.y, scrollRect.content.transform.localPosition.z);
        else
        {
            scrollRect.content.transform.localPosition = new Vector3(0, scrollRect.content.transform.localPosition.y, scrollRect.content.transform.localPosition.z);
            scrollRect.content.transform.DOLocalMoveX(-HomeIsland.transform.localPosition.x * 100f, 2f).SetDelay(1.6f).SetEase(Ease.InOutQuint);
            scrollDelay = 3.6f;
            isMapShown = true;
        }

        // Indicator fades in after the 1.6 s delay plus part of the 2 s pan; scrolling is enabled
        // only once a first visit's pan has ended, so a drag never fights it.
        Utils.DelayedCall(transform, 2f, () => { HomeIslandIndicator.DoFadeIn(0.7f); });
        Utils.DelayedCall(transform, scrollDelay, () => { SetScroll(true); });
    }

    public void GoFromWheelToIsland()
    {
        transform.position = MapViewPosition;
        environmentFog.transform.localPosition = new Vector3(environmentFog.transform.localPosition.x, FogIslandY, environmentFog.transform.localPosition.z);
        scrollRect.content.transform.localPosition = new Vector3(-HomeIsland.transform.localPosition.x * 100f, scrollRect.content.transform.localPosition.y, scrollRect.content.transform.localPosition.z);
        SetIslandsOffsetToIslandView(true, HomeIsland);
        islandViewManager.Show(2f);
        playerUI.Show(false);
        SetScroll(false);
        TransitionCloud.transform.parent = GameManager.Instance.worldCamera.transform;
        TransitionCloud.gameObject.SetActive(true);
        Utils.DelayedCall(transform, 1.5f, () =>
            {
                TransitionCloud.gameObject.SetActive(false);
                TransitionCloud.transform.parent = gameObject.transform;
            });
    }

    public void GoFromMapToIsland()
    {
        // Scrolling is turned off before the 0.7 s pan, so neither a drag nor ScrollRect inertia
        // can move the content during it.
        SetScroll(false);
        
        if (islandToView == null)
            islandToView = HomeIsland;

        GameObject goToIsland = islandToView;
        scrollRect.content.transform.DOLocalMoveX(-islandToView.transform.localPosition.x * 100f, 0.7f);
        GameManager.Instance.worldCamera.transform.DOMoveZ(IslandViewCameraZ, 0.7f);
        environmentFog.transform.DOLocalMoveY(FogIslandY, 0.7f);
        SetIslandsOffsetToIslandView(true, goToIsland);
        // Only the home island gets the indicator fade-out, the player UI and the island view. Any
        // other island is just zoomed to while its neighbours shift aside.
        if (goToIsland == HomeIsland)
        {
            HomeIslandIndicator.DoFadeOut(0.7f);
            Utils.DelayedCall(transform, 0.5f, () =>
            {
                playerUI.Show(true);
                islandViewManager.Show(0.5f);
            });
        }
    }

    public void GoFromIslandToMap()
    {
        if (islandToView == null)
            islandToView = HomeIsland;

        Vector3 newCamPos = new Vector3(islandToView.transform.position.x, 0, MapViewCameraZ);
        GameManager.Instance.worldCamera.transform.DOMove(newCamPos, 0.7f);
        environmentFog.transform.DOLocalMoveY(FogMapY, 0.7f);
        
        // The offsets are undone around the same island they were applied to, and only after that
        // is islandToView cleared.
        SetIslandsOffsetToMapView(true, islandToView);
        islandToView = null;
        playerUI.Hide(true);
        Utils.DelayedCall(transform, 0.5f, () =>
        {
            SetScroll(true);
            HomeIslandIndicator.DoFadeIn(0.7f);
        });

        isMapShown = true;
    }

    public void GoFromPreviousIslandToHomeIsland()
    {
        GoFromIslandToMap();
        // The 0.7 s wait matches the map tweens. islandToView is cleared again, so a scroll-item
        // click during the wait cannot send the trip anywhere but home.
        Utils.DelayedCall(transform, 0.7f, () =>
        {
            islandToView = null;
            GoFromMapToIsland();
        });
    }

    public void Dismiss()
    {
        TransitionCloud.transform.parent = GameManager.Instance.worldCamera.transform;
        TransitionCloud.gameObject.SetActive(true);
        TransitionCloud.transform.localPosition = new Vector3(-4.43f, -0.09f, 2.39f);
        TransitionCloud.transform.DOMoveX(6.64f, 0.5f);

        Utils.DelayedCall(transform, 0.3f, () =>
            {
                // Resets the offsets instantly, falling back to HomeIsland when islandToView is
                // null, before the object is deactivated during the 0.5 s cloud sweep.
                SetIslandsOffsetToMapView(false, islandToView);
                islandToView = null;
                TransitionCloud.transform.parent = transform;
                TransitionCloud.gameObject.SetActive(false);
                gameObject.SetActive(false);
            });

        islandViewManager.Dismiss();

        HomeIslandIndicator.DoFadeOut(0.1f);
        playerUI.Hide(false);
        SetScroll(false);
    }
    
    /// <summary>
    /// Islands before currIsland shift left 20 and islands after it shift right 20, because xOffset
    /// flips on reaching it. With A, B, C, D and C focused, A and B move to -20 and D to +20. If
    /// currIsland matches no island, all of them shift left. Nothing happens while the offset is
    /// already applied.
    /// </summary>
    void SetIslandsOffsetToIslandView(bool animate, GameObject currIsland)
    {
        if (!islandsOffset)
        {
            islandsOffset = true;

            float xOffset = -OtherIslandsOffsetX;
            foreach (GameObject island in islands)
            {
                if (island == currIsland)
                {
                    xOffset = OtherIslandsOffsetX;
                }
                else
                {
                    if (animate)
                        island.transform.DOLocalMoveX(xOffset, 0.7f).SetRelative().SetEase(Ease.InSine);
                    else
                        island.transform.localPosition = new Vector3(island.transform.localPosition.x + xOffset, island.transform.localPosition.y, island.transform.localPosition.z);
                }
            }
        }
    }

    /// <summary>
    /// The inverse shift is +20 before currIsland and -20 after it, so the layout is restored only
    /// when it gets the same island the island-view call used. A null island falls back to
    /// HomeIsland.
    /// </summary>
    void SetIslandsOffsetToMapView(bool animate, GameObject currIsland)
    {
        if (islandsOffset)
        {
            islandsOffset = false;

            float xOffset = OtherIslandsOffsetX;
            if (currIsland == null)
                currIsland = HomeIsland;

            foreach (GameObject island in islands)
            {
                if (island == currIsland)
                {
                    xOffset = -OtherIslandsOffsetX;
                }
                else
                {
                    if (animate)
                        island.transform.DOLocalMoveX(xOffset, 0.7f).SetRelative().SetEase(Ease.OutSine);
                    else
                        island.transform.localPosition = new Vector3(island.transform.localPosition.x + xOffset, island.transform.localPosition.y, island.transform.localPosition.z);
                }
            }
        }
    }

    public void StartTutorial() {

    }

	// Update is called once per frame
	void Update () {
        //fixes the islands scrolling to be relative to the background and not independently
        islandsContainer.transform.localPosition = new Vector3(scrollRect.content.localPosition.x * 0.01f, islandsContainer.transform.localPosition.y, islandsContainer.transform.localPosition.z);
        // The environment copies the container x, so the background and islands scroll together.
        // With content at -2600, both sit at -26.
        environment.transform.localPosition = new Vector3(islandsContainer.transform.localPosition.x, environment.transform.localPosition.y, environment.transform.localPosition.z);
    }

    /// <summary>
    /// Disabling the ScrollRect stops it from responding to drags and from moving the content by
    /// itself.
    /// </summary>
    public void SetScroll(bool state)
    {
        scrollRect.enabled = state;
    }

    /// <summary>
    /// Needs at least two history entries. The finished island is at Count - 2 and the new home
    /// island at Count - 1: with four entries these are islands[2] and islands[3].
    /// </summary>
    public void MoveToNextIsland(JSONObject rewardData)
    {
        currIsland = islands[UserState.CurrentPlayer.islandHistory.Count - 2];
        currIslandManager = currIsland.GetComponent<IslandManager>();
        newIsland = islands[UserState.CurrentPlayer.islandHistory.Count - 1];

        currIslandManager.PrepareWorshipperUpgrade();
        HomeIslandIndicator.gameObject.SetActive(false);
        playerUI.Hide(true);
        // Either reward path calls MoveToNextIslandRewardCallback when it finishes, and that
        // callback continues the sequence.
        if (rewardData.ContainsKey("spinPacks"))
            CommonAnimations.ReceiveSpinPacks(rewardData.GetInt("spinPacks"), true, true, MoveToNextIslandRewardCallback);
        else
        {
            ComboReward cr = AssetUtils.GetGameObject("UI/ComboUpgrade/ComboReward").GetComponent<ComboReward>();
            cr.Init(rewardData, "1");
            cr.Show(true);
            cr.Finished += MoveToNextIslandRewardCallback;
        }
    }

    /// <summary>
    /// Runs a fixed timeline from running sums in delay: upgrade at 0 s, zoom out at 3 s, pan at
    /// 3.5 s, unlock at 4.5 s, zoom in at 5.5 s, worshipper at 6.5 s and UI restore at 7.5 s.
    /// </summary>
    void MoveToNextIslandRewardCallback()
    {
        float delay = 0;
        currIslandManager.UpgradeWorshipper();
        delay += 3;
        Utils.DelayedCall(transform, delay, () =>
        {
            GameManager.Instance.worldCamera.transform.DOMoveZ(MapViewCameraZ, 0.7f);
            // The reset is centred on the finished island rather than HomeIsland, which now points
            // at the new island.
            SetIslandsOffsetToMapView(true, currIsland);
        });
        delay += 0.5f;
        Utils.DelayedCall(transform, delay, () =>
        {
            // A relative pan of -1300 content units becomes -13 for the container in Update, which
            // is exactly one island spacing.
            scrollRect.content.transform.DOLocalMoveX(-IslandSpacingX * 100f, 1f).SetRelative().SetEase(Ease.InOutSine);
        });
        delay += 1;
        Utils.DelayedCall(transform, delay, () =>
        {
            newIsland.GetComponent<IslandManager>().UnlockIsland();
        });
        delay += 1;
        Utils.DelayedCall(transform, delay, () =>
        {
            GameManager.Instance.worldCamera.transform.DOMoveZ(IslandViewCameraZ, 0.7f);
            SetIslandsOffsetToIslandView(true, newIsland);
        });
        delay += 1;
        Utils.DelayedCall(transform, delay, () =>
        {
            newIsland.GetComponent<IslandManager>().UnlockWorshipper();
        });
        delay += 1;
        Utils.DelayedCall(transform, delay, () =>
        {
            shouldDisplayMapTutorial = GameManager.Instance.ShouldShowMapTutorial();
            HomeIslandIndicator.gameObject.SetActive(true);
            playerUI.Show(true);
            // Passing worldPositionStays false keeps the UI's local offset, so it sits over the
            // new island as it did over its old parent.
            playerUI.transform.SetParent(newIsland.transform, false);
            HomeIslandIndicator.transform.SetParent(HomeIsland.transform);
            HomeIslandIndicator.transform.localPosition = Vector3.up * HomeIslandIndicator.transform.localPosition.y;
            islandViewManager.Init(UserState.CurrentPlayer, false, newIsland);
            islandViewManager.Show(0);
            DOVirtual.DelayedCall(0.1f, () =>
                {
                    UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.IslandComplete);
                    UIManager.Instance.EnableAutomaticUIUpdates();
                    // This assignment replaces the value set 0.1 s earlier.
                    shouldDisplayMapTutorial = !TutorialManager.Instance.IsTutorialStepCompleted(TutorialStep.NavigateToMap);
                    UIManager.Instance.navigationBar.CheckHiddenButtons();
                    UIManager.Instance.navigationBar.Show();
                    SocialManager.Instance.ReportIslandComplete();
                });
        });
    }

	/// <summary>
	/// On the map screen, a locked island shakes and an unlocked one opens in island view. On the
	/// island screen, with the shop closed and more than one visited island, a click returns to the
	/// map.
	/// </summary>
	public void AddIslandScrollItem (IslandManager islandManager) {
		Transform islandScrollItem = AssetUtils.GetGameObject ("Island/Map/IslandScrollItem").transform;
		// Local position and scale are saved because SetParent keeps world values by default, and
		// they are reapplied under the content.
		Vector3 localPositionScroll = islandScrollItem.localPosition;
		Vector3 localScaleScroll = islandScrollItem.localScale;
		islandScrollItem.SetParent ((Transform)this.scrollRect.content);
		// After SetParent the item is last, so index childCount - 2 puts it just before the
		// previous last child.
		islandScrollItem.SetSiblingIndex (this.scrollRect.content.childCount - 2);
		islandScrollItem.localPosition = localPositionScroll;
		islandScrollItem.localScale = localScaleScroll;
		islandScrollItem.GetComponentInChildren<UnityEngine.UI.Button> ().onClick.AddListener ( () => {
			if (GameManager.Instance.currentScreen == ScreenType.Map) {
				if (islandManager.isLocked) {
					islandManager.ShakeLock();
				} else {
					islandToView = islandManager.gameObject;
					GameManager.Instance.NavigationButtonPressed(SideNavigationButton.Island);
				}
			} else if (GameManager.Instance.currentScreen == ScreenType.Island && !GameManager.Instance.islandView.IslandShop.IsOpen && UserState.CurrentPlayer.islandHistory.Count > 1) {
				islandToView = islandManager.gameObject;
                GameManager.Instance.NavigationButtonPressed(SideNavigationButton.Map);
			}
		});
		// Padding is -9 times (childCount - 2): with five children it is -27.
		this.scrollRect.content.GetComponent<UnityEngine.UI.HorizontalLayoutGroup>().padding.right = -9 * (this.scrollRect.content.childCount - 2);
	}
}
