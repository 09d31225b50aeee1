/*
 * Shrinks or grows a shadow sprite under _parent depending on whether ground is found beneath it.
 * Each frame, if movable, it probes four points at the corners of a square around the parent. Only
 * when all four overlap a collider on _layerMask is the shadow shown. The scale eases toward its
 * starting size or toward zero, and the rotation is pinned flat on the ground.
 */
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
    [Header("Settings")]
    public Transform _parent;
    public Vector3 _parentOffset = new Vector3(0, .01f, 0);
    public LayerMask _layerMask;
    public bool IsMovable = true;

    public float contactCheckDistanceFromCenter = 0.6f;
    public float contactCheckRadius = 0.2f;
    public float lerpSpeed = 10f;
    public bool shouldScaleItself = true;
    public float visibilityLerpSpeed = 3f;
    public bool shouldBeVisible = true;
    /// <summary>
    /// One slot is enough to know whether anything overlaps. It is cleared before each query
    /// because the non-alloc call leaves old entries in place when nothing is found.
    /// </summary>
    private Collider[] overlapResults = new Collider[1];

    private SpriteRenderer blobShadowRenderer;
    private Vector3 startingScale;
    private Vector3 currentScaleNoHeight; // Does not take height into account

    void Start()
    {
        this.startingScale = transform.localScale;
        this.currentScaleNoHeight = this.startingScale;
        this.blobShadowRenderer = this.GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        if (this.IsMovable)
        {
            if (this.CheckAllContacts())
            {
                // The lerp factor is visibilityLerpSpeed times deltaTime: at 3 and 60 fps that is
                // 0.05, so each frame closes 5% of the gap.
                this.currentScaleNoHeight =
                    Vector3.Lerp(this.currentScaleNoHeight, this.startingScale, visibilityLerpSpeed * Time.deltaTime);
            }
            else
            {
                this.currentScaleNoHeight =
                    Vector3.Lerp(this.currentScaleNoHeight, Vector3.zero, visibilityLerpSpeed * Time.deltaTime);
            }
            transform.localScale = this.currentScaleNoHeight;
            // Set in world space, so the shadow stays flat facing down even when the parent
            // rotates.
            transform.rotation = Quaternion.Euler(90f, 180f, 0f);
        }
    }

    private bool CheckAllContacts()
    {
        // With the parent at the origin and a distance of 0.6, the corners are (-0.6,0,0.6),
        // (0.6,0,0.6), (0.6,0,-0.6) and (-0.6,0,-0.6). _parent must be set.
        Vector3[] checkPoints = new Vector3[4];
        checkPoints[0] = (_parent.transform.position -
            Vector3.right * contactCheckDistanceFromCenter +
            Vector3.forward * contactCheckDistanceFromCenter);
        checkPoints[1] = (_parent.transform.position +
            Vector3.right * contactCheckDistanceFromCenter +
            Vector3.forward * contactCheckDistanceFromCenter);
        checkPoints[2] = (_parent.transform.position +
            Vector3.right * contactCheckDistanceFromCenter +
            -Vector3.forward * contactCheckDistanceFromCenter);
        checkPoints[3] = (_parent.transform.position +
            -Vector3.right * contactCheckDistanceFromCenter +
            -Vector3.forward * contactCheckDistanceFromCenter);

        for (int i = 0; i < checkPoints.Length; i++)
        {
            this.overlapResults[0] = null;
            Physics.OverlapSphereNonAlloc(checkPoints[i], contactCheckRadius, overlapResults, this._layerMask, QueryTriggerInteraction.Ignore);
            if (this.overlapResults[0] == null)
            {
                // A single corner without ground hides the shadow, so it fades out as soon as the
                // parent partly overhangs an edge.
                return false;
            }
        }
        return true;
    }
}
