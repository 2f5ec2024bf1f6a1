using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using Boomlagoon.JSON;
using TMPro;
using Facebook.Unity;
using DG.Tweening;
#if RTL_TEXT_SUPPORTED
using RTLTMPro;
#endif


public class UIManager : MonoBehaviour
{

	private const int BASE_POPUP_SORTING_ORDER = 100;

	public bool IsUIInteractionsEnabled
	{
		get { return isUIInteractionsEnabled && popups.Count == 0 && popupsRoot.childCount == 0 && UIInteractionDisabledBy.Count == 0;	}
	}



    private bool isUIInteractionsEnabled = true;
	private OverlayUI overlayUI;

    private GameObject UIInteractionOverlay;
    private List<UIInteractionDisableKey> UIInteractionDisabledBy;
    
    private Transform popupsRoot;
	private List<GameObject> popups = new List<GameObject>() ;
	private List<GameObject> popupsWithOverlay = new List<GameObject>() ;
	private GameObject spinner;

	private static UIManager instance;
	public static UIManager Instance
	{
			get { return instance; }
	}

	private bool automaticUIUpdatesEnabled = false;
	public bool AutomaticUIUpdatesEnabled
	{
		get { return automaticUIUpdatesEnabled; }
	}

	private GameObject newFriendsPopup;

	private float lastSetBadgesTime = 0;

	public bool isLoginDialogShowing = false;

	private int currGoldBalance = -1;

	public ProgressBar goldBar;
	public ProgressBar gloryBar;
	public ResourceBar resourceBar;
	public NavigationSideBar navigationBar;

	void Awake()
	{
		instance = this;

		// UI updates should be enabled by default:
        // 	(1) At Boot, in case we have no Foiler update and we go directly to Intro.
        //	(2) At Foiler update, in case we have an unknown error and UI updates were to remain disabled.
		EnableAutomaticUIUpdates();

		resourceBar = AssetUtils.GetGameObject("UI/ResourceBar").GetComponent<ResourceBar>();
		resourceBar.Hide(false);
		goldBar = resourceBar.transform.Find("Canvas/Content/GoldBar").GetComponent<ProgressBar>();
		goldBar.maxDigits = 10;
		gloryBar = resourceBar.transform.Find("Canvas/Content/GloryBar").GetComponent<ProgressBar>();

		UserState.CurrentPlayer.cachedValues["ChargedTileCount"] = UserState.CurrentPlayer.ChargedTileCount;
		overlayUI = AssetUtils.GetGameObject("UI/OverlayUI").GetComponent<OverlayUI>();
		overlayUI.AddOnClick(PopCurrentPopupUI);

		UIInteractionOverlay = AssetUtils.GetGameObject("UI/DisableUIOverlay");
		UIInteractionOverlay.GetComponentInChildren<Canvas>().sortingOrder = 50;
		UIInteractionOverlay.SetActive(false);
		UIInteractionDisabledBy = new List<UIInteractionDisableKey>();

		popupsRoot = new GameObject().transform;
		popupsRoot.name = "PopupsRoot";
        popupsRoot.SetParent(GameObject.Find("UIRoot").transform, false);

		navigationBar = AssetUtils.GetGameObject("UI/NavigationSideBar/NavigationSideBar").GetComponent<NavigationSideBar>();

	}

	void Start()
	{
		navigationBar.Hide(false);

		goldBar.AnimatedValue = UserState.CurrentPlayer.goldBalance;

		navigationBar.SetBadge(SideNavigationButton.Wheel, UserState.CurrentPlayer.spinsBalance, false);

		UpdateGlory();
	}

	public void UpdateGlory(){
		if((int)UserState.CurrentPlayer.cachedValues["ChargedTileCount"] != UserState.CurrentPlayer.ChargedTileCount){
			gloryBar.AnimatedValue = gloryBar.MaxValue;
			UserState.CurrentPlayer.cachedValues["ChargedTileCount"] = UserState.CurrentPlayer.ChargedTileCount;
			return;
		}

		gloryBar.animationDuration = 1f;
		gloryBar.MaxValue = GameConfig.Instance.rouletteChargedTileGlory;
		gloryBar.AnimatedValue = UserState.CurrentPlayer.gloryPoints % GameConfig.Instance.rouletteChargedTileGlory;
	}

	public Vector3 GetCurrGloryPosition(){
		return gloryBar.transform.position + new Vector3(-1.5f, -0.45f);
	}

	void Update()
	{
		if (automaticUIUpdatesEnabled)
		{
			// Adjust progress bar:
			if (UserState.CurrentPlayer.goldBalance != currGoldBalance)
			{
				currGoldBalance = UserState.CurrentPlayer.goldBalance;
				goldBar.AnimatedValue = UserState.CurrentPlayer.goldBalance;
			}

			if (Time.time - lastSetBadgesTime > 1)
			{
				lastSetBadgesTime = Time.time;
				navigationBar.SetBadge(SideNavigationButton.Wheel, UserState.CurrentPlayer.spinsBalance, true);
				navigationBar.SetBadge(SideNavigationButton.Friends, UserState.CurrentPlayer.giftsPendingAmount, false);


				if (UserState.CurrentPlayer.currIsland.IslandComplete && !UserState.CurrentPlayer.isOnLastAvailableIsland())
				{
					navigationBar.SetBadge(SideNavigationButton.Island, 1);
				} else {
					navigationBar.SetBadge(SideNavigationButton.Island, IslandShop.AvailableItemsAmount());
				}
			}

		}

        // Global Android back button support: (for popup close / etc.)
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Only support if UI interactions are enabled:
            if (IsUIInteractionsEnabled)
            {
                if (GameManager.Instance.currentScreen == ScreenType.Island && GameManager.Instance.islandView.IslandShop.IsOpen)
                {
                    // Close shop:
                    GameManager.Instance.islandView.IslandShop.Close();
                }
                else if (GameManager.Instance.currentScreen == ScreenType.Wheel && GameManager.Instance.roulette.settings.IsOpen)
                {
                    GameManager.Instance.roulette.settings.Close();
                }
                else if (GameManager.Instance.roulette.specialOffer != null && GameManager.Instance.roulette.specialOffer.IsOpen)
                {
                    GameManager.Instance.roulette.specialOffer.Close();
                } else if (Leaderboard.Instance != null && Leaderboard.Instance.Visible){
					Leaderboard.Instance.Hide(true);
				}
                else if (GameManager.Instance.currentScreen == ScreenType.Island ||
                         GameManager.Instance.currentScreen == ScreenType.Map ||
                         GameManager.Instance.currentScreen == ScreenType.Shop ||
						 GameManager.Instance.currentScreen == ScreenType.Friends)
                {
                    navigationBar.GoTo(SideNavigationButton.Wheel);
                }				
            }
            else if (popupsRoot.childCount > 0)
            {
                PopCurrentPopupUI();
            }
        }
    }

	// collider objects should have a child object with collider and renderer
	public void MoveToLayer(GameObject obj, string layerName, string sortingLayerName)
	{
		Transform [] transforms = obj.GetComponentsInChildren<Transform>(true);

		foreach (Transform t in transforms)
		{
			t.gameObject.layer = LayerMask.NameToLayer(layerName);
		}

		Renderer [] rendererObjects = obj.GetComponentsInChildren<Renderer>(true);

		foreach(Renderer r in rendererObjects)
			r.sortingLayerName = sortingLayerName;
	}

	public void PushPopupUI(GameObject popupGO)
	{
        popupGO.transform.SetParent(popupsRoot);
    
        var ringIndex = popupsRoot.childCount;

        var popup = popupGO.GetComponent<Popup>();
        if (popup != null)
        {
            popup.SetSortingOrder(BASE_POPUP_SORTING_ORDER + ringIndex * 2);
        }
        
		overlayUI.SetSortingOrder(BASE_POPUP_SORTING_ORDER + ringIndex * 2 - 1);
	
		ShowOverlayUI(false);
	}

	public void PopPopupUI(GameObject popupGO)
	{
        if (popupGO.transform.parent == popupsRoot)
        {
            popupGO.transform.SetParent(null);
		}

        var ringIndex = popupsRoot.childCount;
        if (ringIndex == 0)
		{
			HideOverlayUI();
		}
		else
		{
            overlayUI.SetSortingOrder(BASE_POPUP_SORTING_ORDER + ringIndex * 2 - 1);
		}
	}
    
    public void PopCurrentPopupUI()
    {
        if (popupsRoot.childCount > 0)
        {
            GameObject popupGO = popupsRoot.GetChild(popupsRoot.childCount - 1).gameObject;
            Popup popup = popupGO.GetComponent<Popup>();
            if (popup != null)
            {
                if (popup.IsCloseBtnExists() && popup.closeOnBackgroundClick)
                {
                    popup.ClickCloseBtn();
                }
            }
        }
    }

    	public Inbox inbox;
	public void InitInbox()
	{
		GameObject inboxObj = AssetUtils.GetGameObject("UI/Inbox/Inbox");
		inbox = inboxObj.GetComponent<Inbox>();
		inbox.Hide(false);
		List<JSONObject> inboxMessages = new List<JSONObject>(UserState.CurrentPlayer.inboxMessages);
		inbox.Init(inboxMessages);
	}

	public void ShowInbox()
	{
		if (inbox == null)
			InitInbox();

			inbox.Show();
	}

	public void RemoveInboxReference()
	{
		inbox = null;
	}

	// Can be used to enable automatic updates:
	public void EnableAutomaticUIUpdates()
	{
		// Enable automatic updates:
		automaticUIUpdatesEnabled = true;
	}

	public void DisableAutomaticUIUpdates()
	{
		// Disable all outside activity on UI:
		automaticUIUpdatesEnabled = false;
	}

	public void ShowModalSpinner()
	{		
		if (!spinner)
		{
			spinner = new GameObject();
			spinner.name = "Spinner";
		}

		PushPopupUI(spinner);

		ShowOverlayUI(true);
	}

	public void HideModalSpinner()
	{
		if (spinner)
		{
			PopPopupUI(spinner);
            Utils.Destroy(spinner, 0);
            spinner = null;

			if (popupsRoot.childCount > 0)
			{
				ShowOverlayUI(false);
			}
		}
	}


	public void ShowOverlayUI(bool spinner)
	{
		overlayUI.Show(spinner);


	}

    public void HideOverlayUI()
    {
        // animateHide = true - for start overlay smooth hiding
        overlayUI.Hide(true);


	}

    public void DisableUIInteractions(UIInteractionDisableKey? key = null)
    {
	    Debug.Log("DisableUIInteractions (" + key + ")");
        isUIInteractionsEnabled = false;

        if (key.HasValue && !UIInteractionDisabledBy.Contains(key.Value))
        {
            UIInteractionDisabledBy.Add(key.Value);
            UIInteractionOverlay.SetActive(true);
        }
    }

    public void EnableUIInteractions(UIInteractionDisableKey? key = null)
    {
	    Debug.Log("EnableUIInteractions (" + key + ")");
        isUIInteractionsEnabled = true;

        if (key.HasValue)
        {
            UIInteractionDisabledBy.Remove(key.Value);
            if (UIInteractionDisabledBy.Count == 0)
            {
                UIInteractionOverlay.SetActive(false);
            }
        }
    }

    private bool isDestroyed = false;
    
    // If popupName is null then returns true if at least any popup is displaying
    public bool IsDisplayingPopup(string popupName = null)
    {
        if (isDestroyed || popupsRoot == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(popupName))
        {
            return popupsRoot.childCount > 0;
        }
        
        return popupsRoot.Find(popupName) != null;
    }


	public void ShowOutOfSpinsPopup()
	{
		string popupName = "OutOfSpinsPopup";
		if (IsDisplayingPopup(popupName))
			return;
		
		GameObject outOfSpinsPopup = AssetUtils.GetGameObject("UI/Popups/OutOfSpinsPopup");
		outOfSpinsPopup.name = popupName;

        outOfSpinsPopup.GetComponent<Popup>().AddOnMainBtnClick(delegate(){
		    ShowSpinsShopPopup();
		    outOfSpinsPopup.GetComponent<Popup>().Close();
		});
		
		PushPopupUI(outOfSpinsPopup);


	}

	public void ShowSpinsShopPopup()
	{
	    if (BootManager.IsFB && !FB.IsLoggedIn && Application.platform == RuntimePlatform.WebGLPlayer)
	    {
	        FacebookConnect.ConnectWithCallback(delegate(bool isConnected)
	        {
	            if (isConnected)
	            {
	                ShowSpinsShopPopup();
	            }
	        });
	        return;
	    }
	    
		GameObject go = AssetUtils.GetGameObject("UI/Shop/IAPPopupShop");
		go.name = "SpinsPackPopupShop";
		go.GetComponent<IAPPopupShop>().Init(ProductType.SpinsPack);
		Instance.PushPopupUI(go);
	}
	
	public void ShowGoldShopPopup()
	{	    
	    if (BootManager.IsFB && !FB.IsLoggedIn && Application.platform == RuntimePlatform.WebGLPlayer)
	    {
	        FacebookConnect.ConnectWithCallback(delegate(bool isConnected)
	        {
	            if (isConnected)
	            {
	                ShowGoldShopPopup();
	            }
	        });
	        return;
	    }

		GameObject go = AssetUtils.GetGameObject("UI/Shop/IAPPopupShop");
		go.name = "GoldPopupShop";
		go.GetComponent<IAPPopupShop>().Init(ProductType.Gold);
		Instance.PushPopupUI(go);
	}
	
	public void ShowSyranorPurchasesPopup()
	{
		// If already beeing displayed (for example: winning spins and thenm spinning again) then return, can't display 2 popups of the same name:
		string popupName = "SyranorPurchasesPopup";
		if (IsDisplayingPopup(popupName))
			return;
		
		GameObject popupGO = AssetUtils.GetGameObject("UI/Popups/SyranorPurchasesPopup");
		popupGO.name = popupName;


		GameManager.Instance.isSyranorPurchasesAnimationShown = true;
		Popup popup = popupGO.GetComponent<Popup>();
		popup.AddOnMainBtnClick(delegate() {        
			UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Shop);
			UIManager.Instance.DisableAutomaticUIUpdates();
			Singleton<NetworkManager>.Instance.ConsumeSyranorPurchases((NetworkResponse r) => {
				Action closeAction = () => {
					// Enable any UI behavior:
					GameManager.Instance.islandView.IslandShop.Init(GameManager.Instance.islandView.IslandManager.islandState.islandName);
					UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Shop);
					UIManager.Instance.EnableAutomaticUIUpdates();

				};
				if(r.IsSuccessful){					
					if (r.ResponseData.GetBoolean("haveSpecialOffer"))
					{
						SpecialOffer.PlayComboRewardAnimation(r.ResponseData.GetObject("reward"), closeAction);
					}
					else
					{
						if(r.ResponseData.GetObject("reward").ContainsKey("spinPacks")){
							CommonAnimations.ReceiveSpinPacks(r.ResponseData.GetObject("reward").GetInt("spinPacks"), true, true, closeAction);
						} else if(r.ResponseData.GetObject("reward").ContainsKey("gold")){
							IAPStoreItemBehaviour.PlayAnimation(ProductType.Gold, r.ResponseData.GetObject("reward").GetInt("gold"), 2, closeAction);
						} else {
							closeAction();
						}

					}
				} else {
					closeAction();
				}
				GameManager.Instance.isSyranorPurchasesAnimationShown = false;
				popup.Close();
			});
		});

		Instance.PushPopupUI(popupGO);
	}
	
	public void ShowGetFreeSpinPackPopup(bool IsInstallFromWebReward = false)
	{		
		Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.free_spins_popup);

		string popupName = "GetFreeSpins";
		if (IsDisplayingPopup(popupName))
			return;

		GameObject getFreeSpinsPopup = AssetUtils.GetGameObject("UI/Popups/GetFreeSpins");        
		getFreeSpinsPopup.name = popupName;

		var text = getFreeSpinsPopup.transform.Find("Canvas/Frame/Text").GetComponent<KZText>();

		if(IsInstallFromWebReward)
		{
			text.text = Localize.Get("install_gift");
		}
		else
		{
			text.text = Localize.Get("welcome_gift");
		}

		var buttonText = getFreeSpinsPopup.transform.Find("Canvas/Frame/Button/Text").GetComponent<KZText>();
		buttonText.text = string.Format(Localize.Get("get_x_spins"), UserState.CurrentPlayer.SpinsMax);

		getFreeSpinsPopup.GetComponent<Popup>().AddOnMainBtnClick(delegate() {
			Singleton<NetworkManager>.Instance.GetFreeSpins(IsInstallFromWebReward, (NetworkResponse r) => {

						if(IsInstallFromWebReward)
						{
							if(r.IsSuccessful)
							{
								PlayerPrefs.DeleteKey("ShouldReceiveInstallFromWebReward");

								int rateStateIndex = 0;
								foreach(int value in GameConfig.Instance.rateUsPopupBuildingsPurchased)
								{
									if(UserState.CurrentPlayer.buildingsPurchased >= value)
									{
										rateStateIndex++;
									}
								}
								rateStateIndex = Mathf.Min(rateStateIndex, GameConfig.Instance.rateUsPopupBuildingsPurchased.Count - 1);

								// INSTALL_FROM_WEB getFreeSpinPopup only appears when rate popup is in initial state (0)
								Singleton<NetworkManager>.Instance.SetRatePopupState(rateStateIndex);

							}
							else
							{
								if(r.FailureReason == "already_got_install_from_web_reward")
								{
									PlayerPrefs.DeleteKey("ShouldReceiveInstallFromWebReward");
								}
							}
						}

						// If free spins package received (let server say if received or not - offline event):
						getFreeSpinsPopup.GetComponent<Popup>().Close();
						if (r.IsSuccessful)
						{
							CommonAnimations.PlayAnimationByPrize(1, PrizeType.SpinsPack, new Action(GameManager.Instance.ShowNextPopup));
						}
					});
		});

		PushPopupUI(getFreeSpinsPopup);

	}

	public void InitNewFriendsPopup()
	{		
		newFriendsPopup = AssetUtils.GetGameObject("UI/Popups/NewFriends");
		var newFriends = newFriendsPopup.GetComponent<NewFriends>();
		newFriends.gameObject.name = "NewFriends";
		newFriends.Init(UserState.CurrentPlayer.newFbFriends);
	}

	public void ShowNewFriendsPopup()
	{
		if (newFriendsPopup == null) return;
		newFriendsPopup.GetComponent<NewFriends>().Show();
		PushPopupUI(newFriendsPopup);
	}

    // allowNameDialog - let show login name dialog in case if FB account is not connected, otherwise just close this popup
    public void ShowLoginDialog(bool allowNameDialog=true)
	{
		string popupName = "FBConnect";
		if (IsDisplayingPopup(popupName))
			return;

	    if (FacebookConnect.IsSupported)	        
	    {
            Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.fb_connect_popup);

	        Popup popup = AssetUtils.GetGameObject("UI/Popups/FBConnect").GetComponent<Popup>();
	        popup.name = popupName;

	        KZText buttonText = popup.transform.Find("Canvas/Frame/Text").GetComponent<KZText>();
	        GameObject rewardImage = popup.transform.Find(string.Format("Canvas/Frame/{0}Image", GameConfig.Instance.fbConnectReward.type)).gameObject;
	        rewardImage.SetActive(true);

	        buttonText.text = string.Format(Localize.Get("x_free_spins"), GameConfig.Instance.fbConnectReward.amount * UserState.CurrentPlayer.SpinsMax);

            
	        popup.AddOnMainBtnClick(delegate() {
	            FacebookConnect.ConnectWithCallback(delegate(bool connectResult)
	            {
	                if (!isDestroyed)
	                {
	                    if (connectResult)
	                    {
	                        GameManager.Instance.ShowNextPopup();
	                    }
	                    else
	                    {
	                        if (allowNameDialog)
	                        {
	                            ShowLoginNameDialog();
	                        }
	                    }
	                    popup.Close();
	                }
	            });
	        });


	        popup.AddOnCloseBtnClick(delegate()
	        {
	            if (!FB.IsLoggedIn && allowNameDialog)
	            {
	                ShowLoginNameDialog();
	            }
	        });

	        PushPopupUI(popup.gameObject);
	        GameManager.Instance.isLoginDialogShown = true;
	    }
	    // If not a FB device - just show enter name dialog:
	    else if (allowNameDialog)
	    {
	        ShowLoginNameDialog();
	    }
	}

	private void ShowLoginNameDialog() {
		string popupName = "EnterName";
		if (IsDisplayingPopup(popupName))
			return;

		GameObject go = AssetUtils.GetGameObject("UI/Popups/EnterName");
		go.name = popupName;

		PushPopupUI(go);
		isLoginDialogShowing = true;

	}
	
   
    public void ShowConsumeCouponDialog()
    {		
        string popupName = "ConsumeCoupon";
        if (IsDisplayingPopup(popupName))
            return;
        GameObject go = AssetUtils.GetGameObject("UI/Popups/ConsumeCoupon");
        go.name = popupName;
        PushPopupUI(go);
    }


	
	public void ShowSpinPacksPopup()
	{
		string popupName = "SpinPackPopup";
		if (IsDisplayingPopup(popupName))
			return;
		
		GameObject spinPackPopup = AssetUtils.GetGameObject("UI/Popups/SpinPackPopup");
		spinPackPopup.name = popupName;
		PushPopupUI(spinPackPopup);
		
		// If in roulette scene, init closed position of this replica to the original spin pack instance in roulette scene:
		if(GameManager.Instance.currentScreen == ScreenType.Wheel){
			SpinPackPopup popup = spinPackPopup.GetComponent<SpinPackPopup>();
			SpinPackIcon spinPackIcon = GameManager.Instance.roulette.spinPack;
			popup.SetClosedPosition(spinPackIcon.transform.position);
			spinPackIcon.ToInvisible();

			popup.AddOnCloseBtnClick(delegate(){
				spinPackIcon.ToVisible();
			});
		}
	}

    
	public void ShowFBInvitePopup()
	{		
		string popupName = "FBInvitePopup";
		if (IsDisplayingPopup(popupName))
			return;

		GameObject go = AssetUtils.GetGameObject("UI/Popups/FBInvitePopup");

		KZText buttonText = go.transform.Find("Canvas/Frame/Text").GetComponent<KZText>();
		buttonText.text = string.Format(Localize.Get("fb_invite_content_spins"), GameConfig.Instance.newFBFriendReward.amount * UserState.CurrentPlayer.SpinsMax);

		go.name = popupName;

		Popup popup = go.GetComponent<Popup>();
        popup.AddOnMainBtnClick(FacebookConnect.Invite);
		popup.AddOnMainBtnClick(popup.ClickCloseBtn);
		PushPopupUI(go);
	}

	public void RateGame(){
        Application.OpenURL("market://details?id=com.telnotix.greedygods");
	}

	public void OpenFacebookPage()
	{
		string url="fb://profile/FACEBOOK_PAGE_ID";
		if (Application.platform == RuntimePlatform.Android)
		{
			url="fb://facewebmodal/f?href=https://www.facebook.com/examplegamepage/";
		}
		float before = Time.timeSinceLevelLoad;

		// Try FB native page
		Application.OpenURL(url);

		// If failed, try browser page
		if(Time.timeSinceLevelLoad - before <= 1f)
			Application.OpenURL("https://www.facebook.com/examplegamepage/");
	}

	void OnDestroy(){
		isDestroyed = true;
	}
}
