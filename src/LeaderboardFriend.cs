/*
 * A leaderboard row that shows either one player's rank, gold, picture, name and island
 * worshipper, or an invitable friend's name and picture with an invite button. Init fills a ranked
 * row and wires its button to AcceptAndSendGift, while initInviteable fills an invite row and
 * wires its button to send an invitation. SetButtonState derives the gift button's label, sprite,
 * grayscale and interactable state from the last send time, the cooldown and the pending flags.
 * AcceptAndSendGift changes those flags, sends the request and calls SetButtonState again when the
 * reply arrives. The destroyed flag set in OnDestroy lets the picture and network callbacks, which
 * can return after the row is gone, leave it alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class LeaderboardFriend : MonoBehaviour
{
	public Image Background;
	public GameObject SelfBG;
	[SerializeField]
	private Image m_playerIcon;
	[SerializeField]
	private Button m_button;
	[SerializeField]
	private KZText m_playerName;
	[SerializeField]
	private KZText m_numberText;
	
	private Image m_buttonImg;
	[SerializeField]
	private KZText m_buttonActiveText;
	[SerializeField]
	private KZText m_buttonUnactiveText;

	[SerializeField]
	private KZText m_goldValueText;
	
	/// <summary>
	/// Invoked with the Facebook texture right after it becomes the icon, and only when the row
	/// still exists and the texture is not null.
	/// </summary>
	public Action<Texture2D> OnPlayerImageReceived;
	
	private UserState m_userState;
	/// <summary>
	/// Server time of the last send; sending unlocks once EstimatedServerTime passes this plus
	/// friendSpinsGiftCooldown, and a successful AcceptAndSendGift resets it to now.
	/// </summary>
	private int m_giftSentTime;
	private bool m_isGiftSentPending;
	private bool m_isGiftReceivePending;
	private bool m_showGiftButton;
	private int m_rankingPosition;
	private bool destroyed = false;
	/// <summary>
	/// The picture download of an invite row, disposed in OnDestroy when the row goes first.
	/// </summary>
	private WWW m_imageWWW;

	/// <summary>
	/// Replaced by the dictionary passed to Init or initInviteable, which is then indexed by the
	/// keys "invite_btn", "accept_btn" and "send_btn"; a missing key throws KeyNotFoundException.
	/// </summary>
	private Dictionary<string, Sprite> m_spriteAtlas = new Dictionary<string, Sprite>();
	
	private void Awake()
	{
		// Stays null when no button is assigned; Init calls SetButtonState, which uses this image,
		// only when m_button is set.
		m_buttonImg = (m_button == null ? null : m_button.GetComponent<Image>());
	}
	
	public void Init(UserState userState, int giftSentTime, bool isGiftSentPending, bool isGiftReceivePending, bool showGiftButton, Color bgColor, int rankingPosition , Dictionary<string, Sprite> spriteAtlas)
	{
		m_spriteAtlas = spriteAtlas;
		m_userState = userState;
		m_giftSentTime = giftSentTime;
		m_isGiftSentPending = isGiftSentPending;
		m_isGiftReceivePending = isGiftReceivePending;
		m_showGiftButton = showGiftButton;
		m_rankingPosition = rankingPosition;

		// Ranks below 100 show as the plain number, so 57 shows "57"; from 100 up the rank is
		// shortened by Utils.NumberToShortString with 10 as the second argument and placed into
		// the localized "your_rank" format.
		m_numberText.text = m_rankingPosition < 100 ? m_rankingPosition.ToString() : string.Format(Localize.Get("your_rank"), Utils.NumberToShortString(m_rankingPosition, 10));

		m_goldValueText.text = Utils.NumberToShortString(userState.leaderboardGold);
		
		// A null texture leaves the current icon in place.
		Singleton<FacebookTextureCache>.Instance.GetPicture(userState.fbUserID,
		delegate(Texture2D texture)
		{
			if (!destroyed && texture != null)
			{
				// The sprite covers the whole texture, with its pivot at the center.
				m_playerIcon.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				if (OnPlayerImageReceived != null)
				{
					OnPlayerImageReceived(texture);
				}
			}
		});
		
		// The worshipper is loaded by the current island's name and parented under
		// WorshipperContainer; the local position and scale are reset after parenting so it sits
		// at the container's origin at unit scale.
		GameObject obj = AssetUtils.GetGameObject("Islands/" + m_userState.currIsland.islandName + "/LeaderboardWorshipper");
		obj.transform.parent = transform.Find("WorshipperContainer");
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
		// The current player's own row shows SelfBG, and bgColor is not applied to it.
		if (UserState.CurrentPlayer.userID.Equals(m_userState.userID))
		{
			this.Background.gameObject.SetActive(false);
			SelfBG.SetActive(true);
		}
		else
		{
			this.Background.color = bgColor;
			this.Background.gameObject.SetActive(true);
			SelfBG.SetActive(false);
		}
		
		string name = m_userState.userName;
		// Names over 16 characters keep their first 16 and get "..." added, so a 20-character name
		// shows as 19 characters.
		if (name.Length > 16)
		{
			name = name.Substring(0, 16) + "...";
		}
		
		m_playerName.text = name;
		
		if (m_button != null)
		{
			// AddListener adds to the listeners already on the button, so every Init call on the
			// same row adds another one.
			m_button.onClick.AddListener(AcceptAndSendGift);
			SetButtonState();
		}
	}
	
	/// <summary>
	/// Sets up a row for a friend to invite: invite label and sprite, tinted background, shortened
	/// name, a click that invites id, and the picture from imageURL when one is given. m_userState
	/// stays unset, and SetButtonState is not called.
	/// </summary>
	public void initInviteable(string id, string name, string imageURL, Color bgColor, Dictionary<string, Sprite> spriteAtlas)
	{
		m_spriteAtlas = spriteAtlas;

		m_buttonActiveText.text = Localize.Get("invite");
		
		this.Background.color = bgColor;
		this.Background.gameObject.SetActive(true);
		SelfBG.SetActive(false);
		
		m_buttonImg.sprite = m_spriteAtlas["invite_btn"];
		
		string name_inv = name;
		if (name_inv.Length > 16)
		{
			name_inv = name_inv.Substring(0, 16) + "...";
		}
		
		m_playerName.text = name_inv;
		
		// The lambda captures id, so each row invites its own friend.
		m_button.onClick.AddListener(() => {FacebookConnect.SendInvitation(id); });
		
		if (imageURL != null)
		{
			StartCoroutine(setImage(imageURL));
		}
	}

	/// <summary>
	/// Loads the picture into a new texture whose 150x150 size LoadImageIntoTexture replaces with
	/// the image's. The download is held in m_imageWWW while it runs, so OnDestroy can dispose it.
	/// </summary>
	private IEnumerator setImage(string url)
	{
		Texture2D texture = new Texture2D(150,150);
		var www = m_imageWWW = new WWW(url);
		
		// Yielding a WWW resumes the coroutine once the download has finished or failed.
		yield return www;
		
		// A failed download (a 404, no network) keeps the icon the row already has.
		if (!string.IsNullOrEmpty(www.error))
		{
			www.Dispose();
			m_imageWWW = null;
			yield break;
		}
		
		www.LoadImageIntoTexture(texture);
		www.Dispose();
		// Clearing the field stops OnDestroy from disposing a download that is already disposed.
		www = m_imageWWW = null;
		
		m_playerIcon.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}
	
	/// <summary>
	/// Checks in order: no gift button, or the player's own row, hides the button; cooldown over
	/// with a gift waiting shows "accept_and_send"; cooldown over alone shows "send_gift"; a gift
	/// waiting alone shows "accept_gift"; anything else shows a grayed, non-interactive
	/// "send_gift". The three interactive states remove the GrayScale component, and only the
	/// grayed state adds it.
	/// </summary>
	public void SetButtonState()
	{
		if (!m_showGiftButton)
		{
			m_button.gameObject.SetActive(false);
			return;
		}
		
		// With a send at 1000 and a cooldown of 3600, sending unlocks only after
		// EstimatedServerTime exceeds 4600, and never while a send is still pending.
		bool enoughTimePassed =
			(GameState.Instance.EstimatedServerTime > m_giftSentTime + GameConfig.Instance.friendSpinsGiftCooldown) &&
				!m_isGiftSentPending;
		
		GrayScale grayscaleComponent = m_buttonImg.GetComponent<GrayScale>() as GrayScale;
		
		if (UserState.CurrentPlayer.userID.Equals(m_userState.userID))
		{
			m_button.gameObject.SetActive(false);
		}
		else if (enoughTimePassed && m_isGiftReceivePending)
		{
			m_buttonActiveText.text = Localize.Get("accept_and_send");
			m_buttonImg.sprite = m_spriteAtlas["accept_btn"];
			if (grayscaleComponent != null)
			{
				// Destroy waits for the end of the frame, so the reference is dropped for the text
				// toggle below.
				Destroy(grayscaleComponent);
				grayscaleComponent = null;
			}
			
			m_button.interactable = true;
		}
		else if (enoughTimePassed)
		{
			m_buttonActiveText.text = Localize.Get("send_gift");
			m_buttonImg.sprite = m_spriteAtlas["send_btn"];
			if (grayscaleComponent != null)
			{
				Destroy(grayscaleComponent);
				grayscaleComponent = null;
			}
			
			m_button.interactable = true;
		}
		else if (m_isGiftReceivePending)
		{
			m_buttonActiveText.text = Localize.Get("accept_gift");
			m_buttonImg.sprite = m_spriteAtlas["accept_btn"];
			if (grayscaleComponent != null)
			{
				Destroy(grayscaleComponent);
				grayscaleComponent = null;
			}
			
			m_button.interactable = true;
		}
		else
		{
			m_buttonUnactiveText.text = m_buttonActiveText.text = Localize.Get("send_gift");
			m_buttonImg.sprite = m_spriteAtlas["send_btn"];
			
			if (grayscaleComponent == null)
			{
				// The component is added only once and is kept while the button stays grayed; a
				// new Sprites/Default material is set as its ForceMaterial.
				grayscaleComponent = m_buttonImg.gameObject.AddComponent<GrayScale>();
				grayscaleComponent.ForceMaterial = new Material(Shader.Find("Sprites/Default"));
			}
			
			m_button.interactable = false;
		}
		
		// Exactly one of the two texts is active: the plain text while no GrayScale is held, and
		// the grayed text otherwise.
		m_buttonActiveText.gameObject.SetActive(grayscaleComponent == null);
		m_buttonUnactiveText.gameObject.SetActive(grayscaleComponent != null);
	}
	
	/// <summary>
	/// Disables the button until the reply comes back. If a gift was waiting, the flag is cleared
	/// at once and a spins burst plays at the button. The earlier flag is kept so that a failed
	/// reply can restore it.
	/// </summary>
	private void AcceptAndSendGift()
	{
		m_button.interactable = false;
		bool wasGiftReceivePending = m_isGiftReceivePending;
		
		if (m_isGiftReceivePending)
		{
			m_isGiftReceivePending = false;
			
			// The button's position, moved 26 units along z from the UI camera, is turned into a
			// screen point. That point's depth is then reused to turn it back into world space
			// through the perspective UI camera, so the burst appears over the button.
			Vector3 guiPos = GameManager.Instance.uiCamera.WorldToScreenPoint(new Vector3(
				m_button.transform.position.x,
				m_button.transform.position.y,
				GameManager.Instance.uiCamera.transform.position.z + 26f));

			Vector3 worldPos = GameManager.Instance.perspectiveUICamera.ScreenToWorldPoint(guiPos);
			
			SpinsBurstPS burst = AssetUtils.GetGameObject("Common/Particles/SpinsBurstPSAcceptOne").GetComponent<SpinsBurstPS>();
			// The burst is turned toward a point one unit above the perspective UI camera, as seen
			// from the burst's transform position.
			burst.SetStartPosition(worldPos).SetRotation(Quaternion.LookRotation(new Vector3(0f, 1f, 0f) + GameManager.Instance.perspectiveUICamera.transform.position - burst.transform.position)).SetSpinsAmount(1, 0.2f).SetSparklesAmount(6, 0.2f).SetDestroy(3f);
		}
		
		Singleton<NetworkManager>.Instance.AcceptAndSendGift(m_userState.userID, delegate(NetworkResponse response)
															 {
			// The row is gone when the leaderboard was shown again before the reply.
			if (destroyed)
			{
				return;
			}
			// A success records the send time so the cooldown starts over from now; a failure keeps
			// the gift not accepted pending, so the button offers it again.
			if (response.IsSuccessful)
			{
				m_giftSentTime = GameState.Instance.EstimatedServerTime;
			}
			else
			{
				m_isGiftReceivePending = wasGiftReceivePending;
			}
			SetButtonState();
		});
	}
	
	void OnDestroy()
	{
		destroyed = true;
		if (m_imageWWW != null)
		{
			m_imageWWW.Dispose();
		}
	}
}
