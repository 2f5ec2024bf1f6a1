/*
 * Advertises the mobile install reward. The free-spin count is the configured reward amount times
 * the player's SpinsMax; for example, an amount of 2 with SpinsMax 5 shows 10.
 */
using UnityEngine;

public class InstallFromStore : Popup
{
	private KZText m_contentText;
	private KZText m_prizeText;

	public static void Show()
	{
		GameObject go = AssetUtils.GetGameObject("UI/Popups/InstallFromStore");
		UIManager.Instance.PushPopupUI(go);
	}

	protected override void Start()
	{
		base.Start();
		m_contentText = m_canvas.transform.Find("Frame/ContentText").GetComponent<KZText>();
		m_prizeText = m_canvas.transform.Find("Frame/PrizeText").GetComponent<KZText>();
		
		m_contentText.text = Localize.KZGet("install_from_store_content", m_contentText);
		m_prizeText.text = string.Format(Localize.Get("x_free_spins"), GameConfig.Instance.installFromWebReward.amount * UserState.CurrentPlayer.SpinsMax);
		
		AddOnMainBtnClick(
			() =>
			{
				// On Syranor the wrapper page shows its own popup; elsewhere a new window opens and
				// the button stays usable.
				if (BootManager.IsSyranor)
				{
					Application.ExternalCall("SyranorWrapper.showWebToMobilePopup");
					ClickCloseBtn();
				}
				else
				{
					// The base click handler has just disabled the button; it is re-enabled
					// because this popup stays open and can be clicked again.
					m_mainButton.interactable = true;
					Application.ExternalEval(string.Format("window.open(\"{0}\", \"_blank\")", BranchTracker.GetBranchLink()));
				}
			}
		);
	}
}
