using UnityEngine;

/// <summary>
/// Shrinks a pooled explosion piece away after its lifetime and deactivates it, so the pool can reuse it.
/// </summary>
public class DestroyWithScaleChange : MonoBehaviour
{
    public float lifeTime = 2f;
    public float shrinkTime = 1f;

    private float enabledTime;
    private Vector3 startScale;

    private void OnEnable()
    {
        enabledTime = Time.time;
        startScale = transform.localScale;
    }

    private void Update()
    {
        float shrink = (Time.time - enabledTime - lifeTime) / shrinkTime;
        if (shrink <= 0)
        {
            return;
        }
        transform.localScale = Vector3.Lerp(startScale, Vector3.zero, shrink);
        if (shrink >= 1)
        {
            gameObject.SetActive(false);
        }
    }
}
