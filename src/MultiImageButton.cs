/*
 * A Button whose color transition tints every Graphic under it, plus its targetGraphic, instead of
 * the targetGraphic alone. DoStateTransition turns the selection state into a color from the
 * ColorBlock. For ColorTint on an active object, ColorTween then cross-fades each graphic to that
 * color times colorMultiplier; other transition modes do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colors changing utility for each sub-Image in a given Button
/// </summary>
public class MultiImageButton : Button
{
	private List<Graphic> m_graphics;
	protected List<Graphic> Graphics
	{
		get
		{
			if (m_graphics == null)
			{
				// Built once on first use, from the children that are active at that moment;
				// graphics added or activated later are not tinted.
				m_graphics = new List<Graphic>(transform.GetComponentsInChildren<Graphic>());
				if (!m_graphics.Contains(targetGraphic))
				{
					m_graphics.Add(targetGraphic);
				}
			}
			return m_graphics;
		}
	}
	
	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		Color color;
		switch (state)
		{
		case SelectionState.Normal:
			color = colors.normalColor;
			break;
		case SelectionState.Highlighted:
			color = colors.highlightedColor;
			break;
		case SelectionState.Pressed:
			color = colors.pressedColor;
			break;
		case SelectionState.Disabled:
			color = colors.disabledColor;
			break;
		default:
			// Any state not listed here is tinted black.
			color = Color.black;
			break;
		}
		if (gameObject.activeInHierarchy)
		{
			switch (transition)
			{
			case Transition.None:
				break;
			case Transition.ColorTint:
				ColorTween(color * colors.colorMultiplier, instant, state);
				break;
			default:
				break;
			}
		}
	}
	
	private void ColorTween(Color targetColor, bool instant, SelectionState state)
	{
		// Without a targetGraphic no graphic is tinted, not even the children.
		if (targetGraphic == null)
			return;
		foreach (Graphic graphic in Graphics)
		{
			// instant makes the fade take zero time. The two true arguments ignore Time.timeScale
			// and fade alpha as well.
			graphic.CrossFadeColor(targetColor, instant ? 0.0f : colors.fadeDuration, true, true);
		}
	}
}
