/*
 * Breaks a prop apart when the Destroy RPC arrives. With more than one child, each child that has
 * a Rigidbody is freed and blown outward. With one child or none, the object itself is freed
 * instead. Each freed part waits 5 s, shrinks to zero over 2 s and is then destroyed, and the blob
 * shadow shrinks away in 0.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Photon.Pun;
using UnityEngine;

public class DestroyableObject : MonoBehaviour
{
    public GameObject blobShadow;

    [PunRPC]
    public void Destroy(float force, Vector3 explosionCentre)
    {
        // One child counts as a single piece, so that case moves the root object.
        if (transform.childCount > 1)
        {
            foreach (Transform child in transform)
            {
                // Children without a Rigidbody stay where they are and are never shrunk.
                if (child.GetComponent<Rigidbody>() != null)
                {
                    child.GetComponent<Rigidbody>().isKinematic = false;
                    // The explosion has a radius of 10 and an upward modifier of 1, and the force
                    // is applied as an impulse.
                    child.GetComponent<Rigidbody>().AddExplosionForce(force, explosionCentre, 10, 1, ForceMode.Impulse);
                    StartCoroutine(ScalingDelayer(5f, child));
                    child.gameObject.layer = 13;
                }
            }
        }
        else
        {
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().AddExplosionForce(force, explosionCentre, 10, 1, ForceMode.Impulse);
            StartCoroutine(ScalingDelayer(5f, transform));
            gameObject.layer = 13;
        }

        if (blobShadow != null) { 
            blobShadow.transform.DOScale(0, 0.5f).SetEase(Ease.InCubic);
        }
    }

    private IEnumerator ScalingDelayer(float delay, Transform transformToScale)
    {
        yield return new WaitForSeconds(delay);
        transformToScale.DOScale(0, 2f).SetEase(Ease.InOutCubic).OnComplete(() =>
        {
            Destroy(transformToScale.gameObject);
        });
    }

}
