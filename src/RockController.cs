/*
 * Controls the flight of one cannon rock on the master client and its impact on the client that
 * owns it. The rock rises under its launch impulse. Once it passes heightThreshold it turns
 * kinematic, glides horizontally over its target, pauses, then falls with x and z frozen and some
 * spin. On collision, its owner spawns an explosion, pushes nearby players through an RPC and
 * destroys the rock over the network. A listener on the game-ended event also removes the rock
 * when the game ends.
 */
using DG.Tweening;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class RockController : MonoBehaviourPunCallbacks
{
    public GameObject rockExplosionPS;
    public float heightThreshold = 25;
    public float explosionForce = 450f;
    public float explosionRadius = 3f;

    private float highestY;
    private Rigidbody rigidbody;
    private Vector3 Target;
    private bool isFreefalling;
    private bool isMovingOverTarget;
    private UnityAction onGameEnded;

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        // The delegate is kept in a field so OnDestroy can remove the same instance.
        onGameEnded = () =>
        {
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        };
        GameplayController.Instance.gameEndedEvent.AddListener(onGameEnded);
    }

    // A rock gone before the game ends takes its listener with it.
    private void OnDestroy()
    {
        GameplayController.Instance?.gameEndedEvent.RemoveListener(onGameEnded);
    }

    private void FixedUpdate()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            HandleThresholdTrigger();
        }
    }

    void HandleThresholdTrigger()
    {
        // Keep track of the rock's highest point.
        if (transform.position.y > highestY)
        {
            highestY = transform.position.y;
        }

        // Once above the threshold, the rock moves over its target and then falls onto it.
        if (transform.position.y > heightThreshold && !isFreefalling && !isMovingOverTarget)
        {
            isMovingOverTarget = true;
            MoveOverTarget(Freefall);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (GetComponent<PhotonView>().IsMine)
        {
            PhotonNetwork.Instantiate("RockExplosion", transform.position + Vector3.up, Quaternion.identity, 1);
            AudioManager.Instance.Play("TileDetachment", 1f);
            AddExplosionForces();

            PhotonNetwork.Destroy(gameObject);
        }
    }

    void AddExplosionForces()
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, explosionRadius);
        var processed = new System.Collections.Generic.List<PhotonView>();
        for (int i = 0; i < cols.Length; i++)
        {
            var playerView = cols[i].GetComponent<PhotonView>();
            // A player with several colliders in range is pushed only once, tracked by its
            // PhotonView.
            if (cols[i].gameObject.tag == "Player" && playerView != null && !processed.Contains(playerView))
            {
                // Sent to all clients, with the force and the blast centre as arguments.
                playerView.RPC("AddExplosionForce", RpcTarget.All, explosionForce, transform.position);
                processed.Add(playerView);
            }
        }
    }

    public void SetTarget(GameObject target)
    {
        Target = target.transform.position;
    }
    public void SetTarget(Vector3 target)
    {
        Target = target;
    }

    private void MoveOverTarget(TweenCallback OnMovementCompleted)
    {
        // Keeps the current height, so the glide is horizontal.
        var target = new Vector3(Target.x, transform.position.y, Target.z);
        rigidbody.isKinematic = true;

        Sequence s = DOTween.Sequence();
        s.Append(transform.DOMove(target, 2.2f, false).SetEase(Ease.OutBack));
        s.AppendInterval(Random.Range(0f, 1.5f)); // Add delay between movements.
        // Held kinematic through the glide and the pause; the fall is the physics' again.
        s.AppendCallback(() => rigidbody.isKinematic = false);
        s.AppendCallback(OnMovementCompleted);
    }

    private void Freefall()
    {
        // Freezing x and z holds the rock above the target point while it drops.
        rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        rigidbody.drag = 1;
        isFreefalling = true;
        rigidbody.AddTorque(transform.up * Random.Range(150f, 350f));
    }
}
