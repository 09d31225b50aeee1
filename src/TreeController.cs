using Photon.Pun;

/// <summary>
/// A tree that shakes its leaves, pushed in the direction of the ram that hit it.
/// </summary>
public class TreeController : PlantController
{
    [PunRPC]
    public void StartShaking(UnityEngine.Vector3 direction)
    {
        playerDirection = direction;

        if (ShakingCoroutine == null)
        {
            ShakingCoroutine = StartCoroutine(Shake());
        }
    }
}
