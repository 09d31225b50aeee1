/*
 * Kills the local player and dissolves or destroys other objects entering this trigger, doing
 * nothing while the game is in the lobby or the terrain is moving close. Terrain tiles are left
 * alone, except detached ones, which get a dissolve component per renderer; anything else is
 * destroyed, via Photon by the master client when it has a PhotonView, else locally.
 */
using UnityEngine;
using Photon.Pun;

public class DeathTrigger : MonoBehaviour {

    public Material DissolveMat;

    Collider collider;

    // Start is called before the first frame update
    void Start() {
        // Cached for the bounds test that decides whether an entering player dies.
        collider = GetComponent<Collider>();
    }

    private void OnTriggerEnter(Collider other) {
        if(GameplayController.Instance.gameState == GameplayController.GameState.InLobby) {
            return;
        }

        if (GameplayController.Instance.gameState == GameplayController.GameState.TerrainMovingClose) {
            return;
        }

        if (other.gameObject.tag.Equals("Player")) {
            PlayerManager player = other.GetComponent<PlayerManager>();
            if (player != null && player.photonView.IsMine) {
                if (player.playerState != PlayerManager.PlayerState.isDead) {
                    // The player's pivot, not just its collider, must be inside the bounds;
                    // OnTriggerStay repeats this check while the player remains.
                    if (collider.bounds.Contains(other.transform.position)) {
                        player.Kill();
                    }
                }
            }
            return;
        }

        if (other.gameObject.tag.Equals("TerrainTile") || other.gameObject.tag.Equals("DetachedTerrainTile")) {
            if(other.gameObject.tag.Equals("DetachedTerrainTile")) {
                DissolveObject(other.gameObject);
            }
            return;
        }

        // On non-master clients a networked object also falls through to a local Destroy.
        if (other.gameObject.GetPhotonView() != null && PhotonNetwork.IsMasterClient) {
            PhotonNetwork.Destroy(other.gameObject);
        }
        else {
            Destroy(other.gameObject);
        }
        
    }

    // A player whose pivot was not yet inside on entering is checked again while it stays.
    private void OnTriggerStay(Collider other) {
        if (other.gameObject.tag.Equals("Player")) {
            OnTriggerEnter(other);
        }
    }

    private void DissolveObject(GameObject tile) {
        MeshRenderer[] meshRenderers = tile.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in meshRenderers) {
            DissolveObject dissolve = meshRenderer.gameObject.AddComponent<DissolveObject>();
            dissolve.MaterialToSwitch = DissolveMat;
            dissolve.meshRenderer = meshRenderer;
        }
    }
}
