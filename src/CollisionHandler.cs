/*
 * Decides how the local player, or a bot, reacts when it hits something while the game is running.
 * Each hit is sorted by the other object's tag, and one cooldown timer is shared by every obstacle
 * kind. A prop struck while dashing or dash-locked is broken through its network view. Every other
 * accepted hit ends in HandleBounce, which pushes the player horizontally away from the contact
 * point. ApplyFullBounce then clears the body's motion and applies the push as one impulse. Each
 * accepted hit also sends a sound RPC to all clients through the local player's PlayerManager
 * view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using DG.Tweening;
using CommandPattern;
using UnityEngine.SceneManagement;

public class CollisionHandler : MonoBehaviourPun
{
    /// <summary>
    /// Cached in Start and used by ApplyFullBounce to reset motion before the knockback impulse.
    /// </summary>
    private Rigidbody rigidbody;
    private DashCommandReceiver dashCommandReceiver;

    /// <summary>
    /// One timestamp for every tag, so any accepted hit blocks all others for 0.2 s; a tree at
    /// t=5.0 makes a prop at t=5.1 do nothing.
    /// </summary>
    private float lastObjectCollisionTime;

    /// <summary>
    /// The serialized value is replaced in Start by the local player manager's particle prefab.
    /// </summary>
    [SerializeField] private GameObject HitParticleSystem;
    /// <summary>
    /// The base for every push: bounces use a half or two-thirds of it, and props receive a quarter
    /// of it.
    /// </summary>
    public float fullBounceForce = 1200;

    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        dashCommandReceiver = GetComponent<DashCommandReceiver>();
        // Taken from the local player's manager, so bots on this client spawn the same particle
        // prefab.
        HitParticleSystem = PlayerManager.LocalPlayerManagerInstance.HitParticleSystem;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Remote copies of a player ignore the hit, so the response runs on the client that owns
        // this view, or for a bot.
        if (photonView.IsMine || GetComponent<PlayerManager>().isBot)
        {
            if (GameplayController.Instance.gameState == GameplayController.GameState.GameRunning)
            {
                if (collision.gameObject.tag == "DestroyableObject" &&
                    Time.time - lastObjectCollisionTime > 0.2f)
                {
                    lastObjectCollisionTime = Time.time;
                    HandleDestroyableObjectCollision(collision);
                    // The sound RPC carries this object's name and a volume of 0.3, and it goes to
                    // every client.
                    PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PlaySound", RpcTarget.All, "RamHit", 0.3f, gameObject.transform.name, false);

                }
                else if (collision.gameObject.tag == "Tree" &&
                    Time.time - lastObjectCollisionTime > 0.2f)
                {
                    lastObjectCollisionTime = Time.time;
                    HandleTreeCollision(collision);
                    PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PlaySound", RpcTarget.All, "TreeHit", 1f, gameObject.transform.name, false);
                }
                else if (collision.gameObject.tag == "NonMovableObject")
                {
                    if (Time.time - lastObjectCollisionTime > 0.2f)
                    {
                        lastObjectCollisionTime = Time.time;
                        HandleNonMovableObjectCollision(collision);
                        PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PlaySound", RpcTarget.All, "RamHit", 0.3f, gameObject.transform.name, false);
                    }
                }
                else if (collision.gameObject.tag == "TerrainTile" || collision.gameObject.tag == "Terrain")
                {
                    // Ground contact only counts once the player has sunk below y = -0.3; higher
                    // terrain contacts are ignored.
                    if (transform.position.y < -0.3f)
                    {
                        if (Time.time - lastObjectCollisionTime > 0.2f 
                            && collision.gameObject.name != "SM_en_desertIsland_part14")
                        {
                            lastObjectCollisionTime = Time.time;
                            HandleNonMovableObjectCollision(collision);
                            PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PlaySound", RpcTarget.All, "RamHit", 0.3f, gameObject.transform.name, false);
                        }
                    }
                }
            }
        }


    }

    private void HandleDestroyableObjectCollision(Collision collision)
    {
        // A dashing or dash-locked player smashes the prop; a player moving normally bounces off
        // it instead.
        if (dashCommandReceiver.isDashing || GetComponent<PlayerManager>().isDashLocked)
        {
            Instantiate(HitParticleSystem, collision.contacts[0].point, transform.rotation);
            PhotonView propPhotonView = collision.gameObject.GetPhotonView();
            if (propPhotonView == null)
            {
                // Used only when the hit collider has no view of its own, so the view must be on
                // the collider or on its direct parent.
                propPhotonView = collision.gameObject.transform.parent.gameObject.GetPhotonView();
            }
            // Calls the Destroy RPC declared in DestroyableObject with a force of 300 at the
            // default 1200 and with the contact as its centre.
            propPhotonView.RPC("Destroy", RpcTarget.All, new object[] { fullBounceForce / 4, collision.contacts[0].point });
        }
        else
        {
            HandleBounce(collision, 1);
        }
    }


    private void HandleNonMovableObjectCollision(Collision collision)
    {
        if (dashCommandReceiver.isDashing)
        {
            Instantiate(HitParticleSystem, collision.contacts[0].point, transform.rotation);
        }
        // Unlike the prop case, the player bounces here even while dashing; the dash only adds
        // particles.
        HandleBounce(collision, 1);
    }

    private void HandleTreeCollision(Collision collision)
    {
        if (dashCommandReceiver.isDashing)
        {
            // Sent buffered through the server, so players who join later also receive the shake.
            collision.gameObject.GetPhotonView().RPC("StartShaking", RpcTarget.AllBufferedViaServer, transform.forward);
            Instantiate(HitParticleSystem, collision.contacts[0].point, transform.rotation);
        }
        HandleBounce(collision, 1);
    }

    private void HandleCartCollision(Collision collision)
    {
        HandleBounce(collision, 8);
    }

    private IEnumerator DisableKinematic(GameObject go, float time)
    {
        yield return new WaitForSeconds(time);
        go.GetComponent<Rigidbody>().isKinematic = false;
    }

    private void HandleBounce(Collision collision, float forceMultiplier)
    {
        // Worked example: a contact 1 unit ahead gives a unit vector pointing back, which scales
        // to 800 while dashing (1200/1.5) or 600 otherwise.
        Vector3 collisionDirection = transform.position - collision.contacts[0].point;
        // Zeroing y keeps the knockback flat; a contact straight above or below leaves a zero
        // vector, so no push is applied.
        collisionDirection.y = 0;
        collisionDirection.Normalize();
        collisionDirection *= dashCommandReceiver.isDashing ? fullBounceForce / 1.5f : fullBounceForce / 2;
        collisionDirection *= forceMultiplier;
        ApplyFullBounce(collisionDirection);
    }


    private void ApplyFullBounce(Vector3 force)
    {
        AudioManager.Instance.PlaySISO("RamHit", 1, null, false, 0);
        GetComponent<PlayerManager>().StopAndLerpMovementBack(1);
        GetComponent<PlayerManager>().DashLock(0.65f);
        // Clearing velocity first makes the knockback the same size whatever speed the player hit
        // with.
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        rigidbody.AddForce(force, ForceMode.Impulse);
    }



}
