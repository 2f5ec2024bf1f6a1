/*
 * Lets the player edit their user name, prefilled from the current player, and send it to the
 * server; success shows the next queued popup and closes this one.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnterName : Popup
{
	private GameObject m_worning;
	private InputField m_input;
	private bool m_currentIsValid = true;
	
	protected override void Awake()
	{
		base.Awake();

		AddOnMainBtnClick(SetName);
		m_worning = transform.Find("Canvas/Frame/Warning").gameObject;
		m_worning.SetActive(false);
		m_input = transform.Find("Canvas/Frame/InputField").GetComponent<InputField>();
		m_input.text = UserState.CurrentPlayer.userName;
	}

	private bool IsNameValid()
	{
		// Spaces are stripped before counting, so at least four non-space characters are needed;
		// "a b c" counts 3 and is invalid.
		return m_input.text.Replace(" ", string.Empty).Length > 3;
	}

	private void SetName()
	{
		Singleton<NetworkManager>.Instance.SetUserName(m_input.text, (r) => { 
				if (r.IsSuccessful)
			{
				GameManager.Instance.ShowNextPopup();
				Close();
				UIManager.Instance.isLoginDialogShowing = false;
			}
			else
		{
			// The base popup disables the main button on every click, so it is re-enabled here to
			// allow another try.
			m_mainButton.interactable = true;
			}
				UIManager.Instance.navigationBar.CheckHiddenButtons();
				});
	}

	private void Update()
	{
		if (m_currentIsValid != IsNameValid())
		{
			m_currentIsValid = IsNameValid();
			m_worning.SetActive(!m_currentIsValid);
			m_mainButton.interactable = m_currentIsValid;
		}
	}
}
