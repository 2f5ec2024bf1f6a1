/*
 * Shows an on-screen button with the player's spin-pack count ("x3") that opens the spin packs
 * popup when clicked. Awake caches the base scales and text position that every tween returns to,
 * and Start places the icon near the left screen edge at zero scale. Each frame, Update retries
 * Show while hidden, plays a hint pulse when packs remain but spins don't, and resyncs the count
 * from UserState when automatic UI updates are enabled.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class SpinPackIcon:MonoBehaviour{
	private static readonly float showPosY = -8.5f;

	[SerializeField]
	private Image m_buttonImage;

	[SerializeField]
	private Button m_button;

	[SerializeField]
	private TextMeshProUGUI m_amountText;

	private Vector3 buttonScale;

	private Vector3 textScale;
	private Vector3 textPosition;

	private GrayScale m_grayScale;

	private float nextHintAnimationTime;

	private float showPosX;
	public bool IsVisible{
		get{return isVisible;}
	}
	private bool isVisible;

	private int amount;
	public int Amount{
		get{return amount;}
		// Running tweens are killed first so that a quick second change doesn't stack on the
		// first. Each pulse grows to 1.1 times the cached base over 0.1s and returns over 0.2s,
		// while the text also rises 0.2 units and drops back.
		set{
			amount=value;
			m_amountText.text="x"+amount;

			m_amountText.transform.DOKill();
			m_buttonImage.transform.DOKill();

			Vector3 scaleAim=new Vector3(1.1f*textScale.x,1.1f*textScale.y,textScale.z);
			m_amountText.transform.DOScale(scaleAim,0.1f).OnComplete(()=>{
				m_amountText.transform.DOScale(textScale,0.2f);
			});

			Vector3 posAim = textPosition + 0.2f*Vector3.up;
			m_amountText.transform.DOLocalMove(posAim,0.1f).OnComplete(()=>{
				m_amountText.transform.DOLocalMove(textPosition,0.2f);
			});

			scaleAim=new Vector3(1.1f*buttonScale.x,1.1f*buttonScale.y,buttonScale.z);
			m_buttonImage.transform.DOScale(scaleAim,0.1f).OnComplete(()=>{
				m_buttonImage.transform.DOScale(buttonScale,0.2f);
			});

			m_grayScale.enabled=amount==0;
		}
	}

	public static SpinPackIcon Create(){
		SpinPackIcon icon=AssetUtils.GetGameObject("Wheel/SpinPackIcon").GetComponent<SpinPackIcon>();
		icon.gameObject.SetActive(false);
		return icon;
	}

	private void Awake(){
		// -1 can't equal a non-negative pack count, so the first Update with automatic updates
		// enabled refreshes the label.
		amount=-1;

		buttonScale=m_buttonImage.transform.localScale;
		textScale=m_amountText.transform.localScale;
		textPosition = m_amountText.transform.localPosition;
		m_button.onClick.AddListener(UIManager.Instance.ShowSpinPacksPopup);

		m_grayScale=m_buttonImage.transform.GetComponent<GrayScale>();
		gameObject.SetActive(false);
	}

    void Start() {
		// Half the camera width in world units, negated, is the left screen edge; for example,
		// 1080 px at 100 px per unit gives -5.4 + 1.2 = -4.2.
		showPosX=-0.5f*GameManager.Instance.uiCamera.pixelWidth/GameManager.Instance.UIPixelsPerUnit()+1.2f;
		transform.SetParent(GameObject.Find("UIRoot").transform,false);
		transform.position=new Vector3(showPosX,showPosY,transform.position.z);

		Canvas canvas = GetComponentInChildren<Canvas>();
		canvas.worldCamera = GameManager.Instance.uiCamera;

		// Starting at zero scale lets Show grow the icon from nothing.
		transform.localScale=Vector3.zero;
	}
	
    void Update(){
		if(!isVisible){
			Show(false);
		}else if(amount>0 && UserState.CurrentPlayer.spinsBalance==0 && Time.time>nextHintAnimationTime){
			nextHintAnimationTime=Time.time+4;
			if(!DOTween.IsTweening(m_buttonImage.transform)){
				Vector3 scaleAim=new Vector3(1.15f*buttonScale.x,1.15f*buttonScale.y,buttonScale.z);
				m_buttonImage.transform.DOScale(scaleAim,0.2f).SetLoops(4,LoopType.Yoyo).OnComplete(()=>{
					m_buttonImage.transform.localScale=buttonScale;
				});
			}
		}

		if(UIManager.Instance.AutomaticUIUpdatesEnabled && amount!=UserState.CurrentPlayer.spinPacks){
			SetAmountFromUserState();
		}
	}

	public void Show(bool force=false){
		if(isVisible){return;}

		gameObject.SetActive(true);

		// Without force, a player with no free spins and no packs gets an active but zero-scale
		// icon, and isVisible stays false, so Update keeps retrying.
		if(force || UserState.CurrentPlayer.gotFreeSpins || UserState.CurrentPlayer.spinPacks>0){
			transform.DOScale(1,0.3f).SetEase(Ease.OutElastic,0.5f,0.5f);

			isVisible=true;
			ToVisible();
		}
	}

	public void Hide(bool remainActive=false){
		if(!isVisible){return;}

		transform.DOKill();
		// isVisible turns false only when the shrink ends, so a Show called during the 0.2s fade
		// returns early.
		transform.DOScale(0,0.2f).OnComplete(()=>{
			gameObject.SetActive(remainActive);
			isVisible=false;
		});
	}

	public void ToInvisible(){
		m_button.interactable=false;
		m_buttonImage.DOFade(0,0.1f);
		m_amountText.DOFade(0,0.1f);
	}

	public void ToVisible(){
		m_button.interactable=true;
		// The 0.15s delay lets a 0.1s fade-out from ToInvisible end before the fade-in starts.
		m_buttonImage.DOFade(1,0.2f).SetDelay(0.15f);
		m_amountText.DOFade(1,0.2f).SetDelay(0.15f);
	}

	/// <summary>
	/// Unlike the Amount setter, this method and SetAmount start no tweens.
	/// </summary>
	private void SetAmountFromUserState(){
		amount = UserState.CurrentPlayer.spinPacks;
		m_amountText.text="x"+amount;
		m_grayScale.enabled=amount==0;
	}

	/// <summary>
	/// Sets the amount;
	/// The icon shows an x before the amount;
	/// If 0 is passed in, the icon is gray;
	/// </summary>
	/// <param name="p_amount">p_amount.</param>
	public void SetAmount(int p_amount){
		amount=p_amount;
		m_amountText.text="x"+amount;
		m_grayScale.enabled=amount==0;
	}
}
