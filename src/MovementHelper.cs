using UnityEngine;

/// <summary>
/// Easing curves for hand-made lerps.
/// </summary>
public static class MovementHelper
{
    /// <summary>
    /// Ease-in: a ratio t in 0..1 raised to the power, so the motion starts slow and speeds up.
    /// </summary>
    public static float InEase(float t, int power)
    {
        return Mathf.Pow(t, power);
    }
}
