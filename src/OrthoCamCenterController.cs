/*
 * Moves and zooms a camera rig so it frames a list of targets around the local player. The rig
 * starts disabled. Once enabled, Update either hands control to CameraPowerUpAction or runs Move
 * and Zoom. Move smooths toward a weighted average of the valid targets, taken 40% of the way from
 * the local player, and turns the yaw by the point's sideways offset from the player. Zoom fits
 * the orthographic size around the same targets. SetTarget stops this per-frame tracking and runs
 * tweens for a close-up.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class OrthoCamCenterController : MonoBehaviour
{
    public List<Transform> targets;       
    public float dampTime = 0.2f;        
    public float screenEdgeBuffer = 4f;   
    public float minSize = 6.5f;           
    public float maxSize = 10f;

    public float SpeedToSizeRatioModifier = 2f;

    public float maxCameraDistanceFromCenter = 2f;
    public float localPlayerCameraPositionWeight = 3f;
    public float maxInclination = 10;

    public UnityAction CameraPowerUpAction;

    private Camera camera;                  
    private float zoomSpeed;          
    private Vector3 moveVelocity;       
    private Vector3 desiredPosition;
    private Bounds terrainBounds;
    private bool isTargeting;
    private float desiredInclination;
    private Vector3 rotateSpeed;

    private void Awake()
    {
        camera = GetComponentInChildren<Camera>();

        terrainBounds = GameObject.FindObjectOfType<TerrainManager>().playingFieldBounds;
        isTargeting = false;
    }

    private void Start()
    {
        // Update does nothing until another component enables this script again.
        this.enabled = false;
    }

    private void Update()
    {

        // While SetTarget's tweens run, returning here leaves the transform to them, and it avoids
        // null references before the local player exists.
        if (isTargeting || PlayerManager.LocalPlayerInstance == null)
        {
            return;
        }


        if (CameraPowerUpAction != null)
        {
            CameraPowerUpAction.Invoke();
        }
        else
        {
            Move();
            Zoom();
        }

    }

    private void Move()
    {
        FindAveragePosition();

        transform.position = Vector3.SmoothDamp(transform.position, desiredPosition, ref moveVelocity, dampTime);

        CalculateInclination();

        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(45, desiredInclination, 0), 10 * Time.deltaTime);
    }

    private void FindAveragePosition()
    {
        Vector3 averagePos = new Vector3();
        float numTargets = 0;

        for (int i = 0; i < targets.Count; i++)
        {

            // Destroyed, dead, inactive or off-field targets are skipped; a target without a
            // PlayerManager still counts.
            if (targets[i] == null || targets[i].GetComponent<PlayerManager>()?.playerState == PlayerManager.PlayerState.isDead ||
                !targets[i].gameObject.activeSelf || !terrainBounds.Contains(targets[i].position))
            {
                continue;
            }

            // The local player counts as weight targets. With weight 3, its position is added
            // three times and numTargets rises by 2 plus 1. So a player at x 0 and one other
            // target at x 4 average to x 1.
            if (localPlayerCameraPositionWeight != 1 && targets[i] == PlayerManager.LocalPlayerInstance.transform)
            {
                averagePos += targets[i].position * localPlayerCameraPositionWeight;
                numTargets += localPlayerCameraPositionWeight - 1;
            }
            else
            {
                averagePos += targets[i].position;
            }

            numTargets++;
        }

        if (numTargets > 0)
        {
            averagePos /= numTargets;
        }

        // The desired point lies 40% of the way from the local player, or from the field centre
        // once that player is dead, toward the average.
        if (PlayerManager.LocalPlayerManagerInstance.playerState != PlayerManager.PlayerState.isDead)
        {
            desiredPosition = Vector3.Lerp(PlayerManager.LocalPlayerInstance.transform.position, averagePos, 0.4f);
        }
        else
        {
            desiredPosition = Vector3.Lerp(terrainBounds.center, averagePos, 0.4f);
        }
    }

    private void CalculateInclination()
    {
        // Yaw is the point's x offset from the player as a fraction of the field's half-width,
        // times three times maxInclination, negated. For example, an offset of 2 on a half-width
        // of 10 with maxInclination 10 gives -6 degrees.
        desiredInclination = -((desiredPosition.x - PlayerManager.LocalPlayerInstance.transform.position.x) / terrainBounds.extents.x) * maxInclination * 3;
    }

    private void Zoom()
    {
        float requiredSize;

        if (PlayerManager.LocalPlayerManagerInstance.playerState != PlayerManager.PlayerState.isDead)
        {
            requiredSize = FindRequiredSize();
        }
        else
        {
            requiredSize = 13;
        }

        camera.orthographicSize = Mathf.SmoothDamp(camera.orthographicSize, requiredSize, ref zoomSpeed, dampTime);
    }

    private float FindRequiredSize()
    {

        // Offsets use the rig's local axes. y is compared with the size directly, and x is divided
        // by the aspect, because orthographic size is half the view height.
        Vector3 desiredLocalPos = transform.InverseTransformPoint(desiredPosition);

        float ratio = PlayerManager.LocalPlayerManagerInstance.dashCommandReceiver.GetCurrentToMaxSpeedRatio();

        ratio *= SpeedToSizeRatioModifier;
        
        float size = 0f;
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i] == null || targets[i].GetComponent<PlayerManager>()?.playerState == PlayerManager.PlayerState.isDead ||
                targets[i].gameObject.activeSelf == false || !terrainBounds.Contains(targets[i].position))
            {
                continue;
            }

            Vector3 targetLocalPos = transform.InverseTransformPoint(targets[i].position);

            Vector3 desiredPosToTarget = targetLocalPos - desiredLocalPos;

            size = Mathf.Max(size, Mathf.Abs(desiredPosToTarget.y));

            size = Mathf.Max(size, Mathf.Abs(desiredPosToTarget.x) / camera.aspect);

        }

        size += screenEdgeBuffer;

        // A faster dash raises both bounds. For example, a speed ratio of 0.5 times a modifier of
        // 2 adds 1, so with the defaults the size is clamped to between 7.5 and 11.
        size = Mathf.Clamp(size, minSize + ratio, maxSize + ratio);

        return size;
    }

    public void SetStartPositionAndSize()
    {
        FindAveragePosition();

        // This snaps without smoothing. FindAveragePosition must run first because
        // FindRequiredSize reads desiredPosition.
        transform.position = desiredPosition;

        camera.orthographicSize = FindRequiredSize();
    }

    IEnumerator MoveAround(float timeToMove, int numRounds)
    {
        float currentTime = 0;

        Vector3 currentAngle = this.transform.eulerAngles;


        while (numRounds > 0)
        {
            while (currentTime <= timeToMove)
            {
                currentTime += Time.deltaTime;
                // Each frame adds the share of a full turn that matches its share of timeToMove,
                // so each round comes to about 360 degrees.
                currentAngle = new Vector3(currentAngle.x, currentAngle.y + (360 * Time.deltaTime) / timeToMove, currentAngle.z);

                this.transform.eulerAngles = currentAngle;

                yield return null;
            }

            currentTime = 0;
            numRounds--;
        }
    }

    public void SetTarget(GameObject target, float distance)
    {
        isTargeting = true;

        // The close-up point is 2 units in front of the target and half a unit above it.
        Vector3 initialPosition = target.transform.position + target.transform.forward * 2 + target.transform.up / 2;

        // The random sign chooses which side of the target the camera turns to look past; it then
        // slides the opposite way.
        int direction = Random.value > 0.5f ? 1 : -1;

        this.transform.DOMove(initialPosition, 2).SetEase(Ease.InQuad).OnComplete(() =>{

            Vector3 finalLookAtPosition = (direction * target.transform.right) + target.transform.position;
            transform.DOLookAt(finalLookAtPosition, 3).SetEase(Ease.InOutSine);
            transform.DOMove(transform.position + (-direction) * transform.right * 2, 1.5f).SetEase(Ease.OutBack);
        });


        camera.DOOrthoSize(2.5f, 3.5f).SetEase(Ease.InOutSine);
    }

    IEnumerator KeepLookingAt(GameObject target)
    {
        while (target != null)
        {
            var targetRotation = Quaternion.LookRotation(target.transform.position - transform.position);

            var targetRotationEuler = targetRotation.eulerAngles;
            // Keeping the current yaw means only pitch and roll turn toward the target, at up to
            // 20 degrees per second.
            targetRotationEuler.y = transform.eulerAngles.y;
            transform.rotation = Quaternion.RotateTowards(transform.rotation,Quaternion.Euler(targetRotationEuler), 20 * Time.deltaTime);

            yield return null;
        }
    }

    IEnumerator SmoothLookAt(Vector3 point, float duration, int direction)
    {
        Quaternion fromRotation = transform.rotation;

        for (float t = 0.0f; t < duration; t += Time.fixedDeltaTime)
        {
            yield return new WaitForFixedUpdate();
            // The slerp always starts from the captured rotation, while its goal is recomputed at
            // each fixed step.
            Quaternion toRotation = Quaternion.LookRotation(point - transform.position, Vector3.up);
            transform.rotation = Quaternion.Slerp(fromRotation, toRotation, t / duration);
        }
    }
}
