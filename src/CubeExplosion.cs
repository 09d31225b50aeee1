/*
 * Shatters this object into a grid of pooled cubes and then pushes every rigidbody nearby outward.
 * A hit on a terrain tile starts it once, and the dev key can start it again. The coroutine places
 * one piece per frame, so the default 5×5×5 grid takes 125 frames. The explosion force is applied
 * after the last piece is placed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CubeExplosion : MonoBehaviour
{
    float cubesPivotDistance;
    Vector3 cubesPivot;

    public int cubesInRow = 5;
    public float cubeSize = 0.5f;
    public float explosionForce = 50f;
    public float explosionRadius = 4;
    public float explosionUpward = 0.4f;

    Color pieceColor;
    bool hasExploded = false;
    bool hasCollided = false;


    // Use this for initialization
    void Start()
    {
        // Half the grid width; with the defaults this is 0.5 × 5 / 2 = 1.25.
        cubesPivotDistance = cubeSize * cubesInRow / 2;
        cubesPivot = new Vector3(cubesPivotDistance, cubesPivotDistance, cubesPivotDistance);
        // Read once, so later changes to the source colour don't reach the pieces.
        pieceColor = GetComponent<MeshRenderer>().sharedMaterial.color;
    }

    // Update is called once per frame
    void Update()
    {
        // A dev-mode key: E shatters every such cube again.
        if (Input.GetKeyDown(KeyCode.E) && GameController.Instance.devModeEnabled)
        {
            StartCoroutine(Explode());
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // hasExploded is set when Explode starts, so a later tile hit does not start a second
        // explosion.
        if (collision.gameObject.tag == "TerrainTile" && !hasExploded)
        {
            StartCoroutine(Explode());
        }
    }

    public IEnumerator Explode()
    {
        hasExploded = true;
        for (int x = 0; x < cubesInRow; x++)
        {
            for (int y = 0; y < cubesInRow; y++)
            {
                for (int z = 0; z < cubesInRow; z++)
                {
                    GameObject piece = CubeExplosionPool.Instance.GetPrimitive(cubeSize);
                    // Worked example: x runs 0..4, giving offsets 0..2.0, and subtracting 1.25
                    // leaves -1.25..0.75 on each axis.
                    piece.transform.position = transform.position + new Vector3(cubeSize * x, cubeSize * y, cubeSize * z) - cubesPivot;
                    // Writes to the piece's shared material, so the colour applies to every
                    // renderer that uses that material.
                    piece.GetComponent<MeshRenderer>().sharedMaterial.color = pieceColor;    
                    // Yielding after each piece spreads the spawning over many frames.
                    yield return null;
                }
            }
        }
        Vector3 explosionPos = transform.position;
        // The sphere takes in the new pieces and also any other rigidbody inside explosionRadius.
        Collider[] colliders = Physics.OverlapSphere(explosionPos, explosionRadius);
        foreach (Collider hit in colliders)
        {
            Rigidbody rb = hit.GetComponent<Rigidbody>();

            if (rb != null)
            {
                rb.AddExplosionForce(explosionForce, transform.position, explosionRadius, explosionUpward);
            }
        }
    }
}
