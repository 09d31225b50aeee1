/*
 * Removes this object over the network TimeToDestroy seconds after Awake, but only on the client
 * that owns its view.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class DestroyMePhoton : MonoBehaviourPun
{
    public float TimeToDestroy = 2;

    private void Awake()
    {
        if (photonView.IsMine)
            StartCoroutine(DestroyMeCR(TimeToDestroy));
    }

    private IEnumerator DestroyMeCR(float time) {
        yield return new WaitForSeconds(time);
        PhotonNetwork.Destroy(gameObject);
    }
}
