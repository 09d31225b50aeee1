// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle, Slider, ScrollRect and InputField.
// Hosts click a Button or Toggle with ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler).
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
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        // The Graphic on the same object, as the editor assigns it when the component is added.
        public Image image => GetComponent<Graphic>() as Image;
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on = true;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        float current;
        public float value { get => current; set => current = Mathf.Clamp01(value); }
    }

    // The normalized position comes from where the content lies in the view (this RectTransform), as in the engine:
    // (0,0) shows the content's bottom-left corner, (1,1) its top-right.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public RectTransform content;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
        public float horizontalNormalizedPosition { get => Normalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => Normalized(1); set => SetNormalized(1, value); }

        static float Axis(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        // Along an axis, in the view's space: the view's lower edge, the content's lower edge and how much of it is hidden.
        void Edges(int axis, out float viewMin, out float contentMin, out float hidden)
        {
            RectTransform v = transform as RectTransform, c = content;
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

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class InputField : Selectable
    {
        string current = "";
        public string text { get => current; set => current = value ?? ""; }
        // Never focused: nothing in the game or the host types into the field.
        public bool isFocused => false;
    }
}
