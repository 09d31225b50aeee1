/*
 * Raises a platform from its start position to maxHeight and lowers it again, on the master client
 * only, opening two doors at the top and closing them before it descends. An ElevatorActivator's
 * events only set a direction, and Update then moves the platform one clamped step per frame that
 * way. Height is kept as an offset from the position captured in Awake.
 */
using DG.Tweening;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class ElevatorController : MonoBehaviourPun
{
    public enum MovementDirection
    {
        Top,
        Bottom,
        None
    }

    public GameObject rightDoor;
    public GameObject leftDoor;
    public Collider elevatorBase;
    public ElevatorActivator elevatorActivator;
    public float maxHeight = 8.84f;
    public float movingVelocity = 2.0f;

    private int numTrigs;
    private float currentHeight;
    private Vector3 startingPosition;
    private Rigidbody rigidbody;
    /// <summary>
    /// isInBottomPosition and startedMovingUp let a climb start only from the bottom or carry on
    /// one already under way; once the doors open at the top both are false, so further Top updates
    /// do nothing.
    /// </summary>
    private bool isInBottomPosition = true;
    private bool isDoorOpen;
    private bool startedMovingUp = false;
    private bool closingDoor = false;
    private MovementDirection currentMovement = MovementDirection.None;

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        startingPosition = transform.position;
    }
    
    void Start()
    {
        elevatorActivator.onActivated.AddListener(() => { currentMovement = MovementDirection.Top; });
        elevatorActivator.onDeactivated.AddListener(() => { currentMovement = MovementDirection.Bottom; });
    }

    void OnTriggerExit(Collider other)
    {
        if (other == elevatorBase)
        {
            elevatorBase.isTrigger = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // The elevatorBase collider becomes a trigger whenever the platform rests at zero
            // height; OnTriggerExit turns it back into a solid collider.
            if (currentHeight == 0)
            {
                elevatorBase.isTrigger = true;
            }
            switch (currentMovement)
            {
                case MovementDirection.Top:
                    MoveTop();
                    break;
                case MovementDirection.Bottom:
                    MoveBottom();
                    break;
            }
        }
    }

    private void MoveTop()
    {
        if (isInBottomPosition || startedMovingUp)
        {
            startedMovingUp = true;
            // Clamping makes the last step land exactly on maxHeight so the equality check below
            // can fire; at 2 units/s and 0.02 s frames each step is 0.04, so the 8.84-unit climb
            // takes 221 steps.
            float height = Mathf.Clamp(currentHeight + movingVelocity * Time.deltaTime, 0, maxHeight);
            rigidbody.MovePosition(new Vector3(startingPosition.x, startingPosition.y + height, startingPosition.z));
            currentHeight = height;
            isInBottomPosition = false;
            if (!isDoorOpen && height == maxHeight)
            {
                OpenDoor();
                isDoorOpen = true;
                startedMovingUp = false;
            }
        }
    }

    private void MoveBottom()
    {
        // Doors close only when the activator reports inactive, and the descent below waits
        // because isDoorOpen stays true until the closing tween completes.
        if (isDoorOpen && !closingDoor && elevatorActivator.IsActivated() == false)
        {
            CloseDoor();
        }

        if (currentHeight != 0 && !isDoorOpen)
        {
            float height = Mathf.Clamp(currentHeight - movingVelocity * Time.deltaTime, 0, maxHeight);
            rigidbody.MovePosition(new Vector3(startingPosition.x, startingPosition.y + height, startingPosition.z));
            currentHeight = height;
            if (height == 0)
            {
                isInBottomPosition = true;
            }
        }
    }

    private void OpenDoor()
    {
        rightDoor.transform.DOLocalRotate(new Vector3(0, 89, 0), .75f).SetEase(Ease.OutBounce);
        leftDoor.transform.DOLocalRotate(new Vector3(0, -269, 0), .75f).SetEase(Ease.OutBounce);
    }

    private void CloseDoor()
    {
        closingDoor = true;
        rightDoor.transform.DOLocalRotate(new Vector3(0, -90, 0), 1f);
        leftDoor.transform.DOLocalRotate(new Vector3(0, -90, 0), 1f).OnComplete(() =>
        {
            isDoorOpen = false;
            closingDoor = false;
        });
    }
}
