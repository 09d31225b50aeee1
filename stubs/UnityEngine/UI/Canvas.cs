// Stand-in for the engine's UI canvas component (namespace UnityEngine): Canvas.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        // Nothing is laid out or drawn, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }
}
