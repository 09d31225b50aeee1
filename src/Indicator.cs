/*
 * Spins a projector marker each frame and eases its projection toward maxSize once it is over 3
 * units from its parent, otherwise or when enabled holding it at 0.6.
 */
using UnityEngine;

public class Indicator : MonoBehaviour
{
    public Projector projector;
    public float rotSpeed = 5f;
    public float maxSize = 0.8f;

    private void Awake()
    {
    }

    private void Update()
    {
        // The rotation step is per frame, not per second, so the spin speed follows the frame
        // rate.
        transform.Rotate(new Vector3(0f, 0f, rotSpeed));

        if (Vector3.Distance(transform.parent.position, transform.position) > 3f)
        {
            projector.orthographicSize = Mathf.Lerp(projector.orthographicSize, maxSize, Time.deltaTime);
        }
        else
        {
            projector.orthographicSize = 0.6f;
        }
    }

    private void OnEnable()
    {
        transform.position = transform.parent.position;
        projector.orthographicSize = 0.6f;
    }
}
