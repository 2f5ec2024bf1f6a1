// Stand-in for Unity's UI (UnityEngine.UI) and its event system (UnityEngine.EventSystems): graphics
// hold their values and measure text plainly; buttons, toggles and input fields raise their events
// when the host presses them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems {
    /// <summary>
    /// Pointer events reach buttons, toggles and event triggers through the handler interfaces.
    /// Selectable gates them on its own interactable flag and on every CanvasGroup up the parent
    /// chain.
    /// </summary>
    public class UIBehaviour : MonoBehaviour {
        protected virtual void OnEnable() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData {
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerPress { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers { get; set; } = new List<Entry>();
        void Raise(EventTriggerType id, BaseEventData data) {
            foreach (Entry e in triggers.ToList()) if (e.eventID == id) e.callback.Invoke(data);
        }
        public virtual void OnPointerDown(PointerEventData eventData) { Raise(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Raise(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Raise(EventTriggerType.PointerClick, eventData); }
    }

    public class EventSystem : UIBehaviour {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        protected override void OnEnable() { current = this; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        public int pixelDragThreshold { get; set; } = 10;
    }
}

namespace UnityEngine.UI {
    public interface ILayoutElement {
        float preferredWidth { get; }
    }

    public static class LayoutUtility {
        public static float GetPreferredWidth(RectTransform rect) {
            // With no layout element this gives the width from sizeDelta, where Unity gives 0, and
            // with several it takes the first rather than the highest priority.
            ILayoutElement e = rect.gameObject.GetComponents<ILayoutElement>().FirstOrDefault();
            return e != null ? e.preferredWidth : rect.sizeDelta.x;
        }
    }

    public class VertexHelper {
        public void Clear() { }
    }

    public class Graphic : UIBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {
            // Sets color at once and ignores duration; Unity tweens the canvas renderer's color
            // over the duration and leaves color unchanged.
            color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic, ILayoutElement {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public float preferredWidth { get { return new TextGenerator().GetPreferredWidth(text, GetGenerationSettings(rectTransform.sizeDelta)); } }
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) {
            return new TextGenerationSettings { font = font, fontSize = fontSize, generationExtents = extents };
        }
    }

    public class Shadow : UIBehaviour {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    }

    public struct ColorBlock {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock {
            get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1, fadeDuration = 0.1f }; }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        bool isInteractable = true;
        public bool interactable {
            get { return isInteractable; }
            set { isInteractable = value; DoStateTransition(value ? SelectionState.Normal : SelectionState.Disabled, false); }
        }
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public virtual bool IsInteractable() { return isInteractable && GetComponentsInParent().All(g => g.interactable); }
        IEnumerable<CanvasGroup> GetComponentsInParent() {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>()) yield return g;
        }
        /// <summary>
        /// Empty, so no state change tints, swaps or animates targetGraphic; in Unity the
        /// transition applies the colors, sprites or animation to it.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) DoStateTransition(SelectionState.Pressed, false); }
        public virtual void OnPointerUp(PointerEventData eventData) { DoStateTransition(IsInteractable() ? SelectionState.Normal : SelectionState.Disabled, false); }
    }

    public class Button : Selectable, IPointerClickHandler {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on = true;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn {
            get { return on; }
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class InputField : Selectable {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string value = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text {
            get { return value; }
            set {
                string v = value ?? "";
                if (this.value == v) return;
                this.value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content;
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
    }

    public class LayoutGroup : UIBehaviour {
        public RectOffset padding { get; set; } = new RectOffset();
    }
    public class HorizontalLayoutGroup : LayoutGroup { }
}

namespace UnityEngine {
    public class RectOffset { public int right; }

    public class TextGenerationSettings {
        public Font font;
        public int fontSize;
        public Vector2 generationExtents;
    }
    // Measures text plainly, as UnityEngine.UI.Text does here: half an em per character of the longest line.
    public class TextGenerator {
        public float GetPreferredWidth(string text, TextGenerationSettings settings) {
            return (text ?? "").Split('\n').Max(l => l.Length) * settings.fontSize * 0.5f;
        }
    }

}
