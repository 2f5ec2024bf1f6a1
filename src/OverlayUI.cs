/*
 * A dimming overlay with an optional spinning indicator, driven by chainable methods that return
 * the instance. Awake hides it instantly, so it starts inactive and transparent. Show activates it
 * and fades the overlay to half alpha, and Hide fades or snaps both images to zero alpha before
 * deactivating the object. A root instance moves under UIRoot in Start and points its canvas at
 * the UI camera.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class OverlayUI : MonoBehaviour
{
	[SerializeField]
	private Canvas m_canvas;
	[SerializeField]
	private Image m_overlay;
	[SerializeField]
	private Image m_spinner;
	[SerializeField]
	private Button m_button;
	
	[SerializeField]
	private bool m_isRoot;
	
	private void Awake()
	{
		Hide(false);
	}
	
	private void Start()
	{
		if (m_isRoot)
		{
			transform.SetParent(GameObject.Find("UIRoot").transform, false);
			GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
		}
	}
	
	public OverlayUI SetSortingOrder(int order)
	{
		m_canvas.sortingOrder = order;
		return this;
	}
	
	public OverlayUI Show(bool spinner)
	{
		gameObject.SetActive(true);
		
		m_overlay.DOKill();
		// SetUpdate with true makes this fade ignore Time.timeScale, so it completes while the
		// game is paused; the spinner's tweens do not ignore it.
		m_overlay.DOFade(0.5f, 0.5f).SetEase(Ease.OutExpo).SetUpdate(UpdateType.Normal, true);
		
		if (spinner)
		{
			m_spinner.DOKill();
			m_spinner.DOFade(1f, 0.5f).SetEase(Ease.OutExpo);
			
			m_spinner.transform.DOKill();
			// Turns a further -90 degrees every 0.2 s, looping without end, which is a full turn
			// every 0.8 s until a DOKill on the transform stops it.
			m_spinner.transform.DORotate(new Vector3(0f, 0f, -90f), 0.2f).SetRelative().SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
		}
		return this;
	}
	
	public OverlayUI Hide(bool animate)
	{
		m_overlay.DOKill();
		m_spinner.DOKill();
		
		if (animate)
		{
			m_spinner.DOFade(0f, 0.4f).SetEase(Ease.OutExpo);
			// The object deactivates only when the 0.5 s overlay fade completes; a Show called
			// before then kills the fade, so this callback does not run.
			m_overlay.DOFade(0f, 0.5f).SetEase(Ease.OutExpo).OnComplete(delegate
			{
				gameObject.SetActive(false);
			});
		}
		else
		{
			m_overlay.color = new Color(m_overlay.color.r, m_overlay.color.g, m_overlay.color.b, 0f);
			m_spinner.color = new Color(m_spinner.color.r, m_spinner.color.g, m_spinner.color.b, 0f);
			
			m_spinner.transform.DOKill();
			gameObject.SetActive(false);
		}
		return this;
	}
	
	public void AddOnClick(UnityEngine.Events.UnityAction action)
	{
		m_button.onClick.AddListener(action);
	}
}
