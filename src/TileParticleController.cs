/*
 * Sizes a particle burst to the emitter's shape radius and plays it on request. Start sets burst 0
 * to emissionOnRadiusOne times the radius, rounded; for example, 30 times a radius of 1.5 gives 45
 * particles. Start also walks up the hierarchy to the first transform that has a Rigidbody and
 * stores it as the parent tile.
 */
using UnityEngine;

public class TileParticleController : MonoBehaviour
{
    public int emissionOnRadiusOne = 30;

    private ParticleSystem particleSystem;
    private GameObject parentTile;

    // Start is called before the first frame update
    void Start()
    {
        particleSystem = GetComponent<ParticleSystem>();
        parentTile = GetParentTile(transform);
        ParticleSystem.EmissionModule emitter = particleSystem.emission;
        emitter.SetBurst(0, new ParticleSystem.Burst(0f, (float)Mathf.RoundToInt(emissionOnRadiusOne * particleSystem.shape.radius)));
    }

    public void PlayParticles()
    {
        particleSystem.Play();
    }

    /// <summary>
    /// The given transform is checked first, so an object with its own Rigidbody counts as its own
    /// parent tile.
    /// </summary>
    private GameObject GetParentTile(Transform current)
    {
        if (current.GetComponent<Rigidbody>() != null)
        {
            return current.gameObject;
        }

        return GetParentTile(current.parent);
    }
}
