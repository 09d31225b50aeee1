/*
 * When called on the master client, spawns the "Cart" scene object at this transform after
 * SpawnDelayTime seconds. While enabled, it also listens for Photon events. An event with code 11
 * carries position, rotation and view ID in that order and creates a local copy of the loaded
 * "Cart" prefab with that view ID.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;

public class CartSpawner : MonoBehaviourPun, IOnEventCallback
{
    private GameObject cartPrefab;
    
    private static readonly byte CartInstantiationEventCode = 11;
    
    public float SpawnDelayTime = 1.0f;

    private void Awake()
    {
        cartPrefab = Resources.Load("Cart") as GameObject;
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled spawner handles no
        // events.
        PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
    }

    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;
    }

    public void SpawnCart()
    {
        if ( PhotonNetwork.IsMasterClient )
        {
            StartCoroutine(SpawnCartDelayed(SpawnDelayTime));
        }
    }

    private IEnumerator SpawnCartDelayed(float time)
    {
        yield return new WaitForSeconds(time);

        PhotonNetwork.InstantiateSceneObject("Cart", transform.position, transform.rotation, 1);
    }

    public void OnEvent(EventData photonEvent)
    {
        if ( photonEvent.Code == CartInstantiationEventCode )
        {
            object[] data = (object[])photonEvent.CustomData;
            GameObject cart = Instantiate( cartPrefab, (Vector3)data[0], (Quaternion)data[1] );
            cart.GetComponent<PhotonView>().ViewID = (int)data[2];
        }
    }
}
