/*
 * Moves a floating terrain tile in FixedUpdate. Two movements can apply: a steady drift stored in
 * constantVelocity, and a looping vertical bob read from an animation curve. Detach, started by
 * the StartDetach RPC, plays effects, waits 1 s, kills attached collectibles and then begins the
 * drift. A player touching a disconnected tile sends an RPC that sinks it on every client.
 * MoveTowardsCenter and SetInitialState turn the bobbing off, and no method here turns it back on.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Photon.Pun;
using UnityEngine;

public class DetachedTerrainTileController : MonoBehaviour
{
    public float index;
    [Space]
    public AnimationCurve appliedVerticalVelocity;
    public float verticalVariationAmplitude = 2;
    public float curveTime = 4;
    [Space]
    public Transform customDirection;
    [Space]
    public bool isDetached;
    public bool isDisconnectedFromMain;

    private new Rigidbody rigidbody;

    private float currentCurveTime;
    private Vector3 constantVelocity = Vector3.zero;
    private bool shouldMoveVertical = true;

    private Transform particles;

    private float startYPosition;
    public float maxVerticalVelocity = 10;


    void Start()
    {
        rigidbody        = GetComponent<Rigidbody>();
        // A random start phase keeps tiles from bobbing in step with each other.
        currentCurveTime = Random.value;
        particles        = transform.Find("Particles");
        startYPosition   = transform.position.y;
    }

    void FixedUpdate()
    {
        Move();
    }

    public void MoveTowardsCenter(float duration, Vector3 center, Ease ease, bool withParticles)
    {
        shouldMoveVertical = false;
        rigidbody
        .DOMove(center, duration)
        .SetEase(ease)
        .OnComplete(() =>
        {
            // Effects play only when the tween finishes on a tile that hasn't detached.
            if (withParticles && !isDetached)
            {
                PlayParticles();
                AudioManager.Instance.Play("ExplosionFX", 0.15f);
            }
        });
    }

    public void SetInitialState()
    {
        shouldMoveVertical = false;
        // Puts the tile back at its starting height and leaves it still.
        transform.position = new Vector3(transform.position.x, startYPosition, transform.position.z);
    }

    public void PlayParticles()
    {
        if (particles != null)
        {
            foreach (Transform t in particles)
            {
                t.GetComponent<ParticleSystem>().Play();
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // The zero-velocity check makes the tile react only once, and only if it isn't already
        // drifting.
        if (isDisconnectedFromMain && 
            collision.gameObject.tag == "Player" &&
            constantVelocity == Vector3.zero)
        {

            GetComponent<PhotonView>().RPC("SetConstantForceDown", RpcTarget.All);
        }
    }

    [PunRPC]
    private void SetConstantForceDown()
    {
        // Sinks the tile at 20 units per second.
        constantVelocity = new Vector3(0, -20, 0);
    }

    void Move()
    {
        if (constantVelocity != Vector3.zero)
        {
            // In FixedUpdate, Time.deltaTime equals the fixed step, so the drift is per second.
            rigidbody.MovePosition(this.transform.position + constantVelocity * Time.deltaTime);
        }

        if (shouldMoveVertical)
        {
            // With curveTime 4 the phase gains 0.25 each second; subtracting 1 wraps it and keeps
            // the remainder.
            currentCurveTime += Time.fixedDeltaTime / curveTime;
            if(currentCurveTime > 1)
            {
                currentCurveTime--;
            }
            // Height is the starting y plus curve value × amplitude; a curve value of 0.5 with
            // amplitude 2 gives startY + 1.
            float curveYvalue  = startYPosition + appliedVerticalVelocity.Evaluate(currentCurveTime) * verticalVariationAmplitude;
            Vector3 newPos     = new Vector3(transform.position.x, curveYvalue, transform.position.z);
            rigidbody.MovePosition(newPos);
        }

    }

    [PunRPC]
    public void StartDetach(Vector3 velocity)
    {
        StartCoroutine(Detach(velocity));
    }

    public IEnumerator Detach(Vector3 velocity)
    {
        PlayParticles();
        AudioManager.Instance.Play("EarthquakeFX", 1);
        yield return new WaitForSeconds(1);
        AudioManager.Instance.Play("TileDetachment", 1);

        var collectiblesAttachedToTile = GetComponentsInChildren<Collectible>();
        // Collectibles attached to the tile are killed before it drifts away.
        foreach (Collectible c in collectiblesAttachedToTile)
            c.Kill();

        constantVelocity = velocity;
        isDetached = true;
        shouldMoveVertical = false;
    }

    void OnDrawGizmos()
    {
        // Draws a line from the tile's pivot down to the mesh centre projected onto y = 0.
        var meshCenter = GetComponent<Renderer>().bounds.center;
        Vector3 groundPoint = new Vector3(meshCenter.x, 0, meshCenter.z);
        Gizmos.DrawLine(transform.position, groundPoint);
    }
}
