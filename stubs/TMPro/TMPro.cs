// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TMP_FontAsset and FontStyles.
// Text state only; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
