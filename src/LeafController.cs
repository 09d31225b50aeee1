/*
 * Turns a mesh into a particle burst when it first touches a terrain tile. Start shapes a child
 * particle system to emit from this mesh's triangles and gives it the mesh's material. The
 * collision starts a coroutine that hides the mesh, plays the burst, waits one particle lifetime
 * and then destroys the object, through Photon when it has a PhotonView.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class LeafController : MonoBehaviour
{
    private ParticleSystem explosionParticleSystem;
    private bool hasCollided;

    private void Start()
    {
        // The true argument also finds a particle system whose object is inactive, which Explode
        // switches on later.
        explosionParticleSystem = GetComponentInChildren<ParticleSystem>(true);

        var shape = explosionParticleSystem.shape;
        shape.shapeType = ParticleSystemShapeType.Mesh;
        shape.mesh = GetComponent<MeshFilter>().mesh;
        shape.scale = new Vector3(0.7f, 0.7f, 0.7f);
        shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;

        GetComponentInChildren<ParticleSystemRenderer>(true).material = GetComponent<MeshRenderer>().sharedMaterial;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "TerrainTile" && !hasCollided)
        {
            StartCoroutine(Explode());
        }
    }

    private IEnumerator Explode()
    {
        // Set first, so a second terrain hit during the Trunk delay starts no other burst.
        hasCollided = true;
        if(this.gameObject.name == "Trunk"){
            yield return new WaitForSeconds(1.5f);
        }
        explosionParticleSystem.gameObject.SetActive(true);
        explosionParticleSystem.Play();
        GetComponent<MeshRenderer>().enabled = false;

        // Waiting the start lifetime lets the particles play out before the object and its child
        // system are destroyed; only the constant value of startLifetime is read.
        yield return new WaitForSeconds(explosionParticleSystem.main.startLifetime.constant);

        if (gameObject.GetPhotonView() != null)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
