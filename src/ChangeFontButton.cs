/*
 * A Button whose label switches to pressedFont while the pointer is held down and back to
 * activeFont on release.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ChangeFontButton : Button
{
    public TMP_Text text;
    public TMP_FontAsset activeFont;
    public TMP_FontAsset pressedFont;

    /// <summary>
    /// Only defers to the base Start.
    /// </summary>
    protected override void Start() {
        base.Start();
    }

    public override void OnPointerDown(PointerEventData eventData) {
        base.OnPointerDown(eventData);
        text.font = pressedFont;
    }
    public override void OnPointerUp(PointerEventData eventData) {
        base.OnPointerUp(eventData);
        text.font = activeFont;
    }
} // class ChangeFontButton
