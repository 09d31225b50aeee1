using UnityEngine;

/// <summary>
/// Marks the ring Image under the player's arrow indicator that shows the stamina left.
/// </summary>
public class RadialStaminaIndicator : MonoBehaviour
{
}
