/*
 * Lets the player type a coupon code and send it to the server. On success the popup closes and
 * plays the prize animation described in the response; on failure it shows the error text. Editing
 * the input clears the sent flag and hides the error. The link button disables itself, opens the
 * page and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsumeCoupon : Popup
{
	private GameObject m_error;
	private Button m_fbLinkBtn;
	private InputField m_input;
	private bool m_currentCodeSent;
	private bool m_currentIsValid = true;
	
	protected override void Awake()
	{
		base.Awake();

		AddOnMainBtnClick(Consume);
		m_fbLinkBtn = transform.Find("Canvas/Frame/FBLink").GetComponent<Button>();
		m_fbLinkBtn.onClick.AddListener(() => {
				m_fbLinkBtn.enabled = false;
				UIManager.Instance.OpenFacebookPage();
				Close();
				});
		m_error = transform.Find("Canvas/Frame/ErrorText").gameObject;
		m_error.SetActive(false);
		m_input = transform.Find("Canvas/Frame/InputField").GetComponent<InputField>();
		m_input.onValueChanged.AddListener((v) => {
				m_currentCodeSent = false;
				m_error.SetActive(false);		
				});
	}

	private bool Validate()
	{
		return m_input.text.Length > 0;
	}

	private void Consume()
	{
		m_currentCodeSent = true;
		// An empty object is pushed as a popup so the overlay stays up while the request runs. The
		// callback pops and destroys it on both outcomes.
		GameObject fakeForOverlay = new GameObject("FakeForOverlay");
		UIManager.Instance.PushPopupUI(fakeForOverlay);
		Singleton<NetworkManager>.Instance.ConsumeCoupon(m_input.text, (r) => { 
				if (r.IsSuccessful)
				{
				Close();
				int prizeAmount = r.ResponseData.GetInt("productAmount");
				PrizeType prizeType = (PrizeType)System.Enum.Parse(typeof(PrizeType), r.ResponseData.GetString("productType"));
				CommonAnimations.PlayAnimationByPrize(prizeAmount, prizeType);
				}
				else
			{
				m_error.SetActive(true);
			}
			UIManager.Instance.PopPopupUI(fakeForOverlay);
			Utils.Destroy(fakeForOverlay, 0);
			});
	}

	private void Update()
	{
		// Runs every frame, so it replaces the base popup's click-time disabling. The button is
		// usable only while there is text that has not been sent yet.
		m_mainButton.interactable = !m_currentCodeSent && m_input.text.Length > 0;
	}
}
