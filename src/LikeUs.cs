/*
 * Asks the player to like the page, with a reward text of the configured amount times SpinsMax.
 * Pressing the button closes the popup and opens the page. One second later the state is set to
 * -1, and the prize animation plays if the server reports a reward.
 */
using DefaultNamespace;
using DG.Tweening;
using UnityEngine;

public class LikeUs : Popup
{
	public static void IncreaseLikeUsPopupState()
	{
		// -1 is the value Like stores, so once it is set the state is never advanced again.
		if (UserState.CurrentPlayer.LikePopupState > -1)
		{
			Singleton<NetworkManager>.Instance.SetLikePopupState(UserState.CurrentPlayer.LikePopupState + 1);
		}
	}

	protected override void Awake()
	{
		base.Awake();

		AddOnMainBtnClick(Like);
	 }

	protected override void Start()
	{
		base.Start();

		UIManager.Instance.PushPopupUI(gameObject);
		m_canvas.transform.Find("Frame/Text").GetComponent<KZText>().text = string.Format(Localize.Get("like_us_content"), GameConfig.Instance.likeUsReward.amount * UserState.CurrentPlayer.SpinsMax);
	}

	private void Like()
	{
		Close();
		Singleton<AppStateManager>.Instance.rebootOnResume = false; // Preventing paused reboot
		UIManager.Instance.OpenFacebookPage();
		DOVirtual.DelayedCall(1f, () => {
			Singleton<NetworkManager>.Instance.SetLikePopupState(-1, (r)=> {
					if (r.IsSuccessful && r.ResponseData.GetBoolean("gotReward"))
					{
					int prizeAmount = r.ResponseData.GetInt("productAmount");
					PrizeType prizeType = (PrizeType)System.Enum.Parse(typeof(PrizeType), r.ResponseData.GetString("productType"));
					CommonAnimations.PlayAnimationByPrize(prizeAmount, prizeType);
					}
					// Reboot on resume is switched back on only when the response arrives, whether
					// it succeeded or not.
					Singleton<AppStateManager>.Instance.rebootOnResume = true;
					});
		});
	}
}
