// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle, Slider, Scrollbar, ScrollRect and InputField.
// Hosts click a Button or Toggle with ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler) and focus an
// InputField with ActivateInputField / DeactivateInputField.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, disabledColor;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        Graphic graphic;
        bool pointerDown;
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        // Unset, it is the Graphic on the same object, as the editor assigns it when the component is added.
        public Graphic targetGraphic { get => graphic != null ? graphic : GetComponent<Graphic>(); set => graphic = value; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
                if (g != null && g.ignoreParentGroups) break;
            }
            return true;
        }
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsActive() && IsInteractable()) pointerDown = true; }
        public virtual void OnPointerUp(PointerEventData eventData) => pointerDown = false;
        protected override void OnDisable() => pointerDown = false;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on = true;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float current;
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // The normalized position comes from where the content lies in the viewport, as in the engine: (0,0) shows the
    // content's bottom-left corner, (1,1) its top-right. onValueChanged is raised in LateUpdate when it moved.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 last;
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
        public float horizontalNormalizedPosition { get => Normalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => Normalized(1); set => SetNormalized(1, value); }

        RectTransform View => viewport != null ? viewport : transform as RectTransform;
        static float Axis(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        // Along an axis, in the view's space: the view's lower edge, the content's lower edge and how much of it is hidden.
        void Edges(int axis, out float viewMin, out float contentMin, out float hidden)
        {
            RectTransform v = View, c = content;
            float viewSize = Axis(v.sizeDelta, axis), min = Axis(c.anchorMin, axis), max = Axis(c.anchorMax, axis), pivot = Axis(c.pivot, axis);
            float size = Axis(c.sizeDelta, axis) + (max - min) * viewSize;
            viewMin = -Axis(v.pivot, axis) * viewSize;
            contentMin = viewMin + (min + (max - min) * pivot) * viewSize + Axis(c.anchoredPosition, axis) - pivot * size;
            hidden = size - viewSize;
        }
        float Normalized(int axis)
        {
            if (content == null) return 0f;
            Edges(axis, out float viewMin, out float contentMin, out float hidden);
            if (Mathf.Abs(hidden) < 1e-4f) return viewMin > contentMin + 1e-4f ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }
        void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            Edges(axis, out float viewMin, out float contentMin, out float hidden);
            Vector2 p = content.anchoredPosition;
            float shift = viewMin - value * hidden - contentMin;
            content.anchoredPosition = axis == 0 ? new Vector2(p.x + shift, p.y) : new Vector2(p.x, p.y + shift);
        }

        protected override void OnEnable() { if (content != null) last = normalizedPosition; }
        void LateUpdate()
        {
            if (content == null) return;
            Vector2 n = normalizedPosition;
            if (n != last) { last = n; onValueChanged.Invoke(n); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null || !IsActive()) return;
            content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0f, vertical ? eventData.delta.y : 0f);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string current = "";
        bool focused;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public string text
        {
            get => current;
            set
            {
                string v = value ?? "";
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        // Focused only between the host's ActivateInputField and DeactivateInputField (or until disabled).
        public bool isFocused => focused && IsActive();
        public void DeactivateInputField() { if (!focused) return; focused = false; onEndEdit.Invoke(current); }
        protected override void OnDisable() { base.OnDisable(); DeactivateInputField(); }
    }
}
