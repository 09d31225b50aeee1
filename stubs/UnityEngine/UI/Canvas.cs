// Stand-in for the engine's UI canvas components (namespace UnityEngine): Canvas and CanvasGroup. State only.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        // Nothing is laid out or drawn, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
