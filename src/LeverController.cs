/*
 * Drives a lever that a dashing or dash-locked player knocks over, which then creeps back and can
 * fire again. A hit sends an RPC to all clients. Each client tweens the lever's x angle to the
 * activated value in half a second, then back to its start over timeToReady seconds, and Update
 * writes that angle into the rotation. isReady blocks further activations from the moment the RPC
 * arrives until the return tween completes, and the two UnityEvents announce each change.
 */
using CommandPattern;
using DG.Tweening;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class LeverController : MonoBehaviour
{
    public float activatedXRotation;       
    public float timeToReady = 10.0f;      
    public UnityEvent onActivated = new UnityEvent();
    public UnityEvent onReady = new UnityEvent();

    private Vector3 readyRotation;           
    private float currentXRotation;        
    private bool isReady = true;       

    private void Start()
    {
        readyRotation = transform.localEulerAngles;
        currentXRotation = transform.localEulerAngles.x;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            if (collision.gameObject.GetComponent<DashCommandReceiver>().isDashing || collision.gameObject.GetComponent<PlayerManager>().isDashLocked)
            {
                if (isReady)
                {
                    // The isReady test above only avoids a needless RPC; ChangePositionToActive
                    // checks it again on each client.
                    gameObject.GetPhotonView().RPC("ChangePositionToActive", RpcTarget.All);
                    AudioManager.Instance.Play("LeverPull", 0.25f);

                    if (!collision.gameObject.GetComponent<PlayerManager>().isBot)
                    {
                        // The lever hit count is sent only to the owner of the hitting player's
                        // view, and bots are skipped.
                        PlayerAchievementListener.Instance.photonView.RPC("IncrementLeverHitCount", collision.gameObject.GetPhotonView().Owner);
                    }
                }
            }
        }
    }

    [PunRPC]
    private void ChangePositionToActive()
    {
        if (isReady)
        {
            Activate();

            DOTween.To(() => currentXRotation, x => currentXRotation = x, activatedXRotation, 0.5f)
                    .SetEase(Ease.OutCubic)
                    .OnComplete(() => HandleActivePositionEnter());
        }
    }

    private void HandleActivePositionEnter()
    {
        ChangePositionToReady();
    }

    private void ChangePositionToReady()
    {
        DOTween.To(() => currentXRotation, x => currentXRotation = x, readyRotation.x, timeToReady)
                .SetEase(Ease.Linear)
                .OnComplete(() => SetReady());
    }

    private void Update()
    {
        transform.localEulerAngles = new Vector3(currentXRotation, readyRotation.y, readyRotation.z);
    }

    public void Activate()
    {
        isReady = false;
        if (onActivated != null)
        {
            onActivated.Invoke();
        }
    }

    public void SetReady()
    {
        isReady = true;
        if (onReady != null)
        {
            onReady.Invoke();
        }
    }
}
