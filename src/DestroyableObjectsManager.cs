/*
 * Collects the FracturedObject children in Awake, then checks them in a coroutine, one object per
 * frame. When a downward ray hits something whose root isn't tagged Terrain, that object explodes
 * and leaves the list. The coroutine ends once the list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DestroyableObjectsManager : MonoBehaviour
{
    private List<FracturedObject> DestroyableObjects;
    public float OnDetachExplosionForce = 500f;

    private void Awake()
    {
        DestroyableObjects = GetComponentsInChildren<FracturedObject>().ToList();
    }

    void Start()
    {
        StartCoroutine(GroundCheck());
    }

    private IEnumerator GroundCheck()
    {
        while (DestroyableObjects.Count > 0)
        {
            // Iterating backwards lets RemoveAt run without skipping entries; with 30 objects,
            // each one is checked every 30 frames.
            for (int i = DestroyableObjects.Count - 1; i >= 0; i--)
            {
                RaycastHit hit;
                // If the ray hits nothing, the object stays and is checked again on the next pass.
                if (Physics.Raycast(DestroyableObjects[i].transform.position, Vector3.down, out hit) && hit.transform.root.gameObject.tag != "Terrain")
                {
                    DestroyableObjects[i].Explode(DestroyableObjects[i].transform.position, OnDetachExplosionForce);
                    DestroyableObjects.RemoveAt(i);
                }
                yield return null;
            }
        }
    }
}
