// Stand-in for the fracturing asset's FracturedObject and FracturedChunk: an object made of chunk children that
// can break apart. A detached chunk leaves its parent, becomes a falling Rigidbody and is removed after a while.
namespace UnityEngine
{
    public class FracturedObject : MonoBehaviour
    {
        public GameObject SingleMeshObject;

        public void CollapseChunks()
        {
            foreach (var chunk in GetComponentsInChildren<FracturedChunk>()) chunk.Detach(this);
        }

        public void Explode(Vector3 position, float force)
        {
            foreach (var chunk in GetComponentsInChildren<FracturedChunk>()) chunk.Detach(this)?.AddExplosionForce(force, position, 0f);
        }
    }

    public class FracturedChunk : MonoBehaviour
    {
        const float Lifetime = 10f;
        bool detached;

        // The whole-object mesh is hidden once the first chunk comes off.
        internal Rigidbody Detach(FracturedObject owner)
        {
            if (detached) return null;
            detached = true;
            if (owner.SingleMeshObject != null) owner.SingleMeshObject.SetActive(false);
            transform.SetParent(null, true);
            var rb = GetComponent<Rigidbody>() ?? gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.useGravity = true;
            Destroy(gameObject, Lifetime);
            return rb;
        }
    }
}
