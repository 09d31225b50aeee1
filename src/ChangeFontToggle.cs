using UnityEngine.UI;
using TMPro;

/// <summary>
/// Listener runs only on value changes, so the font isn't set for the initial state.
/// </summary>
public class ChangeFontToggle : Toggle
{
    public TMP_Text text;
    public TMP_FontAsset activeFont;
    public TMP_FontAsset inactiveFont;

    protected override void Start() {
        base.Start();
        onValueChanged.AddListener(delegate(bool selected) {
            // On gives inactiveFont, off gives activeFont.
            text.font = isOn ? inactiveFont : activeFont;
        });
    }
}
