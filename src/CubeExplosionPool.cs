/*
 * Keeps a growable list of inactive cube primitives, with a Rigidbody each, for CubeExplosion to
 * draw from through the static Instance. A piece counts as free whenever it is inactive in the
 * hierarchy. GetPrimitive sizes the first free piece, activates it and returns it. If no piece is
 * free, it adds a new one and calls itself again, and that call then finds the new piece.
 */
using System.Collections.Generic;
using UnityEngine;

public class CubeExplosionPool : MonoBehaviour
{
    public static CubeExplosionPool Instance;

    public int primitivesCount;

    public List<GameObject> primitivesPool;

    void Awake()
    {
        // Set in Awake, but primitivesPool only exists once Start has run, so GetPrimitive needs
        // this component to have started.
        Instance = this;
    }

    void Start()
    {
        InitializeObjectPool();
    }

    /// <summary>
    /// Instantiate primitives and assign them to pool list
    /// </summary>
    private void InitializeObjectPool()
    {
        primitivesPool = new List<GameObject>();
        // A primitivesCount of zero leaves the list empty, so the first request creates the first
        // piece.
        for (var i = 0; i < primitivesCount; i++)
        {
            primitivesPool.Add(CreatePiece());
        }
    }

    /// <summary>
    /// Creates an inactive primitive parented to the pool
    /// </summary>
    private GameObject CreatePiece()
    {
        GameObject piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
        piece.SetActive(false);
        piece.AddComponent<Rigidbody>();
        piece.layer = 13;
        piece.AddComponent<DestroyWithScaleChange>();
        piece.transform.parent = transform;
        return piece;
    }

    /// <summary>
    /// Get primatives from cube explosion pool
    /// </summary>
    public GameObject GetPrimitive(float size)
    {
        for (var i = 0; i < primitivesPool.Count; i++)
        {
            if (primitivesPool[i].activeInHierarchy == false)
            {
                primitivesPool[i].transform.localScale = new Vector3(size, size, size);
                // Mass equals edge length; a 0.5 cube weighs 0.5.
                primitivesPool[i].GetComponent<Rigidbody>().mass = size;
                primitivesPool[i].SetActive(true);
                return primitivesPool[i];
            }
        }
        primitivesPool.Add(CreatePiece());
        // This recursion ends at once, because the piece just added is inactive.
        return GetPrimitive(size);
    }

}
