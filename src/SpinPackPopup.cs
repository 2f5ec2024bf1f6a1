/*
 * Shows how many spin packs the player owns. With none, the image is fully grayed and the main
 * button opens the spins shop; otherwise the button uses one pack through the server. A failure
 * records the reason, logs an error and shows a message whose button reboots the app. The popup
 * closes in both cases.
 */
using UnityEngine;

public class SpinPackPopup : Popup
{
	[SerializeField]
	private GrayScale m_grayScale;
	[SerializeField]
	private KZText m_amountText;

	protected override void Start ()
	{
	    base.Start();
		m_amountText.text = string.Format("X{0}", UserState.CurrentPlayer.spinPacks);
		
		if (UserState.CurrentPlayer.spinPacks == 0)
		{
			m_grayScale._EffectAmount = 1;
			SetMainButtonOpenSpinsShop();
		}
		else
	{
			m_grayScale._EffectAmount = 0;
			SetMainButtonText("use_spin_pack");
			AddOnMainBtnClick(UseSpinPack);
		}
	}

	private void UseSpinPack()
	{
		Singleton<NetworkManager>.Instance.UseSpinPack((r) => {
		  if (r.IsSuccessful)
		  {
			// This placeholder keeps the overlay up until the prize animation's completion
			// callback pops and destroys it.
			GameObject fakeForOverlay = new GameObject();
			fakeForOverlay.name = "FakeForOverlay";
			UIManager.Instance.PushPopupUI(fakeForOverlay);
			int prizeAmount = r.ResponseData.GetInt("productAmount");
			PrizeType prizeType = (PrizeType)System.Enum.Parse(typeof(PrizeType), r.ResponseData.GetString("productType"));
			CommonAnimations.PlayAnimationByPrize(prizeAmount, prizeType, () =>
			{
				UIManager.Instance.PopPopupUI(fakeForOverlay);
				Utils.Destroy(fakeForOverlay);
			});
		  }
		  else
		  {
			// The debug info is cleared before and after, so only this failure reason is present
			// while the error is logged.
			Singleton<ErrorHandler>.Instance.errorDebugInfo.Clear();
			Singleton<ErrorHandler>.Instance.errorDebugInfo["responseFailureReason"] = r.FailureReason;
			Debug.LogError("use_spin_pack_failed");
			Singleton<ErrorHandler>.Instance.errorDebugInfo.Clear();
			Singleton<AppStateManager>.Instance.WaitForReboot();
			Message.Display("error", "whoops_restart_requierd", "ok").AddOnMainBtnClick(Singleton<AppStateManager>.Instance.Reboot);
		  }
		  ClickCloseBtn();
		});
	}

	private void SetMainButtonOpenSpinsShop()
	{
		SetMainButtonText("get_more_spin_packs");
		AddOnMainBtnClick(()=>
		{
			UIManager.Instance.ShowSpinsShopPopup();
			ClickCloseBtn();
		});
	}
}
