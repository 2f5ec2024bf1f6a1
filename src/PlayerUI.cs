/*
 * Fills the name plate and player picture that attack and defense screens show for one user. Init
 * sets the label and picks the purple or plain back and frame by isAttack. It sizes the back to
 * fit the text, places the picture to its left, shows the island icon from a shared atlas, and
 * swaps in the Facebook picture when that arrives. The atlas is loaded on first use and shared by
 * all instances.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// In attack and defence screens, this component shows the player icon and name.
/// </summary>
public class PlayerUI : MonoBehaviour
{
	private UserState user;
	
	public static Dictionary<string, Sprite> PlayerIconsAtlas
	{
		get
		{
			if (playerIconsAtlas == null)
			{
				playerIconsAtlas = new Dictionary<string, Sprite>();
				
				Sprite[] sprites = AssetUtils.GetSpritesFromAtlas("UI/Textures/PlayerIconsAtlas");
				foreach (Sprite sprite in sprites)
				{
					// Keys are sprite names; two sprites with the same name make Add throw.
					playerIconsAtlas.Add(sprite.name, sprite);
				}
			}
			return playerIconsAtlas;
		}
	}
	private static Dictionary<string, Sprite> playerIconsAtlas = null;
	
	private bool isAttack;
	
	public void Init(UserState user, bool isAttack)
	{
		this.user = user;
		this.isAttack = isAttack;
		
		bool local = user.userID == UserState.CurrentPlayer.userID;
		
		string name = user.userName;
		// For the local player with a Facebook ID, the first whitespace-separated word longer than
		// one character is used, so "A Bcd Efg" gives "Bcd"; if no word qualifies, the full name
		// stays.
		if (local && user.fbUserID != null)
		{
			var names = user.userName.Split(null);
			foreach (var n in names)
			{
				if (n.Length > 1)
				{
					name = n;
					break;
				}
			}
		}
		
		KZText text = transform.Find("Canvas/Text").GetComponent<KZText>();
		// The local player sees "your_island" until isLoginDialogShown is true; after that, and
		// for every other player, the chosen name goes into "x's_Island".
		text.text = local && !user.isLoginDialogShown
			? Localize.Get("your_island")
				: string.Format(Localize.Get("x's_Island"), name);
		transform.Find("Canvas/Back").gameObject.SetActive(!isAttack);
		transform.Find("Canvas/BackPurple").gameObject.SetActive(isAttack);
		
		Transform back = transform.Find("Canvas/Back" + (isAttack ? "Purple" : ""));
		UnityEngine.UI.Image backImg = back.GetComponent<UnityEngine.UI.Image>();
		// The text width plus 2 is converted from the text's scale to the back's scale: a width of
		// 100 at text scale 0.01 with back scale 0.02 gives 51.
		float backWidth = (text.Width + 2f) * text.transform.lossyScale.x / backImg.transform.lossyScale.x;
		backImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, backWidth);
		text.transform.position = new Vector3(backImg.transform.position.x, text.transform.position.y, text.transform.position.z);
		
		Transform playerImage = transform.Find("Canvas/PlayerImage");
		// The picture sits left of the back's half width by 35 plus one unit for each label
		// character: a back width of 51 with a 12-character label gives -72.5.
		playerImage.localPosition = new Vector3(-0.5f * backWidth - 35f - text.text.Length, playerImage.localPosition.y, playerImage.localPosition.z);
		playerImage.Find("Frame").gameObject.SetActive(!isAttack);
		playerImage.Find("FramePurple").gameObject.SetActive(isAttack);
		
		// The island icon is shown first; a missing player_icon_<island> sprite throws
		// KeyNotFoundException.
		playerImage.Find("IconMask/Icon").GetComponent<UnityEngine.UI.Image>().sprite = PlayerIconsAtlas["player_icon_" + user.currIslandConfig.islandName];
		
		if (user.fbUserID != null)
		{
			Singleton<FacebookTextureCache>.Instance.GetPicture(user.fbUserID,
			delegate(Texture2D texture)
			{
				// destroyed keeps a picture that arrives after OnDestroy from touching the removed
				// images.
				if (!destroyed && texture != null)
				{
					playerImage.Find("IconMask/Icon").GetComponent<UnityEngine.UI.Image>().sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				}
			});
		}
		
		playerImage.Find("Rank/RankText").GetComponent<KZText>().text = user.rank.ToString();
	}
	
	public void Show(bool animate)
	{
		Utils.Show(gameObject, animate);
	}
	public void Hide(bool animate)
	{
		Utils.Hide(gameObject, animate);
	}
	
	private bool destroyed = false;
	void OnDestroy()
	{
		destroyed = true;
	}
}
