// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image and Text (state only, nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color tint = Color.white;
        public virtual Color color { get => tint; set => tint = value; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Declared only: unlike Unity's Image, this stub has no type property to pick among these.
        /// </summary>
        public enum Type { Simple, Sliced, Tiled, Filled }
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        public Text() => color = new Color(50 / 255f, 50 / 255f, 50 / 255f);
        public virtual string text { get; set; } = "";
    }
}
