using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Unity calls OnParticleCollision for particles with collision messages enabled. Each call fires
/// particleCollissionEvent once.
/// </summary>
public class GoldUICollider : MonoBehaviour
{
    //Gold particle collision
    public UnityEvent particleCollissionEvent = new UnityEvent();
    void OnParticleCollision(GameObject other)
    {
        if (particleCollissionEvent != null)
            particleCollissionEvent.Invoke();
        
    }
}
