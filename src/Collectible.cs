/*
 * Base class for pickups that the master client hands out on trigger contact. The master clears
 * CanBeCollected, which reaches the other clients through OnPhotonSerializeView, and delivers the
 * subclass Payload. Bots get the payload directly, and human players get it by RPC on the client
 * that owns their view. Every client then plays the collected animation, after which the master
 * destroys the object. Each live instance sits in the static Collectibles list, and outside the
 * tutorial map the master runs a lifetime loop that kills the pickup when it leaves terrain or its
 * time runs out.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

[RequireComponent(typeof(PhotonView))]
public abstract class Collectible : MonoBehaviourPunCallbacks, IPunObservable
{
    public static List<Collectible> Collectibles = new List<Collectible>();

    public UnityEngine.Events.UnityEvent OnCollectibleCollected = new UnityEngine.Events.UnityEvent();
    
    private Tween currentTween;
    
    [SerializeField]
    private bool CanBeCollected = true;
    public float LifeTime = 15f;

    public List<Collectible> debugList = new List<Collectible>();

    protected abstract void Payload(int playerViewID);

    private void Update() 
    {
        debugList = Collectibles;
    }

    protected virtual void Awake()
    {
        // The spawn tween is kept in currentTween so that CollectedAnimation can stop it if the
        // pickup is taken while still growing.
        SpawningAnimation();
        Initialize();
        Collectibles.Add(this);
        if ( PhotonNetwork.IsMasterClient && SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap )
        {
            StartCoroutine(LifeCycle());
        }
    }

    protected virtual void Initialize(){}

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if ( stream.IsWriting )
        {
            stream.SendNext( CanBeCollected );
        }
        else
        {
            this.CanBeCollected = (bool)stream.ReceiveNext();
        }
    }

    protected void OnTriggerEnter(Collider collision)
    {
        if ( PhotonNetwork.IsMasterClient && collision.gameObject.tag == "Player" && CanBeCollected )
        {
            // Cleared before the payload goes out, so a second trigger in the same frame, from
            // another player or collider, cannot collect it twice.
            CanBeCollected = false;
            PlayerManager player = collision.gameObject.GetComponent<PlayerManager>();
            ReleasePayload(player);
            photonView.RPC("CollectibleCollected", RpcTarget.AllViaServer);
        }
    }

    public void ReleasePayload(PlayerManager player)
    {
        if ( player.isBot )
        {
            Payload(player.photonView.ViewID);
        }
        else
        {
            PhotonView playerView = player.GetComponent<PhotonView>();
            // A human player's payload runs on the client that owns that player's view, while a
            // bot's runs here on the master.
            photonView.RPC( "SendPayload", playerView.Owner, player.photonView.ViewID );
        }
    }

    [PunRPC]
    protected void CollectibleCollected()
    {
        // Clean runs on every client once the tween finishes, but only the master destroys; the
        // other clients get the networked destroy.
        CollectedAnimation().OnComplete(Clean);
    }

    protected void Clean()
    {
        if ( PhotonNetwork.IsMasterClient )
        {
            StopAllCoroutines();
            PhotonNetwork.OpCleanRpcBuffer(photonView);
            PhotonNetwork.Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if ( Collectibles.Contains(this) )
        {
            Collectibles.Remove(this);
        }
        // Fires on every client when the object is destroyed, so a spawn point listening here
        // learns that its slot is free.
        if ( OnCollectibleCollected != null )
        {
            OnCollectibleCollected.Invoke();
        }
    }

    [PunRPC]
    protected void SendPayload(int playerViewID)
    {
        Payload(playerViewID);
    }

    [PunRPC]
    public void SetParent(Transform parent)
    {
        transform.SetParent(parent);
    }

    protected virtual void SpawningAnimation()
    {
        currentTween = transform.DOScale(0.0f, 1.5f).From().SetEase(Ease.OutElastic);
    }

    protected virtual Tweener CollectedAnimation()
    {
        if ( currentTween != null )
        {
            currentTween.Kill();
        }
        return transform.DOScale(0.0f, 0.35f).SetEase(Ease.InOutBack);
    }

    private IEnumerator LifeCycle()
    {
        float groundCheckFreq = 2f;
        float currentLifeTime = 0.0f;
        GameObject thisCollectible = gameObject;
        // Checks the ground twice a second; with LifeTime 15 the loop makes 31 checks (at 0, 0.5 …
        // 15 seconds) before the final Kill.
        while ( currentLifeTime <= LifeTime )
        {
            if ( !Utils.isObjectOverObjectOfTag(ref thisCollectible, "Terrain") )
            {
                Kill();
                yield break;
            }
            yield return new WaitForSeconds(1/groundCheckFreq);
            currentLifeTime += 1/groundCheckFreq;
        }
        Kill();
    }

    /// <summary>
    /// The new master restarts the timer, so its count begins again from zero; the tutorial map
    /// has none.
    /// </summary>
    public override void OnMasterClientSwitched( Player newMasterClient )
    {
        if ( PhotonNetwork.IsMasterClient && SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap )
        {
            StartCoroutine(LifeCycle());
        }
    }

    public void Kill()
    {
        CanBeCollected = false;
        photonView.RPC("CollectibleCollected", RpcTarget.AllViaServer);
    }
}
