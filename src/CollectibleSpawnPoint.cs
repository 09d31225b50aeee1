/*
 * Manages one spawn spot that falls as a physics body until it touches terrain, then pins its
 * position on all clients. On game start the master makes it non-kinematic and runs the spawn
 * loop. While the spot is not yet initialized, the loop waits one to two SpawnDelays and spawns;
 * after that it waits until the spot is free and has no players inside. Each spawned pickup marks
 * the spot occupied on all clients, and destroying that pickup sends a Release RPC, which frees
 * the spot and restarts the loop on the master. On game end the spot stops its coroutines and
 * cleans up its view.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class CollectibleSpawnPoint : MonoBehaviourPunCallbacks
{
    public bool IsOccupied = false;
    public bool IsInitialized = false;
    private bool isPlaced = false;
    public float SpawnDelay = 10.0f;

    private List<GameObject> playersInside = new List<GameObject>();

    public List<string> AvailableCollectibles = new List<string>{
        "Coin",
        "Food",
        "InvulnerableCollectible",
        "InfiniteStaminaCollectible",
        "BlindCollectible"
    };

    private void Awake() 
    {
        GameplayController.Instance.gameStartEvent.AddListener( Initialize );
        GameplayController.Instance.gameEndedEvent.AddListener( Clean );
    }

    public void Initialize()
    {
        if ( PhotonNetwork.IsMasterClient && SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap )
        {
            GetComponent<Rigidbody>().isKinematic = false;
            StartCoroutine( Spawn() );
        }
    }

    private void Clean()
    {
        StopAllCoroutines();
        PhotonNetwork.OpCleanRpcBuffer(photonView);
        PhotonNetwork.LocalCleanPhotonView(photonView);
    }

    private IEnumerator Spawn()
    {
        while ( GameplayController.Instance.gameState == GameplayController.GameState.GameRunning )
        {
            if ( !IsInitialized )
            {
                yield return StartCoroutine(InitializeSpawning());
            }
            // While the spot is occupied, the loop only rechecks every SpawnDelay seconds.
            yield return new WaitForSeconds(SpawnDelay);
            if ( !IsOccupied ) 
            {
                // Waits for players to leave the area so a pickup never appears under someone
                // standing there; players destroyed inside it (kicked, gone) leave no exit.
                yield return new WaitUntil(()=>{ playersInside.RemoveAll(p => p == null); return playersInside.Count == 0;});
                if ( ShouldSpawn() )
                {
                    SpawnRandomCollectible();
                }                
                // Ends after one attempt whether or not ShouldSpawn passed; after that, only a
                // Release starts the loop again.
                yield break;
            }
        }
    }

    private void SpawnRandomCollectible()
    {
        SpawnCollectible(AvailableCollectibles[Random.Range(0, AvailableCollectibles.Count)]);
    }

    public void SpawnCollectible( string prefabName )
    {
        GameObject collectible = SpawnObject(prefabName, transform.position, Quaternion.identity);
        // Because an RPC to All runs locally at once, IsOccupied is already true on the master
        // before the loop checks it again.
        photonView.RPC("Occupy", RpcTarget.All);
        if ( collectible != null )
        {
            // This listener fires from the pickup's OnDestroy, which runs on the master, so the
            // spot is freed for every client.
            collectible.GetComponent<Collectible>().OnCollectibleCollected.AddListener(() =>
            {
                photonView.RPC("Release", RpcTarget.AllViaServer);
            });
        }
    }

    /// <summary>
    /// Coroutines from the old master are lost, so the point frees itself and spawns again under
    /// the new master; one that has not landed yet re-initializes.
    /// </summary>
    public override void OnMasterClientSwitched( Player newMasterClient )
    {
        if ( GameplayController.Instance.gameState == GameplayController.GameState.GameRunning )
        {
            IsInitialized = isPlaced;
            Release();
        }
    }

    private GameObject SpawnObject( string prefabName, Vector3 position, Quaternion rotation )
    {
        return PhotonNetwork.InstantiateSceneObject(prefabName, position, rotation, 0);
    }

    private void OnTriggerEnter(Collider other)
    {
        if ( GameplayController.Instance.gameState == GameplayController.GameState.GameRunning )
        {
            if ( other.gameObject.layer == LayerMask.NameToLayer("Terrain") )
            {
                if ( !isPlaced )
                {
                    // Sends the landing position so that every client pins the spot in the same
                    // place; isPlaced, which the RPC sets, stops later terrain contacts from
                    // sending it again.
                    photonView.RPC("SetInitialized", RpcTarget.All, transform.position);
                }
            }
            if ( other.gameObject.tag == "Player" )
            {
                if ( !playersInside.Contains(other.gameObject) ) playersInside.Add(other.gameObject);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if ( GameplayController.Instance.gameState == GameplayController.GameState.GameRunning )
        {
            if ( other.gameObject.tag == "Player" )
            {
                if ( playersInside.Contains(other.gameObject) ) playersInside.Remove(other.gameObject);
            }
        }
    }

    private IEnumerator InitializeSpawning()
    {
        // With SpawnDelay 10, for example, the first spawn happens between 10 and 20 seconds after
        // start.
        yield return new WaitForSeconds(Random.Range(SpawnDelay, 2f*SpawnDelay));
        SpawnRandomCollectible();
    }

    private bool ShouldSpawn()
    {
        GameObject self = gameObject;
        return Utils.isObjectOverObjectOfTag(ref self, "Terrain");
    }

    [PunRPC]
    private void Occupy()
    {
        IsOccupied = true;
    }

    [PunRPC]
    private void Release()
    {
        IsOccupied = false;
        // Stops any loop that is still running before restarting, so the master never runs two
        // Spawn coroutines at once.
        StopAllCoroutines();
        if ( PhotonNetwork.IsMasterClient && SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap )
        {
            StartCoroutine(Spawn());
        }
    }

    [PunRPC]
    private void SetInitialized(Vector3 pos)
    {
        transform.position = pos;
        isPlaced = true;
        // Removing the Rigidbody fixes the landed spot in place, and the trigger radius grows to
        // 5.5, so players close to the point, and not only those standing on it, count as inside.
        Destroy( GetComponent<Rigidbody>() );
        GetComponent<SphereCollider>().radius = 5.5f;
        IsInitialized = true;
    }

    private void OnDrawGizmos() 
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
}
