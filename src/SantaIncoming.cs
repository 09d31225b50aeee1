/*
 * Moves this object to SantaPlace over five seconds with a bouncing ease.
 */
using DG.Tweening;
using UnityEngine;

public class SantaIncoming : MonoBehaviour
{
    public Transform SantaPlace;
    public void SantaIsComing()
    {
        transform.DOMove(SantaPlace.position, 5f).SetEase(Ease.InOutBounce);
    }
}
