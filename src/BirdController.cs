/*
 * Flies a bird between random points and drops "BirdPoo" network objects. This runs only on the
 * master client. When the master changes, OnMasterClientSwitched starts it again on the new
 * master. SwitchTarget and DropPayload run as endless coroutines, and a shared DOTween sequence
 * holds the current flight. On the desert map a random draw can hook MoveToAndCrap onto game end.
 * That method stops both coroutines, flies to the winner, drops one last object and heads toward
 * the camera.
 */
using System;
using Facebook.Unity;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class BirdController : MonoBehaviourPunCallbacks
{
    public float SwitchTargetPeriod = 5;
    public float PayloadDropPeriod = 21f;
    public Transform WinnerPosition;
    public float RotationTime = .75f;

    private Vector3 Target;

    public float BirdCrapChance = 50;
    public Animator birdAnimator;
    private Sequence BirdSequence;
    // Start is called before the first frame update
    void Start()
    {
        ActivateBird();
    }

    private IEnumerator SwitchTarget()
    {
        while (true)
        {
            // Integer Random.Range excludes its top, so x falls in -8..15 and z in -8..0, at a
            // fixed height of 12.
            Target = new Vector3(UnityEngine.Random.Range(-8, 16), 12, UnityEngine.Random.Range(-8, 1));

            if (BirdSequence != null)
            {
                // The previous flight is killed so two sequences never move the bird at once.
                BirdSequence.Kill();
            }

            BirdSequence = DOTween.Sequence();
            // The move gets what is left of the period after turning. With a period of 5 and
            // turning of 0.75, it moves for 4.25 seconds.
            BirdSequence.Append(transform.DOLookAt(Target, RotationTime).SetEase(Ease.OutBack)).Append(transform.DOMove(Target, SwitchTargetPeriod - RotationTime).SetEase(Ease.InOutCubic));
            yield return new WaitForSeconds(SwitchTargetPeriod);
        }
    }

    private IEnumerator DropPayload()
    {
        while (true)
        {
            // While the game is not running, the check repeats each frame.
            if(GameplayController.Instance.gameState != GameplayController.GameState.GameRunning)
            {
                yield return null;

            }
            else
            {
                yield return new WaitForSeconds(PayloadDropPeriod);
                // Network instantiation makes the dropped object appear for every client.
                PhotonNetwork.Instantiate("BirdPoo", transform.position, Quaternion.identity, 0);
            }
        }
 
    }

    private void ActivateBird()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            StartCoroutine(SwitchTarget());
            StartCoroutine(DropPayload());
            EasterEggDraw();

        }
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        ActivateBird();
    }


    private void EasterEggDraw()
    {
        if (SceneController.Instance.activeScene == SceneController.GameScenes.DesertMap)
        {
            // With a chance of 50, a roll from 0 to 100 passes about half the time.
            if (UnityEngine.Random.Range(0, 100f) <= BirdCrapChance)
            {
                GameplayController.Instance.gameEndedEvent.AddListener(MoveToAndCrap);
            }
        }
    }

    public void MoveToAndCrap()
    {
        float time = 5;
        // Stopping both coroutines keeps the random flights and timed drops from interfering with
        // the final flight.
        StopAllCoroutines();

        if (BirdSequence != null)
        {
            BirdSequence.Kill();
        }

        Target = WinnerPosition.position + Vector3.up * 2.2f;
        BirdSequence = DOTween.Sequence();
        // Camera positions are read while the sequence is built, so the bird looks at and flies
        // toward where the camera was at game end.
        BirdSequence.PrependInterval(1)
            .Append(transform.DOLookAt(Target, RotationTime).SetEase(Ease.OutBack))
            .Append(transform.DOScale(.35f,.3f))
            .Append(transform.DOMove(Target, time - RotationTime).SetEase(Ease.InOutQuint))
            .Append(transform.DOLookAt(Camera.main.transform.position, 1.5f).SetEase(Ease.InOutBack))
            .AppendCallback(()=>
            {
                AudioManager.Instance.Play("BirdCrapping");
                PhotonNetwork.Instantiate("BirdPoo", transform.position, Quaternion.identity, 0);
                birdAnimator.speed = 2;
            })
            .Append(transform.DOMove(Camera.main.transform.position, 10.5f));

    }
}
