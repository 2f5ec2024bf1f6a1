/*
 * Builds a sliding leaderboard panel with a friends tab and a global tab. Rows come from a server
 * leaderboard reply and, when the player is logged in to Facebook, from a list of friends who can
 * be invited. Create instantiates the prefab and hides it at once, and Awake sizes the scroll view
 * and backgrounds to the UI camera, loads the sprite atlas and wires the buttons. Show moves the
 * wheel or map aside, slides the panel in and calls Init, which destroys old rows and starts two
 * requests whose joined result lets initItems build both tabs. SetTab toggles which row list is
 * active, and Hide reverses Show.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using DarkTonic.MasterAudio;
using DG.Tweening;
using Facebook.Unity;
using Boomlagoon.JSON;

public class Leaderboard : MonoBehaviour {
	public bool Visible {get; private set;}
	/// <summary>
	/// Set in Awake, so it points to the most recently awakened leaderboard.
	/// </summary>
	public static Leaderboard Instance {get; private set;}

	[SerializeField] private Image m_topGoldLine;
	[SerializeField] private Image m_backgroundTop;
	[SerializeField] private Image m_backgroundBottom;
	[SerializeField] private ScrollRect m_scrollView;
	[SerializeField] private RectTransform m_scrollContent;
	/// <summary>
	/// Indexed by a tab's first three entries (0 to 2) when podium items are placed, so it needs at
	/// least three positions.
	/// </summary>
	[SerializeField] private Vector3[] m_podiumFriendPositions;
	/// <summary>
	/// Row colours cycle through this array by modulo, and the connect row reads index 1 directly,
	/// so it needs at least two entries.
	/// </summary>
	[SerializeField] private Color[] m_backgroundColors;
	[SerializeField] private Image m_gradient;
	[SerializeField] private Button m_closeButton;
	[SerializeField] private Button m_friendsTabButton;
	[SerializeField] private Button m_globalTabButton;
	[SerializeField] private OverlayUI m_overlayUI;
	/// <summary>
	/// Maps each atlas sprite name to its sprite; filled in Awake with Dictionary.Add, which throws
	/// if the atlas holds two sprites with the same name. SetTab needs the "top_tab" and
	/// "top_tab_pressed" keys.
	/// </summary>
	private Dictionary<string, Sprite> m_spriteAtlas = new Dictionary<string, Sprite>();
	/// <summary>
	/// Local Y of the panel root when fully shown and when hidden; the show and hide tweens move
	/// between these two values.
	/// </summary>
	private const float ShowPositionY = 0f;
	private const float HidePositionY = -20f;
	/// <summary>
	/// Starts as Friends, the enum default, so the first SetTab call after a build must be forced.
	/// </summary>
	private Tab m_currentTab;
	public enum Tab{Friends, Global}
	/// <summary>
	/// Every object created for a tab, including podium entries and the separator, invite or
	/// connect rows on the friends side; Init destroys them all before rebuilding.
	/// </summary>
	private List<GameObject> m_friendsItems = new List<GameObject>();
	private List<GameObject> m_globalItems = new List<GameObject>();
	/// <summary>
	/// True while a Show or Hide tween moves the panel, so the scroll listener does not clamp the
	/// content against the animation.
	/// </summary>
	private bool m_onAutoMove;
	/// <summary>
	/// Incremented by each Init; callbacks compare their captured copy with it and drop replies
	/// from an earlier Init.
	/// </summary>
	private int m_initCount;

	public static Leaderboard Create() {
		// Callers get null on WebGL when BootManager.IsSyranor is set and must handle that.
		if (BootManager.IsSyranor && Application.platform == RuntimePlatform.WebGLPlayer) {
			return null;
		}

		Leaderboard leaderboard = null;

		leaderboard = AssetUtils.GetGameObject("UI/Leaderboard/Leaderboard").GetComponent<Leaderboard>();
		// Awake has already set Visible to true, so the guard in Hide lets this call through: the
		// panel is deactivated and parked at HidePositionY without animation.
		leaderboard.Hide(false);

		return leaderboard;
	}

	private void Awake() {
		Instance = this;

		// Starting as visible lets the first Hide(false) from Create take effect.
		this.Visible = true;
		m_onAutoMove = false;

		m_overlayUI.GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;

		Rect screenSize = GameManager.Instance.uiCamera.pixelRect;

		// Width converts screen pixels to world units, then to local units. For example, 1080
		// pixels at 100 pixels per unit and a lossy scale of 0.01 gives 1080 / 100 / 0.01 = 1080.
		// Height uses the camera's orthographic size times 1.8, divided by the vertical lossy
		// scale.
		m_scrollView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenSize.width / GameManager.Instance.UIPixelsPerUnit() / m_scrollView.GetComponent<RectTransform>().lossyScale.x);
		m_scrollView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GameManager.Instance.uiCamera.orthographicSize / m_scrollView.GetComponent<RectTransform>().lossyScale.y * 1.8f);

		m_topGoldLine.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenSize.width / GameManager.Instance.UIPixelsPerUnit() / m_topGoldLine.rectTransform.lossyScale.x);
		m_backgroundTop.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenSize.width / GameManager.Instance.UIPixelsPerUnit() / m_backgroundTop.rectTransform.lossyScale.x);
		m_backgroundBottom.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenSize.width / GameManager.Instance.UIPixelsPerUnit() / m_backgroundBottom.rectTransform.lossyScale.x);

		m_spriteAtlas.Clear();

		foreach( Sprite sprite in AssetUtils.GetSpritesFromAtlas("UI/Leaderboard/LeaderboardAtlas") ){
			m_spriteAtlas.Add( sprite.name, sprite );
		}

		// On every scroll change, the resource bar is hidden once the gold line's world Y reaches
		// 4.2 and shown below that. The content's world Y is kept from dropping under 5.78, except
		// while a tween is running.
		m_scrollView.onValueChanged.AddListener((Vector2 v2) => {
			if (m_topGoldLine.transform.position.y >= 4.2f) {
				UIManager.Instance.resourceBar.Hide(true);
			} else {
				UIManager.Instance.resourceBar.Show();
			}

			if (m_scrollContent.position.y < 5.78f && !m_onAutoMove) {
				m_scrollContent.position = new Vector3(m_scrollContent.position.x, 5.78f, m_scrollContent.position.z);
			}
		});

		m_closeButton.onClick.AddListener(() => {
			this.Hide(true);
		});

		m_friendsTabButton.onClick.AddListener(() => {
			SetTab(Tab.Friends);
		});

		m_globalTabButton.onClick.AddListener(() => {
			SetTab(Tab.Global);
		});
	}

	private void Start() {
		// Passing false keeps the prefab's local position, rotation and scale under UIRoot instead
		// of preserving its world placement.
		transform.SetParent(GameObject.Find("UIRoot").transform, false);
		this.GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
		transform.Find("Bottom").GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
	}

	public void Init() {
		foreach ( GameObject friendsItem in m_friendsItems ) {
			Utils.Destroy(friendsItem);
		}

		foreach ( GameObject globalItem in m_globalItems ) {
			Utils.Destroy(globalItem);
		}

		m_friendsItems.Clear();
		m_globalItems.Clear();

		// The overlay stays up while both requests are pending; initItems hides it when it
		// finishes.
		m_overlayUI.Show(true);

		// Two requests are joined through these flags. Whichever callback finishes second calls
		// initItems, unless Init has run again since (the panel shown again before the replies).
		// When the player is not logged in there is nothing to invite, so that side counts as
		// finished from the start.
		int initNumber = ++m_initCount;
		bool getInviteableDone = !FB.IsLoggedIn;
		bool getFriendsDone = false;

		// Stays empty when the player is not logged in, since the invite request is never started
		// then.
		JSONArray inviteableFriends = new JSONArray();


		JSONObject friendGiftsSentTimes = null;
		JSONArray friendGiftsSentPending = null;
		JSONObject friendGiftsReceivePending = null;
		JSONArray friendsLeaderboardArray = null;
		JSONArray globalLeaderboardArray = null;
		int selfRankingPosition = -1;

		if (!getInviteableDone) {
			FacebookConnect.GetInviteableFriends(delegate(JSONArray inviteableFriendsResponse) {
				inviteableFriends = inviteableFriendsResponse;
				getInviteableDone = true;
				if (getFriendsDone && initNumber == m_initCount) {
					initItems(globalLeaderboardArray, friendsLeaderboardArray, friendGiftsReceivePending, friendGiftsSentPending, friendGiftsSentTimes, selfRankingPosition, inviteableFriends);
				}
			});
		}

		Singleton<NetworkManager>.Instance.GetFriendsLeaderboard(delegate(NetworkResponse response) {
			friendGiftsSentTimes = response.ResponseData.GetObject("friendGiftsSentTimes");
			friendGiftsSentPending = response.ResponseData.GetArray("friendGiftsSentPending");
			friendGiftsReceivePending = response.ResponseData.GetObject("friendGiftsReceivePending");
			// The friends list is used only when logged in, and a missing "global" key yields an
			// empty global tab rather than a failed lookup.
			friendsLeaderboardArray = FB.IsLoggedIn ? response.ResponseData.GetArray("friends") : new JSONArray();
			globalLeaderboardArray = response.ResponseData.ContainsKey("global") ? response.ResponseData.GetArray("global") : new JSONArray();

			selfRankingPosition = response.ResponseData.GetInt("selfRankingPosition");

			getFriendsDone = true;
			if (getInviteableDone && initNumber == m_initCount) {
				initItems(globalLeaderboardArray, friendsLeaderboardArray, friendGiftsReceivePending, friendGiftsSentPending, friendGiftsSentTimes, selfRankingPosition, inviteableFriends);
			}
		});
	}

	/// <summary>
	/// Builds rows for both tabs in enum order, Friends then Global, numbering each tab from zero.
	/// The first three entries of a tab also get podium items. The friends tab then ends with
	/// either a separator plus invite rows or a connect row, depending on the login state.
	/// </summary>
	private void initItems( JSONArray globalLeaderboardArray, JSONArray friendsLeaderboardArray, JSONObject friendGiftsReceivePending, JSONArray friendGiftsSentPending, JSONObject friendGiftsSentTimes, int selfRankingPosition, JSONArray inviteableFriends){
		foreach (Tab tab in (Tab[])Enum.GetValues(typeof(Tab))) {
			int posFriends = 0;
			JSONArray friendsLeaderboard = ((int)tab == (int)Tab.Friends)? friendsLeaderboardArray : globalLeaderboardArray;
			foreach ( JSONValue item in friendsLeaderboard ) {
				UserState userState = new UserState();
				userState.InitFromJson(item.Obj, false);

				string friendItem = "";
				// The player's own global row uses the "Me" prefab only when their rank is above
				// 99. For example, with selfRankingPosition 250 it shows 250 instead of the list
				// position.
				if (UserState.CurrentPlayer.userID.Equals(userState.userID) && selfRankingPosition > 99 && (int)tab == (int)Tab.Global) {
					friendItem = "LeaderboardItemGlobalMe";
				} else if ((int)tab == (int)Tab.Global) {
					friendItem = "LeaderboardItemGlobal";
				} else {
					friendItem = "LeaderboardItemFriend";
				}

				LeaderboardFriend friend = AssetUtils.GetGameObject(string.Format("UI/Leaderboard/{0}", friendItem)).GetComponent<LeaderboardFriend>();
				// Scale and local position are saved and restored because SetParent keeps world
				// placement by default, which would change the prefab's local values under the
				// content.
				Vector3 scale = friend.transform.localScale;
				Vector3 position = friend.transform.localPosition;
				friend.transform.SetParent(m_scrollContent);
				friend.transform.localScale = scale;
				friend.transform.localPosition = position;

				if ((int)tab == (int)Tab.Friends) {
					m_friendsItems.Add(friend.gameObject);
				} else {
					m_globalItems.Add(friend.gameObject);
				}

				// Zero when the server reply has no send time for this user.
				int giftTime = friendGiftsSentTimes.ContainsKey(userState.userID) ? friendGiftsSentTimes.GetInt(userState.userID) : 0;

				bool sent = false;
				// Marks the gift as already sent when the user's id appears anywhere in the
				// pending list.
				foreach ( JSONValue sendableFriend in friendGiftsSentPending ) {
					string userId = sendableFriend.Str;
					if ( userId == userState.userID){
						sent = true;
					}
				}

				// Podium items go under the content's "Top" child at the position for this entry's
				// index.
				if ( posFriends < 3) {
					GameObject podiumFriend = AssetUtils.GetGameObject("UI/Leaderboard/LeaderboardItemPodium");
					scale = podiumFriend.transform.localScale;
					podiumFriend.transform.SetParent(m_scrollContent.Find("Top"));
					podiumFriend.transform.localScale = scale;
					podiumFriend.transform.localPosition = m_podiumFriendPositions[posFriends];

					if ((int)tab == (int)Tab.Friends) {
						m_friendsItems.Add(podiumFriend.gameObject);
					} else {
						m_globalItems.Add(podiumFriend.gameObject);
					}

					// The name is shortened to its first word plus the initial of its last word,
					// so "alpha beta gamma" becomes "alpha g"; a single word is kept whole.
					string[] name = userState.userName.Trim().Split(new char[] {' '});
					string reducedName = name.Length == 1 ? name[0] : string.Format("{0} {1}", name[0], name[name.Length - 1][0]);
					podiumFriend.transform.Find("PlayerName").GetComponent<KZText>().text = reducedName;


					// Shows the island icon until the row reports its downloaded picture; the
					// handler below then swaps in a sprite built from that texture.
					podiumFriend.transform.Find("PlayerImage/IconMask/Icon").GetComponent<Image>().sprite = PlayerUI.PlayerIconsAtlas["player_icon_" + userState.currIsland.islandName];

					friend.OnPlayerImageReceived += delegate(Texture2D texture) {
						podiumFriend.transform.Find("PlayerImage/IconMask/Icon").GetComponent<Image>().sprite = Sprite.Create(texture,new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					};

				}

				// The colour index (posFriends + 1) % length alternates between entries; with two
				// colours, positions 0, 1 and 2 use colours 1, 0 and 1. The rank shown is
				// posFriends + 1, except for the player's own global row described above.
				friend.Init(userState, giftTime, sent, friendGiftsReceivePending.ContainsKey(userState.userID), (int)tab == (int)Tab.Friends, m_backgroundColors[(posFriends + 1) % m_backgroundColors.Length], UserState.CurrentPlayer.userID.Equals(userState.userID) && selfRankingPosition > 99 && (int)tab == (int)Tab.Global ? selfRankingPosition : posFriends + 1, m_spriteAtlas);
				posFriends++;
			}
		}

		if (FB.IsLoggedIn) {
			GameObject inviteFriends = AssetUtils.GetGameObject("UI/Leaderboard/LeaderboardItemSeparator");
			Vector3 scaleSeparator = inviteFriends.transform.localScale;
			Vector3 positionSeparator = inviteFriends.transform.localPosition;
			inviteFriends.transform.SetParent(m_scrollContent);
			inviteFriends.transform.localScale = scaleSeparator;
			inviteFriends.transform.localPosition = positionSeparator;
			m_friendsItems.Add(inviteFriends);
			// The separator continues the colour cycle from the friends item count, which includes
			// podium objects. The same colour is reused for the top and bottom backgrounds.
			Color backgroundColorSeparator = m_backgroundColors[(m_friendsItems.Count + 1) % m_backgroundColors.Length];
			inviteFriends.transform.Find("Background").GetComponent<Image>().color = backgroundColorSeparator;

			m_backgroundTop.color = backgroundColorSeparator;
			m_backgroundBottom.color = backgroundColorSeparator;

			KZText inviteText = inviteFriends.transform.Find("Text").GetComponent<KZText>();
			// The reward shown is the configured amount multiplied by the player's SpinsMax.
			inviteText.text = string.Format(Localize.Get("fb_invite_content_spins"), GameConfig.Instance.newFBFriendReward.amount * UserState.CurrentPlayer.SpinsMax);


			// Numbering continues after the existing friends items, so the invite rows keep
			// cycling colours from where the separator left off.
			int pos = m_friendsItems.Count + 1;
			foreach ( JSONValue item in inviteableFriends ) {
				LeaderboardFriend inviteableFriend = AssetUtils.GetGameObject("UI/Leaderboard/LeaderboardItemFriendInvite").GetComponent<LeaderboardFriend>();
				Vector3 scale = inviteableFriend.transform.localScale;
				Vector3 position = inviteableFriend.transform.localPosition;
				inviteableFriend.transform.SetParent(m_scrollContent);
				inviteableFriend.transform.localScale = scale;
				inviteableFriend.transform.localPosition = position;
				m_friendsItems.Add(inviteableFriend.gameObject);

				string id = item.Obj.GetString("id");
				string name = item.Obj.GetString("name");
				string picture = null;
				// The picture stays null when there is no "url" key; otherwise escaped "\/"
				// sequences are turned back into "/".
				JSONObject jsonPicture = item.Obj.GetObject("picture").GetObject("data");
				if (jsonPicture.ContainsKey("url")) {
					picture = jsonPicture.GetString("url").Replace("\\/", "/");
				}

				inviteableFriend.initInviteable(id, name, picture, m_backgroundColors[(pos + 1) % m_backgroundColors.Length], m_spriteAtlas);
				pos++;
			}

		} else {
			GameObject connectFBItem = AssetUtils.GetGameObject("UI/Leaderboard/LeaderboardItemFBConnect");
			Vector3 scaleConnect = connectFBItem.transform.localScale;
			Vector3 positionConnect = connectFBItem.transform.localPosition;
			connectFBItem.transform.SetParent(m_scrollContent);
			connectFBItem.transform.localScale = scaleConnect;
			connectFBItem.transform.localPosition = positionConnect;
			m_friendsItems.Add(connectFBItem);
			Color backgroundColorSeparator = m_backgroundColors[1];
			connectFBItem.transform.Find("Background").GetComponent<Image>().color = backgroundColorSeparator;

			m_backgroundTop.color = backgroundColorSeparator;
			m_backgroundBottom.color = backgroundColorSeparator;

			// Activates the child named after the reward type followed by "Icon".
			GameObject icon = connectFBItem.transform.Find(GameConfig.Instance.fbConnectReward.type.ToString() + "Icon").gameObject;
			icon.SetActive(true);
			KZText inviteText = connectFBItem.transform.Find("Text").GetComponent<KZText>();
			inviteText.text = string.Format(Localize.Get("leaderboard_fb_connect_content_spins"), GameConfig.Instance.fbConnectReward.amount * UserState.CurrentPlayer.SpinsMax);

			Button connectFBButton = connectFBItem.transform.Find("Button").GetComponent<Button>();
			// Init runs again whatever connectResult is, rebuilding both tabs for the new login
			// state; the bumped m_initCount discards replies still pending from the earlier build.
			connectFBButton.onClick.AddListener(delegate() {
				FacebookConnect.ConnectWithCallback(delegate(bool connectResult) {
					Init();
				});
			});
		}
		// Moving the bottom background after all rows keeps it last among the content's siblings.
		m_backgroundBottom.transform.SetAsLastSibling();
		m_overlayUI.Hide(true);
		// Forced because m_currentTab may already be Friends, and the new rows still need their
		// active state set.
		SetTab(Tab.Friends, true);
	}

	/// <summary>
	/// Without force, selecting the current tab again does nothing. Otherwise it activates one item
	/// list, deactivates the other and swaps each tab button's sprite and on or off label.
	/// </summary>
	private void SetTab(Tab tab, bool force = false) {
		if ( m_currentTab == tab && !force){
			return;
		}

		m_currentTab = tab;

		foreach ( GameObject friendsItem in m_friendsItems ) {
			friendsItem.SetActive(m_currentTab == Tab.Friends);
		}

		foreach ( GameObject globalItem in m_globalItems ) {
			globalItem.SetActive(m_currentTab == Tab.Global);
		}

		m_friendsTabButton.GetComponent<Image>().sprite = m_spriteAtlas[((int)m_currentTab == (int)Tab.Friends)? "top_tab_pressed" : "top_tab"];
		m_friendsTabButton.transform.Find("OffText").gameObject.SetActive(m_currentTab != Tab.Friends);
		m_friendsTabButton.transform.Find("OnText").gameObject.SetActive(m_currentTab == Tab.Friends);

		m_globalTabButton.GetComponent<Image>().sprite = m_spriteAtlas[(m_currentTab == Tab.Global)? "top_tab_pressed" : "top_tab"];
		m_globalTabButton.transform.Find("OffText").gameObject.SetActive(m_currentTab != Tab.Global);
		m_globalTabButton.transform.Find("OnText").gameObject.SetActive(m_currentTab == Tab.Global);
	}

	/// <summary>
	/// The animated path locks UI interaction, sends the content back to local Y 0, and after 0.2 s
	/// fades the gradient and slides the panel down, deactivating it at the end. Interaction is
	/// re-enabled by the wheel branch after 0.8 s or by the map tween for the island and map
	/// screens. The instant path sets the same end state directly.
	/// </summary>
	public void Hide(bool animate) {
		if (this.Visible) {

			this.Visible = false;

			if (animate) {
				UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
				m_scrollContent.transform.DOLocalMoveY(0f, 0.6f).SetEase(Ease.InCubic);

				m_onAutoMove = true;
				DOVirtual.DelayedCall(0.2f, delegate() {
					SetGradientAlpha(0f, true);
					this.transform.DOLocalMoveY(HidePositionY, 0.7f).SetEase(Ease.InCubic).OnComplete( () => {
						this.gameObject.SetActive(false);
						m_onAutoMove = false;
					});

					MasterAudio.PlaySoundAndForget("ui_close");
				}, false);

				if (GameManager.Instance.currentScreen == ScreenType.Wheel) {
					GameManager.Instance.roulette.GoFromShopToWheel(false);
					GameManager.Instance.roulette.Show(true);
					DOVirtual.DelayedCall(0.8f, delegate() {
						UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
					});
				} else if (GameManager.Instance.currentScreen == ScreenType.Island || GameManager.Instance.currentScreen == ScreenType.Map) {
					GameManager.Instance.islandView.Show(0.9f);
					MapManager.Instance.transform.DOLocalMoveY(0f, 0.7f).SetEase(Ease.OutSine).SetDelay(0.4f).OnComplete(delegate() {
						UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
					});
				}
			} else {
				SetGradientAlpha(0f, false);
				this.transform.localPosition = HidePositionY * Vector3.up;
				this.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The panel is activated and Init starts before the 0.3 s delay, so the rows can load while
	/// the wheel or map moves aside. Interaction is re-enabled when the slide-in completes.
	/// </summary>
	public void Show() {
		if (!this.Visible) {
			this.Visible = true;
			UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Transition);
			this.gameObject.SetActive(true);

			if (GameManager.Instance.currentScreen == ScreenType.Wheel) {
				GameManager.Instance.roulette.GoFromWheelToShop(false);
				GameManager.Instance.roulette.Disable();
			} else if (GameManager.Instance.currentScreen == ScreenType.Island || GameManager.Instance.currentScreen == ScreenType.Map) {
				MapManager.Instance.transform.DOLocalMoveY(15.5f, 1.2f).SetEase(Ease.OutSine);
				GameManager.Instance.islandView.HideIslandShop();
			}
			
			UIManager.Instance.navigationBar.Hide(true);

			SetGradientAlpha(0.6f, true);
			Init();

			// Set before the delayed slide so the scroll listener's clamp does not act on the
			// content during the move.
			m_onAutoMove = true;
			DOVirtual.DelayedCall(0.3f, delegate() {
				this.transform.DOLocalMoveY(ShowPositionY, 0.7f).SetEase(Ease.OutCubic).OnComplete( () => {
					UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Transition);
					m_onAutoMove = false;
				});
				MasterAudio.PlaySoundAndForget("ui_open");
			}, false);
		}
	}

	/// <summary>
	/// DOKill stops any running fade so a Show and a Hide cannot fight over alpha. Fading to zero
	/// deactivates the gradient when the fade completes, while the instant path sets the active
	/// state and alpha at once.
	/// </summary>
	private void SetGradientAlpha(float alpha, bool animate) {
		if ( animate ){
			m_gradient.gameObject.SetActive(true);
			m_gradient.DOKill();
			m_gradient.DOFade(alpha, 0.7f).OnComplete( () => {
				if ( alpha == 0f ) {
					m_gradient.gameObject.SetActive(false);
				}
			});
		} else {
			m_gradient.gameObject.SetActive(alpha > 0f);
			m_gradient.color = new Color(m_gradient.color.r, m_gradient.color.g, m_gradient.color.b, alpha);
		}
	}
}
