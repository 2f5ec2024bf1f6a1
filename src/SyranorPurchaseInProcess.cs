/*
 * Shows a pending-purchase message with animated dots until the game reports that the purchases
 * popup should appear, then opens that popup and closes itself. Show renames the new object so the
 * duplicate check can find it.
 */
using UnityEngine;

public class SyranorPurchaseInProcess : Popup
{
	private KZText m_text;
	private string m_localizedText;
	private int currStatusTextDots;

	public static void Show()
	{
		const string popupName = "SyranorPurchaseInProcessPopup";
		if (UIManager.Instance.IsDisplayingPopup(popupName))
		{
			return;
		}
		GameObject go = AssetUtils.GetGameObject("UI/Popups/SyranorPurchaseInProcess");
		go.name = popupName;
		UIManager.Instance.PushPopupUI(go);
	}

	protected override void Awake()
	{
		base.Awake();
		AddOnMainBtnClick(Close);
		m_text = m_canvas.transform.Find("Frame/Text").GetComponent<KZText>();
		m_localizedText = Localize.Get("pending_purchase_in_process_content");
	}

	private void Update()
	{
		// The dot count cycles through 0 to 3, changing every half second; at 1.6 s it is 3, and
		// at 2.0 s it is 0.
		var currStatusTextDots = Mathf.FloorToInt(Time.time * 2) %4;
		if (currStatusTextDots != this.currStatusTextDots)
		{
			this.currStatusTextDots = currStatusTextDots;
			var str = new System.Text.StringBuilder(m_localizedText);
			for(int i = 0; i < currStatusTextDots; i++)
			{
				str.Append(".");
			}
			m_text.text = str.ToString();
		}
		

		if (GameManager.Instance.ShouldShowSyranorPurchasesPopup())
		{
			UIManager.Instance.ShowSyranorPurchasesPopup();
			Close();
		}
	}
}
