/*
 * Destroys its own game object TimeToDestroy seconds after Awake.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class DestroyMe : MonoBehaviour
{
    public float TimeToDestroy = 2;

    private void Awake()
    {
        // The delay is read in Awake, so a change made after instantiation has no effect.
        StartCoroutine(DestroyMeCR(TimeToDestroy));
    }

    private IEnumerator DestroyMeCR(float time) {
        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }
}
