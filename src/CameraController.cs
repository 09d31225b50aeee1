/*
 * Frames all players from above once SetTerrain has supplied a playing field. Each fixed step
 * predicts where every player is heading and pulls those points into the field. The field's centre
 * is added as one more point. The points are then averaged and boxed. How large that box is
 * relative to the field picks an offset between minOffset and maxOffset, and the camera eases
 * toward the average plus that offset while its pitch slerps toward the average.
 * CalculatePlayersGroupBounds stores the average in playersCenter, and FixedUpdate reads it right
 * after.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class CameraController : MonoBehaviourPun
{
    public Vector3 maxOffset;
    public Vector3 minOffset;

    [Tooltip("Time to reach new position in seconds")]
    public float speed = 2f;

    [Tooltip("Factor of rotation change per frame")]
    public float rotateSpeed = .2f;

    public Vector3 centerPoint = Vector3.zero;

    public float playersSpeedPredictionRatio = .4f;

    public TerrainManager terrain;
    public bool isTerrainActive = false;

    private Vector3 offset;
    private Camera MainCam;

    private Bounds playingFieldBounds;
    private float maxBoundsSize;

    private Vector3 playersCenter;
    private Vector3 currentVelocity;

    void Start()
    {
        MainCam = Camera.main;

    }



    private void CalculatePlayingFieldBounds()
    {
        playingFieldBounds = terrain.playingFieldBounds;
        maxBoundsSize = Mathf.Max(playingFieldBounds.size.x, playingFieldBounds.size.z);
    }

    public void SetTerrain(TerrainManager terrain)
    {
        this.terrain = terrain;
        CalculatePlayingFieldBounds();
        // The flag is raised only after the bounds are copied, so FixedUpdate never works from an
        // empty field.
        isTerrainActive = true;
    }

    void FixedUpdate()
    {
        if (isTerrainActive)
        {
            // With no players the camera stays where it is and only looks at centerPoint.
            if (GameplayController.Instance.gameModel.playersList.Count == 0)
            {
                MainCam.transform.LookAt(centerPoint);
            }
            else
            {
                Bounds playersBounds = CalculatePlayersGroupBounds();
                Vector3 targetPosition = playersCenter;

                // The rotation aims at the raw player centre, before the offset is added.
                SetRotation(targetPosition);

                float currentDistanceRatio = GetPlayersDistanceRatio(playersBounds);

                // Vector3.Lerp clamps its factor, so a ratio of 0 gives minOffset and any ratio of
                // 1 or more gives maxOffset.
                offset = Vector3.Lerp(minOffset, maxOffset, currentDistanceRatio);

                targetPosition += offset;

                // speed is the smooth time, roughly the seconds taken to close the gap.
                // currentVelocity carries the damping state between steps.
                transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref currentVelocity, speed);
            }
        }
    }


    private float GetPlayersDistanceRatio(Bounds playersGroupBounds)
    {
        Bounds aspectAdjustedBounds = playersGroupBounds;
        // The box is narrowed in x and deepened in z by the aspect ratio. At 16:9, a 10 by 10
        // group becomes about 5.6 wide and 17.8 deep before its extents are compared with the
        // field's.
        aspectAdjustedBounds.size = new Vector3(aspectAdjustedBounds.size.x / Camera.main.aspect, aspectAdjustedBounds.size.y, aspectAdjustedBounds.size.z * Camera.main.aspect);
        return aspectAdjustedBounds.extents.magnitude / playingFieldBounds.extents.magnitude;
    }

    private void SetRotation(Vector3 targetPosition)
    {
        // The look target keeps the camera's own x, so the camera only pitches in the y–z plane.
        Quaternion lookRotation = Quaternion.LookRotation(new Vector3(transform.position.x, targetPosition.y, targetPosition.z) - transform.position);
        Vector3 angles = lookRotation.eulerAngles;
        // Pitch is clamped to the 0–90 degree range, from level to straight down.
        angles.x = Mathf.Clamp(angles.x, 0, 90);
        lookRotation = Quaternion.Euler(angles);
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, rotateSpeed * Time.deltaTime);
    }

    private Bounds CalculatePlayersGroupBounds()
    {
        // Zero-size bounds come back on an empty list, and playersCenter is left unchanged.
        if (GameplayController.Instance.gameModel.playersList.Count == 0)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        List<Vector3> calculationPositions = GetClampedPlayersPositions(PredictPlayerMovement());
        // playersCenter is written here as a side effect, so this must run before FixedUpdate
        // reads it.
        playersCenter = calculationPositions[0];

        Bounds bounds = new Bounds(calculationPositions[0], Vector3.zero);

        for (int i = 1; i < calculationPositions.Count; i++)
        {
            bounds.Encapsulate(calculationPositions[i]);
            playersCenter += calculationPositions[i];
        }
        // The field centre counts as one more point. With a single player, the centre lands
        // halfway between that player and the field centre.
        playersCenter /= calculationPositions.Count;

        return bounds;
    }

    private List<Vector3> GetClampedPlayersPositions(List<Vector3> playerPositions)
    {
        List<Vector3> calculationPositions = new List<Vector3>();

        for (int i = 0; i < playerPositions.Count; i++)
        {
            Vector3 playerPosition = playerPositions[i];
            if (!playingFieldBounds.Contains(playerPosition))
            {
                // Only points outside the field are clamped, axis by axis, onto its box.
                ClampToPlayingField(ref playerPosition);
            }
            calculationPositions.Add(playerPosition);
        }

        // Adding the field centre keeps the group box and average biased toward the middle of the
        // field.
        calculationPositions.Add(playingFieldBounds.center);

        return calculationPositions;
    }
    private void ClampToPlayingField(ref Vector3 position)
    {
        position.x = Mathf.Clamp(position.x, playingFieldBounds.min.x, playingFieldBounds.max.x);
        position.y = Mathf.Clamp(position.y, playingFieldBounds.min.y, playingFieldBounds.max.y);
        position.z = Mathf.Clamp(position.z, playingFieldBounds.min.z, playingFieldBounds.max.z);
    }

    private List<Vector3> PredictPlayerMovement()
    {
        List<Vector3> positions = new List<Vector3>();

        foreach (var player in GameplayController.Instance.gameModel.playersList)
        {
            positions.Add(player.transform.position);
            // Each player is pushed ahead along its velocity. At 5 units per second and a ratio of
            // 0.4, the point sits 2 units ahead.
            positions[positions.Count - 1] += player.GetComponent<Rigidbody>().velocity * playersSpeedPredictionRatio;
        }

        return positions;

    }

}
