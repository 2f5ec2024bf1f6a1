/*
 * Shows the rate-the-game popup and advances the stored state on each opening. Rating opens the
 * rating flow and sets the state to -1.
 */
using UnityEngine;

public class RateUs : Popup
{
	protected override void Awake()
	{
		base.Awake();
		AddOnMainBtnClick(Rate);
	 }

	protected override void Start()
	{
		base.Start();

		// The last index of the configured building list marks the final prompt, so the close
		// button reads "never" there and "later" otherwise.
		if (UserState.CurrentPlayer.RatePopupState == GameConfig.Instance.rateUsPopupBuildingsPurchased.Count - 1)
		{
			m_closeButton.GetComponentInChildren<KZText>().text = Localize.Get("never");
			}
			else
		{
			m_closeButton.GetComponentInChildren<KZText>().text = Localize.Get("later");
			}

			Singleton<NetworkManager>.Instance.SetRatePopupState(UserState.CurrentPlayer.RatePopupState + 1);
		UIManager.Instance.PushPopupUI(gameObject);
	}

	private void Rate()
	{
		Close();
		UIManager.Instance.RateGame();
		Singleton<NetworkManager>.Instance.SetRatePopupState(-1);
	}
}
