using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colors a ram can wear, by color id.
/// </summary>
public static class ColorManager
{
    public static Dictionary<string, Color> indexedColors = new Dictionary<string, Color>();
}
