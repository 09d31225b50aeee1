/*
 * Charges and performs a dash. StartExecution is called while charging: it places the indicator at
 * the endpoint and grows the distance and speed. Execute hides the indicator, starts the cooldown
 * and sends the endpoint, speed and distance to all clients. There _RPC_PerformDash sets the
 * owner's state to dashing, and FixedUpdate then moves the transform toward the endpoint. Arriving
 * calls InterruptDash, which returns the owner to idle and resets the charge to its minimums.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class dashAbility : MonoBehaviourPun
{
    public  float           MinDistance;
    public  float           MinSpeed;
    public  float           MaxDistance;
    public  float           DistanceAddingStep;
    public  float           SpeedAddingStep;
    public  float           CooldownDuration;
    public  GameObject      DashIndicator;
    public  PlayerManager   Owner;

    private Vector3         startPos;
    private Vector3         endPos;


    private float           Distance;
    private float           Speed;
    private float           currentDistanceFactor;

    private bool            isDashing;
    private bool            _isAvailable;

    public bool             isAvailable
    {
        get { return _isAvailable; }
        private set { _isAvailable = value; }
    }


    void Awake()
    {
        isDashing      = false;
        isAvailable    = true;
        Speed          = MinSpeed;
        Distance       = MinDistance;
    }

    void FixedUpdate()
    {
        if (Owner.playerState == PlayerManager.PlayerState.isDashing) {
                PerformDash(endPos);
            }
    }

    void PerformDash(Vector3 Destination)
    {
        // The factor runs from 0 at the start to 1 at the end; with Distance 10 and 5 units left
        // it is 0.5.
        currentDistanceFactor   = (Distance - Vector3.Distance(transform.position, Destination)) / Distance;
        // The speed follows a sine curve that peaks mid-dash; the constant 0.1 keeps it moving at
        // both ends, where the sine is 0.
        transform.position      = Vector3.MoveTowards(transform.position, Destination, 0.1f + Mathf.Sin(currentDistanceFactor * Mathf.PI) * Speed * Time.deltaTime);
        // An exact comparison works because MoveTowards returns the target itself once it is
        // within one step.
        if (transform.position == Destination)
            InterruptDash();
    }

    void SetEndPosition()
    {
        startPos = transform.position;
        endPos = startPos + transform.forward * Distance;
    }


    public void StartExecution()
    {
        DashIndicator.SetActive(true);

        SetEndPosition();
        DashIndicator.transform.position = new Vector3(endPos.x, transform.position.y, endPos.z);

        // The check runs before growth, so Distance can pass MaxDistance by one step.
        if (Distance <= MaxDistance)
        {
            Distance += DistanceAddingStep  * Time.deltaTime;
            Speed    += SpeedAddingStep     * Time.deltaTime;
        }
    }

    public void Execute()
    {
        transform.GetComponent<Rigidbody>().velocity = Vector3.zero;
        DashIndicator.SetActive(false);
        StartCoroutine(Cooldown(CooldownDuration));
        // The endpoint keeps the current height, so the dash is horizontal.
        photonView.RPC("_RPC_PerformDash", RpcTarget.All, new Vector3(endPos.x, transform.position.y, endPos.z), Speed, Distance);
    }

    [PunRPC]
    public void InterruptDash()
    {
        Owner.playerState = PlayerManager.PlayerState.isIdle;
        Owner.m_Rigidbody.velocity = Vector3.zero;
        endPos     = Vector3.zero;
        // Resetting the charge here means the next dash starts again from MinDistance and
        // MinSpeed.
        Distance   = MinDistance;
        Speed      = MinSpeed;
    }

    [PunRPC]
    public void _RPC_PerformDash(Vector3 _endPos, float _Speed, float _Distance)
    {
        Owner.playerState   = PlayerManager.PlayerState.isDashing;
        endPos              = _endPos;
        Speed               = _Speed;
        Distance            = _Distance;
    }

    IEnumerator Cooldown(float Duration)
    {
        // Exposed only through isAvailable; this class doesn't check it before dashing.
        isAvailable = false;
        yield return new WaitForSeconds(Duration);
        isAvailable = true;
    }
}
