/*
 * Builds a generic message popup from localization keys and pushes it only when a UIManager
 * exists. The caller decides what the main button does, for example through the chainable
 * SetCloseOnMainBtnClick.
 */
using UnityEngine;

public class Message : Popup
{
	private KZText m_title;
	private KZText m_content;
	private KZText m_buttonText;
	
	public static Message Display(string titleKey, string contentKey, string buttonTextKey = "ok")
	{
		GameObject go = AssetUtils.GetGameObject("UI/Popups/Message");
		Message msg = go.GetComponent<Message>();
		// The text fields are used here, so this relies on Awake having already run on the object
		// returned by GetGameObject.
		msg.m_title.text =  Localize.Get(titleKey);
		msg.m_content.text = Localize.KZGet(contentKey, msg.m_content);
		msg.m_buttonText.text = Localize.Get(buttonTextKey);

		if (UIManager.Instance != null)
		{
			UIManager.Instance.PushPopupUI(go);
		}
		return msg;
		}

	protected override void Awake()
	{
		base.Awake();
		m_title = m_canvas.transform.Find("Frame/Title").GetComponent<KZText>();
		m_content = m_canvas.transform.Find("Frame/Content").GetComponent<KZText>();
		m_buttonText = m_mainButton.transform.Find("Text").GetComponent<KZText>();
	}

	public Message SetCloseOnMainBtnClick()
	{
		AddOnMainBtnClick(Close);
		return this;
	} 
}
