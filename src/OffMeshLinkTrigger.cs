/*
 * Starts a jump toward the link's end point when an object with a MoveTo enters this trigger.
 */
using UnityEngine;
using UnityEngine.AI;

public class OffMeshLinkTrigger : MonoBehaviour
{
    private OffMeshLink offMeshLink;
    // Start is called before the first frame update
    void Start()
    {
        offMeshLink = GetComponent<OffMeshLink>();
    }

    private void OnTriggerEnter(Collider other)
    {
        MoveTo controller = other.GetComponent<MoveTo>();
        if (controller != null)
        {
            // The coroutine belongs to this trigger's component, so disabling or destroying this
            // object stops the jump.
            StartCoroutine(controller.Jump(offMeshLink.endTransform.position));
        }
    }

}
