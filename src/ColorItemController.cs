using UnityEngine;

/// <summary>
/// Shows a color item (a chest reward) in the color of its id.
/// </summary>
public class ColorItemController : MonoBehaviour
{
    public Renderer colorRenderer;

    public void SetColor(string id)
    {
        colorRenderer.material.color = ColorManager.indexedColors[id];
    }
}
