/*
 * Drives a cart that the master client pushes toward negative z every physics step, with the wheel
 * meshes copying their wheel colliders' poses. When the master sees the cart touch a player, it
 * pushes nearby players with a force RPC sent to each player's view and plays an explosion sound.
 * It then runs the explosion visuals locally and sends them by RPC to the other clients. The
 * visuals set the shared exploded flag, throw the wheels off, and hide the body and wheel
 * colliders, and the master destroys the networked cart three seconds later.
 */
using Photon.Pun;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class CartController : MonoBehaviourPunCallbacks
{
    public WheelCollider[] wheelColliders;
    public Transform[] wheelModels;
    public GameObject body;
    public float explosionForce;
    public ParticleSystem explosionParticle;

    private Rigidbody rigidbody;
    private bool exploded = false;
    public float pushForce = 50f;

    private void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        AudioManager.Instance.Play("CartRiding", 0.15f);
    }

    private void FixedUpdate()
    {
        if ( PhotonNetwork.IsMasterClient && !exploded ) 
        {
            // ForceMode.Acceleration ignores mass, so pushForce is a velocity change per second;
            // the push stops once VisualizeExplosion sets exploded.
            rigidbody.AddForce(Vector3.back * pushForce, ForceMode.Acceleration);
        
            for ( int i = 0; i < wheelColliders.Length; i++ )
            {
                Vector3 position;
                Quaternion rotation;
                wheelColliders[i].GetWorldPose(out position, out rotation);
            
                wheelModels[i].position = position;
                wheelModels[i].rotation = rotation;
            }
        }
    }

    private void OnCollisionEnter( Collision collision )
    {
        if ( PhotonNetwork.IsMasterClient && collision.gameObject.tag == "Player" && !exploded ) 
        {
            AddExplosionForces();
            AudioManager.Instance.Play("ExplosionFX", 0.45f);
            VisualizeExplosion();
            // The master has already run the visuals on the line above, so the RPC targets Others;
            // because that local call sets exploded, a later player contact cannot trigger the
            // explosion again.
            this.gameObject.GetPhotonView().RPC("VisualizeExplosion", RpcTarget.Others);
        }
    }
    
    public void AddExplosionForces()
    {
        // Gathers every collider within 2 units; AffectedPlayers stops a player with several
        // colliders from getting more than one force RPC.
        Collider[] collidersInRange = Physics.OverlapSphere( this.transform.position, 2.0f );
        List<GameObject> AffectedPlayers = new List<GameObject>();

        foreach(Collider col in collidersInRange)
        {
            PhotonView playerView = col.GetComponent<PhotonView>();
            if( col.gameObject.tag == "Player" && playerView != null && !AffectedPlayers.Contains(col.gameObject) )
            {
                AffectedPlayers.Add( col.gameObject );
             
                playerView.RPC( "AddExplosionForce", RpcTarget.All, explosionForce, this.transform.position );
            }
        }
    }

    [PunRPC]
    public void VisualizeExplosion()
    {
        exploded = true;
        this.explosionParticle.Play();

        foreach ( Transform model in wheelModels )
        {
            model.SetParent(null);
            model.GetComponent<Rigidbody>().isKinematic = false;
            model.GetComponent<BoxCollider>().enabled = true;
            // The impulse scales with each wheel's offset from the cart's centre, so with
            // explosionForce 10 a wheel 1 unit out gets an impulse of 10 pointing away from the
            // centre.
            Vector3 impulse = (model.transform.position - this.transform.position)*explosionForce;
            model.GetComponent<Rigidbody>().AddForce( impulse, ForceMode.Impulse );
            StartCoroutine(RemoveWheels(2.0f, 2.0f));
        }
        
        this.rigidbody.isKinematic = true;
        body.SetActive(false);
        foreach ( WheelCollider col in wheelColliders)
        {
            col.gameObject.SetActive(false);
        }

        if ( PhotonNetwork.IsMasterClient )
        {
            StartCoroutine(PhotonDestroyAfterTime(3.0f));
        }
    }

    private IEnumerator PhotonDestroyAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        // Clears this view's buffered RPCs on the server before the networked destroy.
        PhotonNetwork.OpCleanRpcBuffer(this.photonView);
        photonView.TransferOwnership(PlayerManager.LocalPlayerManagerInstance.photonPlayer);
        PhotonNetwork.Destroy(gameObject);
    }

    private IEnumerator RemoveWheels(float delay, float duration)
    {
        yield return new WaitForSeconds(delay);

        foreach ( Transform wheel in wheelModels )
        {
            // Each wheel shrinks to zero over duration, and its object is destroyed when that
            // tween completes.
            wheel.DOScale(0.0f,duration).OnComplete(() => { Destroy(wheel.gameObject); });
        }
    }
}
