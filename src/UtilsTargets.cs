using UnityEngine;

public static partial class Utils
{
    /// <summary>
    /// Moves the target to a random point on the ground plane within radius of it.
    /// </summary>
    public static void RandomizeTargetPosition(ref Vector3 target, float radius)
    {
        Vector2 offset = Random.insideUnitCircle * radius;
        target += new Vector3(offset.x, 0, offset.y);
    }
}
