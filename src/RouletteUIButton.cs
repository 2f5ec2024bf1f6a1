/*
 * Extends the UI button with a held-down flag and a pointer-down callback. Both are wired through
 * an EventTrigger that Awake adds when the application is playing. Pointer up, pointer exit or a
 * call to Release clears the flag, so IsPressed reads false once the pointer leaves the button,
 * even while it is still held.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RouletteUIButton : Button
{
    private bool m_isPressed = false;

    /// <summary>
    /// Invoked on each pointer down, after IsPressed becomes true; null means nothing is notified.
    /// </summary>
    public Action OnMouseDownEvent;

    /// <summary>
    /// Return if the button is currently held down.
    /// </summary>
    public bool IsPressed
    {
        get { return m_isPressed; }
    }

    void Awake()
    {
        // Skipped outside play mode, so the editor does not add an EventTrigger component to the
        // object.
        if (Application.isPlaying)
        {
            EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry pointerDown = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerDown
            };
            pointerDown.callback.AddListener((data) => { MouseDown(); });
            trigger.triggers.Add(pointerDown);

            EventTrigger.Entry pointerUp = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerUp
            };
            pointerUp.callback.AddListener((data) => { MouseUp(); });
            trigger.triggers.Add(pointerUp);

            EventTrigger.Entry pointerExit = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerExit
            };
            pointerExit.callback.AddListener((data) => { MouseExit(); });
            trigger.triggers.Add(pointerExit);
        }
    }

    void MouseDown()
    {
        m_isPressed = true;
        if (OnMouseDownEvent != null)
        {
            OnMouseDownEvent();
        }
    }

    void MouseUp()
    {
        m_isPressed = false;
    }

    void MouseExit()
    {
        m_isPressed = false;
    }

    public void Release()
    {
        m_isPressed = false;
    }
}
