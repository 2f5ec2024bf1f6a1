/*
 * Drives a side bar of navigation buttons that slides in and out along X with DOTween. Awake binds
 * every SideNavigationButton value except Map to a child Canvas/Button_i and renames that child
 * NavButton_<value>; all later lookups find buttons by that new name. The tutorial decides whether
 * each button starts in the visible list or the hidden list. Clicks and GoTo go through
 * HandleClick, which raises ButtonPressed, and CheckHiddenButtons moves buttons the tutorial now
 * allows into view. SetBadge keeps the last count for each button so that repeated values change
 * nothing.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// UI component that drives the Side navigation bar.
/// </summary>
public class NavigationSideBar : MonoBehaviour
{
	public event System.Action<SideNavigationButton> ButtonPressed;
	
	private float hidePositionX;
	private float showPositionX;
	/// <summary>
	/// Local X of a button inside the bar: -0.74 when it is shown, 2.5 when it is pushed aside.
	/// </summary>
	private float ButtonShowPositionX = -0.74f;
	private float ButtonHidePositionX = 2.5f;
	
	/// <summary>
	/// Switched by Show and Hide; while it is false, clicks and GoTo are ignored.
	/// </summary>
	private bool visible = true;
	List<SideNavigationButton> visibleButtons = new List<SideNavigationButton>();
	List<SideNavigationButton> hiddenButtons = new List<SideNavigationButton>();
	private Dictionary<SideNavigationButton, int> badges = new Dictionary<SideNavigationButton, int>();
	private void Awake()
	{
		// i counts only bound buttons, so skipping Map does not use up a child index: if Map came
		// first in the enum, the next value would bind to Button_0.
		int i = 0;
		foreach (SideNavigationButton button in System.Enum.GetValues(typeof(SideNavigationButton)))
		{
			if (button == SideNavigationButton.Map) continue; // there's no map button on the side nav
			
			Transform buttonTransform = transform.Find(string.Format("Canvas/Button_{0}", i));
			buttonTransform.name = string.Format("NavButton_{0}", button);
			buttonTransform.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => HandleClick(button));
			
			if (Singleton<TutorialManager>.Instance.ShouldShowNavBtn(button))
			{
				buttonTransform.localPosition = new Vector3(ButtonShowPositionX, buttonTransform.localPosition.y, buttonTransform.localPosition.z);
				visibleButtons.Add(button);
			}
			else
			{
				buttonTransform.localPosition = new Vector3(ButtonHidePositionX, buttonTransform.localPosition.y, buttonTransform.localPosition.z);
				buttonTransform.GetComponent<UnityEngine.UI.Button>().interactable = Singleton<TutorialManager>.Instance.ShouldShowNavBtn(button);
				hiddenButtons.Add(button);
			}
			
			// -1 means no badge has been set yet, so the first SetBadge call with 0 or more always
			// updates the badge. Map gets no entry, so SetBadge for Map throws
			// KeyNotFoundException.
			badges[button] = -1;
			
			++i;
		}
	}
	
	private void Start()
	{
		// The shown X is half the UI camera's pixel width in world units: 1280 pixels at 100
		// pixels per unit gives 6.4, and the hidden X is then 10.4.
		showPositionX = 0.5f * GameManager.Instance.uiCamera.pixelWidth / GameManager.Instance.UIPixelsPerUnit();
		hidePositionX = showPositionX + 4;
		
		transform.position = new Vector3(hidePositionX, transform.position.y, transform.position.z);
		// With worldPositionStays false, the local position, rotation and scale are kept rather
		// than the world ones.
		transform.SetParent(GameObject.Find("UIRoot").transform, false);
		GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
	}
	
	public void GoTo(SideNavigationButton target)
	{
		HandleClick(target);
	}
	private void HandleClick(SideNavigationButton navButton)
	{
		// Clicks are dropped while the bar is hidden or the button is not interactable.
		if (!visible) return;
		
		Transform button = transform.Find(string.Format("Canvas/NavButton_{0}", navButton));
		if (!button.GetComponent<UnityEngine.UI.Button>().interactable) return;
		
		if (visibleButtons.Contains(navButton))
		{
			// Any visible button, not only Wheel, reports the GoToWheel step, with
			// CheckHiddenButtons passed as the callback.
			Singleton<TutorialManager>.Instance.FinishTutorialStep(TutorialStep.GoToWheel, CheckHiddenButtons);
		}
		
		if (ButtonPressed != null) ButtonPressed(navButton);
	}
	
	public void Show()
	{
		if (!visible)
		{
			// Before sliding in, each unlocked button is placed at once for the current screen:
			// Island and Wheel are pushed aside on their own screens, and Friends shows only on
			// the Wheel screen. DOKill stops a running nudge or reveal tween first, so that it
			// cannot move the button afterward.
			if (visibleButtons.Contains(SideNavigationButton.Island))
			{
				Transform islandNav = transform.Find(string.Format("Canvas/NavButton_{0}", SideNavigationButton.Island));
				islandNav.DOKill(false);
				islandNav.localPosition = new Vector3(GameManager.Instance.currentScreen == ScreenType.Island ? ButtonHidePositionX : ButtonShowPositionX, islandNav.localPosition.y, islandNav.localPosition.z);
			}
			if (visibleButtons.Contains(SideNavigationButton.Wheel))
			{
				Transform wheelNav = transform.Find(string.Format("Canvas/NavButton_{0}", SideNavigationButton.Wheel));
				wheelNav.DOKill(false);
				wheelNav.localPosition = new Vector3(GameManager.Instance.currentScreen == ScreenType.Wheel ? ButtonHidePositionX : ButtonShowPositionX, wheelNav.localPosition.y, wheelNav.localPosition.z);
			}
			
			if (visibleButtons.Contains(SideNavigationButton.Friends))
			{
				Transform friendsNav = transform.Find(string.Format("Canvas/NavButton_{0}", SideNavigationButton.Friends));
				friendsNav.DOKill(false);
				friendsNav.localPosition = new Vector3(GameManager.Instance.currentScreen == ScreenType.Wheel ? ButtonShowPositionX : ButtonHidePositionX, friendsNav.localPosition.y, friendsNav.localPosition.z);
			}
			
			visible = true;
			transform.DOKill(false);
			transform.DOMoveX(showPositionX, 0.7f).SetEase(Ease.OutCubic);
		}
	}
	public void Hide(bool animate)
	{
		if (visible)
		{
			// Set before the tween starts, so clicks stop at once, even during the 0.5 s slide.
			visible = false;
			// Stops any running show tween before sliding out.
			transform.DOKill(false);
			
			if (animate)
			{
				transform.DOMoveX(hidePositionX, 0.5f).SetEase(Ease.OutCubic);
			}
			else
			{
				transform.position = new Vector3(hidePositionX, transform.position.y, transform.position.z);
			}
		}
	}
	
	public void SetBadge(SideNavigationButton navBtn, int num, bool tweenText = false)
	{
		if (badges[navBtn] != num)
		{
			// The change in count sets the tween length: 0.1 per unit, capped at 5. Going from 3
			// to 10 gives 0.7, and going from 0 to 80 gives 5.
			int diff = Mathf.Abs(num - badges[navBtn]);
			badges[navBtn] = num;
			
			Transform badge = transform.Find(string.Format("Canvas/NavButton_{0}/Badge", navBtn));
			// Counts of zero or less hide the badge without touching its text.
			if (num <= 0)
			{
				badge.gameObject.SetActive(false);
			}
			else
			{
				badge.gameObject.SetActive(true);
				
				KZText numText = badge.Find("Text").GetComponent<KZText>();
				if (tweenText)
				{
					Utils.KZTweenText(numText, num, Mathf.Min(5, 0.1f * diff));
				}
				else
				{
					numText.text = num.ToString();
				}
			}
		}
	}
	
	public void CheckHiddenButtons()
	{
		for (int i = 0; i < hiddenButtons.Count; i++)
		{
			SideNavigationButton nav = hiddenButtons[i];
			if (Singleton<TutorialManager>.Instance.ShouldShowNavBtn(nav))
			{
				Transform button = transform.Find(string.Format("Canvas/NavButton_{0}", nav));
				button.GetComponent<UnityEngine.UI.Button>().interactable = true;
				// Removing an item shifts the later items down one slot; the --i below makes the
				// loop check this index again, so the next button is not skipped.
				hiddenButtons.Remove(nav);
				visibleButtons.Add(nav);
				// A newly unlocked Wheel or Island button stays pushed aside while its own screen
				// is showing; any other unlocked button slides in over 0.7 s.
				if (!((nav == SideNavigationButton.Wheel && GameManager.Instance.currentScreen == ScreenType.Wheel) || (nav == SideNavigationButton.Island && GameManager.Instance.currentScreen == ScreenType.Island)))
				{
					button.DOLocalMoveX(ButtonShowPositionX, 0.7f).SetEase(Ease.OutCubic);
				}
				--i;
			}
		}
	}
	
	public void NudgeButton(SideNavigationButton button)
	{
		Transform tmpButton = transform.Find(string.Format("Canvas/NavButton_{0}", button));
		// Moves 0.35 relative to where it is, four yoyo loops of 0.15 s: out, back, out, back. It
		// ends where it started after 0.6 s.
		tmpButton.DOLocalMoveX(0.35f, 0.15f).SetRelative().SetEase(Ease.InOutSine).SetLoops(4, LoopType.Yoyo);
	}
	
	public void StartGoToWheelTutorial()
	{
		Show();
		CheckHiddenButtons();
		// After one second the Wheel button is nudged, but only if the Island screen is still
		// showing.
		DOVirtual.DelayedCall(1f, delegate
		{
			if (GameManager.Instance.currentScreen == ScreenType.Island)
			{
				NudgeButton(SideNavigationButton.Wheel);
			}
		});
	}
}
