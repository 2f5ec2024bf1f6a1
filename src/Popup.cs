/*
 * Base behaviour for popups. Awake finds the canvas and the optional main and close buttons under
 * fixed paths. Every main-button click disables the button and plays a sound, and the close button
 * calls Close. If a closed position is set before Start, the popup grows from there to where it
 * stood at Awake, and Close shrinks it back before destroying it; otherwise Close destroys it at
 * once.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
	protected Button m_closeButton;
	protected Button m_mainButton;
	protected Canvas m_canvas;
	protected Vector3 m_openPosition;
	/// <summary>
	/// Null means no open or close animation. It must be set through SetClosedPosition before Start
	/// to affect opening.
	/// </summary>
	protected Vector3? m_closedPosition;
    protected bool IsDestroyed;
	public bool closeOnBackgroundClick;
	
	protected virtual void Awake()
	{
		m_canvas = GetComponentInChildren<Canvas>();

		Transform mainButton = m_canvas.transform.Find("Frame/Button");
		if (mainButton != null)
		{
			m_mainButton = mainButton.GetComponent<Button>();
			AddOnMainBtnClick(()=>
			{
				m_mainButton.interactable = false;
				MasterAudio.PlaySoundAndForget("ui_popup_close");
			});
        }

		Transform closeButton = m_canvas.transform.Find("Frame/CloseButton");
		if (closeButton != null)
		{
			m_closeButton = closeButton.GetComponent<Button>();
			m_closeButton.onClick.AddListener(Close);
			}

			if (UIManager.Instance != null)
		{
			MasterAudio.PlaySoundAndForget("ui_open_very_short");
		}

		// This position is the target of the opening animation, so it is captured before Start
		// moves the popup to the closed position.
		m_openPosition = transform.position;
	}

	public void Close()
	{
	    // OnDestroy sets IsDestroyed, so a Close that arrives after destruction does nothing.
	    if (IsDestroyed)
		{
		    return;
		}
		if (UIManager.Instance != null)
		{
			UIManager.Instance.PopPopupUI(gameObject);
		}

		if (m_closedPosition != null)
		{
			CloseAnimation();
			}
			else
		{
			Utils.Destroy(gameObject);
		}
		
		MasterAudio.PlaySoundAndForget("ui_popup_close");
	}

	protected virtual void Start()
	{
		if (GameManager.Instance != null)
			GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;

		if (m_closedPosition != null)
		{
			transform.localScale = Vector3.zero;
			transform.position = m_closedPosition.Value;
			OpenAnimation();
			}
	}

    private void OnDestroy()
    {
        IsDestroyed = true;
    }

	public void SetSortingOrder(int order)
	{
		m_canvas.sortingOrder = order;
	}

	public void AddOnMainBtnClick(UnityEngine.Events.UnityAction action)
	{
		// Requires a Frame/Button child; otherwise m_mainButton is null.
		m_mainButton.onClick.AddListener(action);
	}

	public void AddOnCloseBtnClick(UnityEngine.Events.UnityAction action)
		{
		// Close is removed and added again so that the new action runs before Close in listener
		// order.
		m_closeButton.onClick.RemoveListener(Close);
		m_closeButton.onClick.AddListener(action);
		m_closeButton.onClick.AddListener(Close);
	}

	public bool IsCloseBtnExists()
	{
		return m_closeButton != null;
	}

	public void ClickCloseBtn()
	{
		m_closeButton.onClick.Invoke();
	}
	
	public void SetMainButtonText(string key)
	{
		m_mainButton.GetComponentInChildren<LocalizedText>().key = key;
	}

	public void SetClosedPosition(Vector3 closedPos)
	{
		m_closedPosition = closedPos;
	}

	private void OpenAnimation()
	{
		transform.DOScale(new Vector3(1, 1, 1), 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);
		transform.DOMove(m_openPosition, 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);
	}

	private void CloseAnimation(float timeMultiplier = 1)
	{
		transform.DOScale(Vector3.zero, 0.2f * timeMultiplier).SetEase(Ease.InSine);
		transform.DOMove(m_closedPosition.Value, 0.2f * timeMultiplier).SetEase(Ease.InSine).OnComplete(() =>
		{
			Utils.Destroy(gameObject);
			});
	}
}
