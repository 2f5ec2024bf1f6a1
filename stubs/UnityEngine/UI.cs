// Stand-in for Unity's UI (UnityEngine.UI) and its event system (UnityEngine.EventSystems): graphics
// hold their values and measure text plainly; buttons, toggles and input fields raise their events
// when the host presses them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems {
    public class UIBehaviour : MonoBehaviour {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData {
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject { get; set; }
    }
    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
        public int clickCount { get; set; } = 1;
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
        public bool IsPointerOverGameObject() { return false; }
        public int pixelDragThreshold { get; set; } = 10;
    }
}

namespace UnityEngine.UI {
    public interface ILayoutElement {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    public static class LayoutUtility {
        public static float GetPreferredWidth(RectTransform rect) {
            ILayoutElement e = rect.gameObject.GetComponents<ILayoutElement>().FirstOrDefault();
            return e != null ? e.preferredWidth : rect.sizeDelta.x;
        }
        public static float GetPreferredHeight(RectTransform rect) {
            ILayoutElement e = rect.gameObject.GetComponents<ILayoutElement>().FirstOrDefault();
            return e != null ? e.preferredHeight : rect.sizeDelta.y;
        }
    }

    public class VertexHelper {
        public int currentVertCount { get; private set; }
        public void Clear() { currentVertCount = 0; }
    }

    public class Graphic : UIBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color = new Color(color.r, color.g, color.b, alpha); }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {
            color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get { return sprite; } set { sprite = value; } }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool preserveAspect { get; set; }
        public void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic, ILayoutElement {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool resizeTextForBestFit { get; set; }
        // Plain measure: half an em for each character of the longest line.
        public float preferredWidth { get { return (text ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f; } }
        public float preferredHeight { get { return (text ?? "").Split('\n').Length * fontSize * 1.2f; } }
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) {
            return new TextGenerationSettings { font = font, fontSize = fontSize, generationExtents = extents };
        }
    }

    public class Shadow : UIBehaviour {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
    }
    public class Outline : Shadow { }

    public struct ColorBlock {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock {
            get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1, fadeDuration = 0.1f }; }
        }
    }
    public struct SpriteState { public Sprite highlightedSprite, pressedSprite, disabledSprite; }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        bool isInteractable = true;
        public bool interactable {
            get { return isInteractable; }
            set { isInteractable = value; DoStateTransition(value ? SelectionState.Normal : SelectionState.Disabled, false); }
        }
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public virtual bool IsInteractable() { return isInteractable && GetComponentsInParent().All(g => g.interactable); }
        IEnumerable<CanvasGroup> GetComponentsInParent() {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>()) yield return g;
        }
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

    public class ToggleGroup : UIBehaviour { }

    public class Toggle : Selectable, IPointerClickHandler {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on = true;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public ToggleGroup group { get; set; }
        public bool isOn {
            get { return on; }
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class InputField : Selectable {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        string value = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int characterLimit { get; set; }
        public Text textComponent { get; set; }
        public string text {
            get { return value; }
            set {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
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
        public Vector2 velocity { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 normalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get { return normalizedPosition.x; } set { normalizedPosition = new Vector2(value, normalizedPosition.y); } }
        public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition = new Vector2(normalizedPosition.x, value); } }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
    }

    public class LayoutGroup : UIBehaviour {
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
    }
    public class HorizontalLayoutGroup : LayoutGroup { }
    public class VerticalLayoutGroup : LayoutGroup { }
}

namespace UnityEngine {
    public class RectOffset { public int left, right, top, bottom; }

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

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
