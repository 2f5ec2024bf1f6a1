/*
 * Runs a resource panel that sits at the left edge of the UI camera and slides horizontally
 * between a shown and a hidden x. It also shows up to three shield icons according to the player's
 * shield count, and holds a gold-shop button. Start reparents the panel under UIRoot, works out
 * both x positions from the camera width, and places the panel hidden. Show and Hide move it only
 * when the visible flag actually changes.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class ResourceBar : MonoBehaviour
{
	/// <summary>
	/// Starts false to match the hidden position set in Start, so the first Show slides the panel
	/// in.
	/// </summary>
	bool visible;

	Transform content;

	float showPositionX;
	float hidePositionX;

	Button plusGoldBtn;

    private void Awake()
    {
		gameObject.name = "ResourceBar";

        content = transform.Find("Canvas/Content");
		plusGoldBtn = content.Find ("PlusGoldButton").GetComponent<Button> ();
        UpdateShields();
    }

    void Start()
    {
		// Passing false keeps local coordinates, so the panel keeps its authored layout under
		// UIRoot.
		transform.SetParent(GameObject.Find("UIRoot").transform, false);
        GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
		// Finds the camera's left edge in world units and moves 2.25 in from it. With pixelWidth
		// 1080 and 100 pixels per unit this gives -5.4 + 2.25 = -3.15, and the hidden x is then
		// -8.0.
		showPositionX = -0.5f * GameManager.Instance.uiCamera.pixelWidth / GameManager.Instance.UIPixelsPerUnit() + 2.25f;
		hidePositionX = showPositionX - 4.85f;
		content.position = new Vector3(hidePositionX, content.position.y, content.position.z);

		var f = GameConfig.Instance.isCoinsShopVisible;
		if (f)
		{
			plusGoldBtn.onClick.AddListener (UIManager.Instance.ShowGoldShopPopup);
		}
		else
		{
			// With the shop hidden, the button is turned off instead of being left with no
			// listener, which also makes ClickPlusGoldButton refuse.
			plusGoldBtn.gameObject.SetActive (false);
		}
    }

	public void Hide(bool animate)
	{
		if (visible)
		{
			visible = false;

			// Stops any slide still running, so a Show in progress cannot carry the panel back
			// into view after a Hide.
			content.DOKill();
			if (animate)
			{
				content.DOMoveX(hidePositionX, 0.5f).SetEase(Ease.OutCubic);
			}
			else
			{
				content.position = new Vector3(hidePositionX, content.position.y, content.position.z);
			}
		}
	}

	public void Show()
	{
		if (!visible)
		{
			visible = true;

			content.DOKill();
			content.DOMoveX(showPositionX, 0.7f).SetEase(Ease.OutCubic);
		}
	}

	public void UpdateShields()
	{
		for (var i = 0; i < 3; ++i)
		{
			var shield = transform.Find(string.Format("Canvas/Content/Shields/Shield_{0}", i)).gameObject;
			// A shield is on when the count is above its index. With 2 shields, Shield_0 and
			// Shield_1 are on and Shield_2 is off.
			shield.SetActive(UserState.CurrentPlayer.shields > i);
		}
	}

	/// <summary>
	/// Returns the position of the first inactive shield, where a newly gained shield would appear.
	/// If all three are active, the loop runs to the end and returns Shield_2.
	/// </summary>
	public Vector3 GetNextShieldWorldPosition()
	{
		var pos = Vector3.zero;

		for (var i = 0; i < 3; ++i)
		{
			var shield = transform.Find(string.Format("Canvas/Content/Shields/Shield_{0}", i)).gameObject;
			pos = shield.transform.position;

			if (!shield.activeSelf)
			{
				break;
			}
		}

		return pos;
	}

	public Vector3 GetGloryPosition()
	{
		return transform.Find("Canvas/Content/GloryBar/Icon").position;
	}

	public void ClickPlusGoldButton()
    {
        // Fires the button's listener only when a player could have pressed it themselves and the
        // roulette is idle or out of spins.
        if (plusGoldBtn.interactable && plusGoldBtn.gameObject.activeInHierarchy && UIManager.Instance.IsUIInteractionsEnabled)
        {
            if (GameManager.Instance.roulette.state == Roulette.State.Idle || GameManager.Instance.roulette.state == Roulette.State.NoSpins)
            {
                plusGoldBtn.onClick.Invoke();
            }
        }
    }
}
