/*
 * Popup announcing friends who have joined, showing one avatar or a centred row of cloned avatars
 * plus a spin prize. Awake hides it at zero scale and inactive, Init supplies the friends array,
 * and Start runs once Show activates it, filling texts and requesting Facebook pictures. Open
 * scales the popup in, either when every avatar has reported ready or from a three-second
 * fallback. Claim sends the acceptance request, then closes the popup and plays the prize
 * animation from the server's reply.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Boomlagoon.JSON;
using UnityEngine.UI;

public class NewFriends : Popup {
    [SerializeField]
    private KZText m_contentText;
    [SerializeField]
    private KZText m_prizeText;
    [SerializeField]
    private GameObject m_playerImage;

    private JSONArray friends;
    private int newFriendsAmount;
    /// <summary>
    /// Counts avatars whose picture request has finished or been skipped; Open fires when it
    /// reaches newFriendsAmount.
    /// </summary>
    private int readyImagesCount;
    private int prizeAmount;
    


    protected override void Awake() {
        // Starting at zero scale lets the tween in Open grow the popup to full size.
        transform.localScale = Vector3.zero;
        base.Awake();
        AddOnMainBtnClick(Claim);
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Must run before Start, which reads friends and newFriendsAmount.
    /// </summary>
    public void Init(JSONArray friends) {
        this.friends = friends;
        newFriendsAmount = friends.Length;
    }
    
    protected override void Start() {
        base.Start();
        if (newFriendsAmount == 1) {
            var friend = friends[0].Obj;
            m_contentText.text = string.Format(Localize.KZGet("x_joined_greedy_gods", m_contentText), friend.GetString("userName").ToUpper());
            SetPlayerImage(m_playerImage.transform, friend.GetString("currIsland"), friend.GetString("fbUserID"));
        }
        else if (newFriendsAmount > 1) {
            m_contentText.text = string.Format(Localize.KZGet("x_friends_joined_greedy_gods", m_contentText), friends.Length);
            for (int i = 0; i < friends.Length; i++) {
                var friend = friends[i].Obj;
                Transform playerImage = Instantiate(m_playerImage).transform;
                playerImage.SetParent(m_playerImage.transform.parent);
                playerImage.localScale = m_playerImage.transform.localScale;
                // Centres the row with 110-unit spacing: with 3 friends the offset is
                // (3-1)*0.5*110 = 110, so clones sit at x-110, x and x+110.
                playerImage.localPosition = new Vector3(playerImage.localPosition.x - (newFriendsAmount - 1) * 0.5f * 110 + 110 * i, m_playerImage.transform.localPosition.y, m_playerImage.transform.localPosition.z);
                SetPlayerImage(playerImage, friend.GetString("currIsland"), friend.GetString("fbUserID"));
            }
            // The template only serves as a source for clones, so it is hidden.
            m_playerImage.SetActive(false);
        }

        // With 2 friends and a reward amount of 5, prizeAmount is 10 and the text shows 10 times
        // SpinsMax.
        prizeAmount = newFriendsAmount * GameConfig.Instance.newFBFriendReward.amount;
        m_prizeText.text = string.Format(Localize.Get("you_won_x_spins"), prizeAmount * UserState.CurrentPlayer.SpinsMax);
        // The overlay is dimmed only if the popup is still alive and active a second later.
        DOVirtual.DelayedCall(1f, delegate {
            if (IsDestroyed || !gameObject.activeSelf) return;
            UIManager.Instance.ShowOverlayUI(true);
        });
        // This fallback opens the popup even if some pictures are still loading.
        DOVirtual.DelayedCall(3, delegate {
            if (IsDestroyed) return;
            Open();
        });
    }

    public void Show() {
        gameObject.SetActive(true);
    }
    
    private void SetPlayerImage(Transform playerImage, string currentIslandName, string fbUserID) {
        if (string.IsNullOrEmpty(currentIslandName)) {
            currentIslandName = "Greek";
        }

        // Picture and frame stay hidden until a sprite arrives, so a friend without one shows
        // neither.
        playerImage.Find("FBImageMask/FBImage").gameObject.SetActive(false);
        playerImage.Find("Frame").gameObject.SetActive(false);

        if (string.IsNullOrEmpty(fbUserID) == false) {
            Singleton<FacebookTextureCache>.Instance.GetPicture(fbUserID,
                delegate(Texture2D texture) {
                    if (!IsDestroyed) {
                        if (texture != null) {
                            Rect textureSizes = new Rect(0f, 0f, (float) texture.width, (float) texture.height);
                            Sprite picture = Sprite.Create(texture, textureSizes, new Vector2(0.5f, 0.5f));

                            if (picture != null) {
                                var image = playerImage.Find("FBImageMask/FBImage").GetComponent<Image>();
                                image.sprite = picture;
                                image.gameObject.SetActive(true);
                                playerImage.Find("Frame").gameObject.SetActive(true);
                            }
                        }
                        
                        // Counted even when the texture is null, so a failed download does not
                        // block opening.
                        readyImagesCount++;
                        if (readyImagesCount == newFriendsAmount) {
                            Open();
                        }
                    }
                });
        }
        else {
            // Without an ID the avatar counts as ready immediately, which can call Open while
            // Start is still running.
            readyImagesCount++;
            if (readyImagesCount == newFriendsAmount) {
                Open();
            }
        }
    }
    
    private void Claim() {
        // Disabled so repeated taps cannot send another request while one is pending.
        m_mainButton.interactable = false;
        
        Singleton<NetworkManager>.Instance.AcceptNewFBFriendsGifts((response) => {
            GameManager.Instance.ShowNextPopup();
            Close();

            var amount = response.ResponseData.GetInt("productAmount");
            // Parses the type name into PrizeType; Enum.Parse throws if the string matches no
            // member.
            var type = (PrizeType) Enum.Parse(typeof(PrizeType), response.ResponseData.GetString("productType"));
            
            CommonAnimations.PlayAnimationByPrize(amount, type);
        });
    }
    
    private void Open () {
        if (gameObject.activeSelf) {
            UIManager.Instance.ShowOverlayUI(false);
        }
        transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);
    }
}
