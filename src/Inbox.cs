/*
 * Shows a scrolling panel of inbox messages about attacks, shields and steals. Awake fits the
 * scroll view, gold line and background to the UI camera's width. Init then builds one hidden row
 * per JSON message and counts each row as ready, either at once or when its profile picture
 * callback returns; the row that completes the count calls ShowMessages, which drops the loading
 * overlay and reveals every row. Show and Hide slide the panel between two local Y positions,
 * using Visible as a guard. Close marks the messages read, hides the panel, restores the
 * surrounding UI after half a second and calls Dismiss after one second.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KnightzGambit;
using Boomlagoon.JSON;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class Inbox : MonoBehaviour
{
	[SerializeField] private Image m_topGoldLine;
	[SerializeField] private Image m_background;
	[SerializeField] private ScrollRect m_scrollView;
	[SerializeField] private Image m_closeButtonBG;
	[SerializeField] private Button m_closeButton;
	
	[SerializeField] private OverlayUI m_overlayUI;

    [SerializeField] private Sprite m_shieldSprite;
    [SerializeField] private Sprite m_stealSprite;
    [SerializeField] private Sprite m_attackSprite;

	private List<GameObject> m_items = new List<GameObject>();
	
	public bool Visible { get; private set; }

	/// <summary>
	/// Local Y targets for the slide tweens: Show moves the panel up to ShowPositionY and Hide
	/// moves it down to HidePositionY, far below.
	/// </summary>
	private const float ShowPositionY = 2.07f;
	private const float HidePositionY = -20.0f;

	private bool destroyed = false;
	
	private int readyMessagesCount;
	private int initCount;

	void Awake()
	{
		// The panel starts as visible, so the first Hide call takes effect, and Show does nothing
		// until Hide has run.
		Visible = true;
		
		Rect uiCameraWorldRect = GameManager.Instance.uiCamera.pixelRect;

		// Converts the camera's pixel width into this element's local units. Pixels divided by UI
		// pixels per unit give world units, and dividing by lossy scale gives local size; 1080 px
		// at 100 px per unit and a scale of 0.01 gives 1080 / 100 / 0.01 = 1080.
		m_scrollView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, uiCameraWorldRect.width / GameManager.Instance.UIPixelsPerUnit() / m_scrollView.GetComponent<RectTransform>().lossyScale.x);
		// Orthographic size is half the visible height in world units, so multiplying by 1.8 makes
		// the scroll view 90% of the screen height.
		m_scrollView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GameManager.Instance.uiCamera.orthographicSize / m_scrollView.GetComponent<RectTransform>().lossyScale.y * 1.8f);

		m_topGoldLine.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, uiCameraWorldRect.width / GameManager.Instance.UIPixelsPerUnit() / m_topGoldLine.rectTransform.lossyScale.x);
		
		m_background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, uiCameraWorldRect.width / GameManager.Instance.UIPixelsPerUnit() / m_background.rectTransform.lossyScale.x);

		m_closeButton.onClick.AddListener(Close);
		m_closeButtonBG.enabled = false;
	}

	void Start()
	{		
		m_overlayUI.GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
	}

	public void Init(List<JSONObject> messages)
	{
		// Init may run again on the same panel, so rows from the previous call are destroyed first,
		// the ready counter is reset and the previous call's picture callbacks are ignored.
		foreach (var item in m_items)
		{
			Utils.Destroy(item);
		}
		m_items.Clear();
		readyMessagesCount = 0;
		int thisInit = ++initCount;

		m_overlayUI.Show(true);
		
		foreach (var message in messages)
		{
			var child = AssetUtils.GetGameObject("UI/Inbox/InboxItem").transform;
			
			// SetParent keeps the world pose by default, which would rewrite local scale and
			// position, so the prefab's own local values are saved here and restored after
			// parenting.
			var transformScale = child.localScale;
			var transformPosition = child.localPosition;
			child.SetParent (m_scrollView.content);
			child.localScale = transformScale;
			child.localPosition = transformPosition;

			child.gameObject.SetActive(false);

			m_items.Add(child.gameObject);

			child.Find("PlayerName").GetComponent<KZText>().text = message.GetString("userName");

			var icon = child.Find("Icon").GetComponent<Image>();
			var messageText = child.Find("MessageText").GetComponent<KZText>();

            var messageType = message.GetString("messageType");

			// A message type outside these three cases leaves the prefab's icon and text
			// unchanged.
			switch (messageType)
			{
				case "attackMessage":
					icon.sprite = m_attackSprite;
					icon.rectTransform.rotation = Quaternion.identity;
					messageText.text = Localize.Get ("inbox_attack_message");
					break;
				case "shieldMessage": 
					icon.sprite = m_shieldSprite;
					messageText.text = Localize.Get ("inbox_shield_message");
					break;
				case "stealMessage":
					icon.sprite = m_stealSprite;
					icon.rectTransform.rotation = Quaternion.identity;
                    messageText.text = string.Format (Localize.Get ("inbox_steal_message"), Utils.NumberToShortString(message.GetInt("goldStolen")));
					break;
			}

			Transform playerPicture = child.Find("PlayerImage");
			
			string islandName = message.GetString("currIsland");
			// A missing island name falls back to Greek, which makes the atlas key
			// player_icon_Greek.
			if (string.IsNullOrEmpty(islandName))
			{
				islandName = "Greek";
			}
			Image playerIcon = playerPicture.Find("IconMask/Icon").GetComponent<Image>();
			playerIcon.sprite = PlayerUI.PlayerIconsAtlas["player_icon_" + islandName];
			
			string fbUserID = message.GetString("fbUserID");
			if (!string.IsNullOrEmpty (fbUserID)) {
				// The callback may arrive after this panel is gone or after Init has run again, so it
				// checks both before touching any UI or the ready counter.
				Singleton<FacebookTextureCache>.Instance.GetPicture(fbUserID, delegate(Texture2D texture)
				{
					if (!destroyed && thisInit == initCount) {
						// A null texture keeps the island icon, but the row still counts as ready,
						// so the panel is not held back.
						if (texture!=null)
						{
							playerIcon.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, (int)texture.width, (int)texture.height), new Vector2(0.5f, 0.5f));
						}
						readyMessagesCount++;
						if (readyMessagesCount==messages.Count)
						{
							ShowMessages();
						}
					}
				});
			} else {
				// A row without a Facebook ID is ready at once. Whichever row, on either path,
				// brings the count to messages.Count triggers ShowMessages.
				readyMessagesCount++;
				if (readyMessagesCount==messages.Count)
				{
					ShowMessages();
				}
			}
		}
	}

	private void ShowMessages()
	{
		m_overlayUI.Hide(true);
		m_closeButtonBG.enabled = true;
		foreach (var item in m_items)
		{
			item.SetActive(true);
		}
	}

	void Close()
	{
		Singleton<NetworkManager>.Instance.MarkInboxMessagesRead();
		UserState.CurrentPlayer.inboxMessages.Clear();
		Hide(true);
		
		// Hide's slide ends at 0.2 + 0.7 = 0.9 s, so Dismiss at 1.0 s destroys the panel only
		// after it has left view.
		DOVirtual.DelayedCall(1.0f, Dismiss);
		DOVirtual.DelayedCall(0.5f, () => {
			UIManager.Instance.navigationBar.Show();
			UIManager.Instance.resourceBar.Show();
            
			if (GameManager.Instance.currentScreen == ScreenType.Wheel)
			{
				GameManager.Instance.roulette.ShowWheelUIButtons();
			}
			else if (GameManager.Instance.currentScreen == ScreenType.Island && !GameManager.Instance.ShouldShowMapTutorial())
			{
				GameManager.Instance.islandView.ShowIslandShop(true);
			}
			UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Inbox);
		});

		// Reverses what Show does on entry: the roulette goes back from the shop to the wheel, or
		// the map drops from 15.5 back to 0 after 0.4 s.
		if (GameManager.Instance.currentScreen == ScreenType.Wheel)
		{
			GameManager.Instance.roulette.GoFromShopToWheel(false);
		}
		else if (GameManager.Instance.currentScreen == ScreenType.Island)
		{
			MapManager.Instance.transform.DOLocalMoveY(0, 0.7f).SetEase(Ease.OutSine).SetDelay(0.4f);
		}
	}
	
	void Dismiss()
	{
		GameManager.Instance.ShowNextPopup();
		UIManager.Instance.PopPopupUI(gameObject);
		Utils.Destroy(gameObject);
		UIManager.Instance.RemoveInboxReference ();
	}

	void OnDestroy()
	{
		destroyed = true;
	}

	public void Hide(bool animate)
	{
		if (Visible == true)
		{
			Visible = false;
			if (animate == true)
            {
                // The list content scrolls back to its start while the whole panel slides down for
                // 0.7 s, beginning 0.2 s later.
                m_scrollView.content.transform.DOLocalMoveY(0.0f, 0.6f).SetEase(Ease.InCubic);
                DOVirtual.DelayedCall(0.2f, () => {
                    transform.DOLocalMoveY(HidePositionY, 0.7f).SetEase(Ease.InCubic);
                });
            }
            else
            {
                transform.localPosition = HidePositionY * Vector3.up;
            }
        }
	}
	
	public void Show()
	{
		if (!Visible)
		{
			if (GameManager.Instance.currentScreen == ScreenType.Wheel)
			{
				GameManager.Instance.roulette.GoFromWheelToShop (false);
			}
			else if (GameManager.Instance.currentScreen == ScreenType.Island)
			{
				MapManager.Instance.transform.DOLocalMoveY(15.5f, 1.2f).SetEase(Ease.OutSine);
			}

			// Visible becomes true only when this call runs 0.3 s later, after the map or roulette
			// has started moving.
			DOVirtual.DelayedCall(0.3f, () => {
				UIManager.Instance.PushPopupUI(gameObject);

				Visible = true;

				// Sets the overlay one sorting order above this panel's canvas, so it draws over
				// the rows.
				m_overlayUI.SetSortingOrder(GetComponentInChildren<Canvas>().sortingOrder +1);

				transform.DOLocalMoveY(ShowPositionY, 0.7f).SetEase(Ease.OutCubic);
			});
		}
	}
}
