/*
 * A trigger cannon, run by the master client, that fires a burst of rocks when a player enters it.
 * Shoot starts the rock coroutine locally and sends Recharge to every client. Recharge plays a
 * sound, hides the spawn point and pulls the cannon back along z, then eases it forward over the
 * rest of chargeTime. When that tween ends, the spawn point pops back in with an elastic scale,
 * and only after that can the cannon fire again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Photon.Pun;

public class RockCannon : MonoBehaviour
{
    public GameObject SpawnPoint;
    public GameObject ProjectilePrefab;
    public GameObject ExplosionPrefab;
    public float chargeTime = 10f;
    public float minForceMultiplier = 35f;
    public float maxForceMultiplier = 50f;
    public int numRocks = 4;
    public float delayBetweenExplosions = 0.1f;
    public float ZOffsetPosition = 1f;

    private bool CanShoot = true;

    private void OnTriggerEnter(Collider other)
    {
        // Only the master client fires. CanShoot blocks repeat shots until the recharge animation
        // finishes on that client.
        if (other.gameObject.tag == "Player" && CanShoot && PhotonNetwork.IsMasterClient)
        {
            Shoot();
        }
    }

    private void Shoot()
    {
        StartCoroutine(ExplodeRocks());
        GetComponent<PhotonView>().RPC("Recharge", RpcTarget.All);
    }

    [PunRPC]
    private void Recharge()
    {
        AudioManager.Instance.Play("LeverPull", .4f);
        CanShoot = false;
        SpawnPoint.SetActive(false);
        ManageTriggerCharging();
    }

    private void ManageTriggerCharging()
    {
        var moveDuration = 0.5f;
        float initialZ = transform.localPosition.z;

        Sequence s = DOTween.Sequence();
        // With the defaults, the cannon moves back 1 unit in 0.5 s and returns over 9.5 s. The
        // full recharge therefore takes chargeTime, 10 s, plus the 1.5 s scale-in.
        s.Append(transform.DOLocalMoveZ(initialZ - ZOffsetPosition, moveDuration, false))
         .Append(transform.DOLocalMoveZ(initialZ, chargeTime - moveDuration, false).OnComplete(OnTriggerCharged));
    }

    private void OnTriggerCharged()
    {
        ActivateRocks();
    }

    private void ActivateRocks()
    {
        SpawnPoint.SetActive(true);
        SpawnPoint.transform.localScale = Vector3.zero;
        SpawnPoint.transform.DOScale(1, 1.5f).SetEase(Ease.OutElastic).OnComplete(SetReadyToShoot);
    }

    private void SetReadyToShoot()
    {
        CanShoot = true;
    }

    private void GetDirection(out Vector3 direction)
    {
        direction = Vector3.up;
    }


    private Vector3 GetForce()
    {
        Vector3 moveDir;
        GetDirection(out moveDir);
        return moveDir * Random.Range(minForceMultiplier, maxForceMultiplier);
    }

    private IEnumerator ExplodeRocks()
    {
        PhotonNetwork.Instantiate("SmallExplosion", SpawnPoint.transform.position, Quaternion.identity, 1);
        var possibleTargets = GameObject.FindGameObjectsWithTag("TerrainTile").ToList();

        for (int i = 0; i < numRocks; ++i)
        {
            // Instantiate rock.
            GameObject projectile = PhotonNetwork.Instantiate("Rock", SpawnPoint.transform.position, Quaternion.identity, 1);
            Rigidbody projectileRB = projectile.GetComponent<Rigidbody>();
            // Each rock gets a straight-up impulse of random size between the minimum and maximum
            // multipliers. RockController later steers it over its target.
            var shootForce = GetForce();

            // Shoot
            projectileRB.AddForce(shootForce, ForceMode.Impulse);

            Vector3 targetPoint = Utils.GetTarget(possibleTargets, true, 2f);
            projectile.GetComponent<RockController>().SetTarget(targetPoint);

            yield return new WaitForSeconds(delayBetweenExplosions);
        }
    }
}
