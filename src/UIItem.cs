/*
 * Turns Unity mouse-down and mouse-up callbacks on this object into events. OnClick is raised when
 * the release comes within half a second of the press.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIItem : MonoBehaviour
{
	private const float ShortPressDuration = 0.5f;
	private float m_pressTime = float.NegativeInfinity;
	private float m_releaseTime = float.PositiveInfinity;

	private bool IsShortPress
	{
		get
		{
			var isShortPress = false;
			// Before any press, the infinite defaults make this false. A press at 2.0 s released
			// at 2.3 s gives 0.3 ≤ 0.5, which counts as a click.
			if ((Time.time - m_releaseTime <= 0.1f) && ((m_releaseTime - m_pressTime <= ShortPressDuration)))
			{
				isShortPress = true;
			}
			return isShortPress;
		}
	}

	private void OnMouseDown()
	{
		m_pressTime = Time.time;
		if (OnMouseDownAction != null)
		{
			OnMouseDownAction(this);
		}
	}

	private void OnMouseUp()
	{
		m_releaseTime = Time.time;
		if (OnMouseUpAction != null)
		{
			OnMouseUpAction(this);
		}
		if ((IsShortPress) && (OnClick != null))
		{
			OnClick(this);
		}
	}

	public event Action<UIItem> OnMouseDownAction, OnMouseUpAction, OnClick;
}
