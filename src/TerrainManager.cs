/*
 * Controls the arena tiles. It scatters them outward, flies them back into place, and during a
 * running non-deathmatch game detaches them one by one on the master client. Tiles are found by
 * tag and sorted by their controller index, and each crack takes the last tile that is not yet
 * detached, so higher indices fall first. Update counts a crack timer down, and each time it
 * expires a coroutine shakes the camera and sends a StartDetach RPC to all clients. On a master
 * switch, ContinueDestruction passes the remaining crack time along and reloads the tile list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EZCameraShake;
using UnityEngine.Events;
using DG.Tweening;
using Photon.Pun;
using Photon.Realtime;

public class TerrainManager : MonoBehaviourPunCallbacks
{
    public Bounds playingFieldBounds = new Bounds(Vector3.zero, Vector3.one);
    /// <summary>
    /// Cracking stops once no more than this many tiles remain in the list; with the default of 0
    /// it continues until the list is empty.
    /// </summary>
    public uint minRemainingTiles = 0;
    public List<GameObject> terrainTiles;
    public float delayBetweenCracks = 6f;
    public float detachForceMultiplier = 1000;
    public float startingTileDistance = 50;
    public float initialMoveTime = 1.5f;
    public float finishMoveTime = 0.1f;
    public bool areTilesSetup { get; private set; }
    public UnityEvent onTilesMovedClose = new UnityEvent();
    public float shakeDuration = 3f;

    private float secondsToNextCrack;
    private List<TileParticleController> terrainParticles;
    public Transform winnerTransform;

    private void Awake()
    {
        LoadTerrainTiles();
        secondsToNextCrack = delayBetweenCracks;
    }

    // Start is called before the first frame update
    void Start()
    {
        terrainParticles = new List<TileParticleController>(GetComponentsInChildren<TileParticleController>());
    }

    // Update is called once per frame
    void Update()
    {
        // Only the master client counts down and starts cracks, so each detach is issued once and
        // reaches every client through the RPC.
        if (terrainTiles.Count > minRemainingTiles && GameplayController.Instance.gameState == GameplayController.GameState.GameRunning && PhotonNetwork.IsMasterClient && !GameplayController.Instance.isDeathmatch)
        {
            secondsToNextCrack -= Time.deltaTime;
            if (secondsToNextCrack <= 0f && terrainTiles.Count > 0)
            {
                StartCoroutine(StartFarthestTileDestruction());
                // The timer resets as soon as the coroutine starts, so the shake and wait at the
                // start of each crack fall inside the delay before the next crack.
                secondsToNextCrack = delayBetweenCracks;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(playingFieldBounds.center, playingFieldBounds.size);
    }

    private void LoadTerrainTiles()
    {
        terrainTiles = new List<GameObject>(GameObject.FindGameObjectsWithTag("TerrainTile"));
        // Every tagged tile needs a DetachedTerrainTileController, because the sort reads its
        // index; list order is ascending by index.
        terrainTiles.Sort((x, y) => x.GetComponent<DetachedTerrainTileController>().index.CompareTo(y.GetComponent<DetachedTerrainTileController>().index));
    }

    public void MoveTilesApart()
    {
        foreach (GameObject tile in terrainTiles)
        {
            // Each tile moves along its outward direction by startingTileDistance times a random
            // factor from 0.6 to 1.4, which is 30 to 70 units with the default of 50.
            tile.transform.Translate(GetDirectionVectorFromCenter(tile) * startingTileDistance * Random.Range(0.6f, 1.4f), Space.World);
        }
    }

    public void SetTiles()
    {
        foreach (GameObject tile in terrainTiles)
        {
            tile.GetComponent<DetachedTerrainTileController>().SetInitialState();
        }
    }

    public void StartMovingTilesClose()
    {
        StartCoroutine(MoveTilesClose());
    }

    /// <summary>
    /// First, tiles are sent out 0.1 seconds apart toward a point 4 units from this object along
    /// their direction. After initialMoveTime, all tiles move the rest of the way together.
    /// areTilesSetup stays false until 0.25 seconds after that final move begins, and then
    /// onTilesMovedClose fires.
    /// </summary>
    public IEnumerator MoveTilesClose()
    {
        areTilesSetup = false;
        foreach (GameObject tile in terrainTiles)
        {
            tile.GetComponent<DetachedTerrainTileController>().MoveTowardsCenter(initialMoveTime, this.transform.position + GetDirectionVectorFromCenter(tile) * 4, Ease.OutCubic, false);
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(initialMoveTime);
        foreach (GameObject tile in terrainTiles)
        {
            tile.GetComponent<DetachedTerrainTileController>().MoveTowardsCenter(finishMoveTime, this.transform.position, Ease.InQuad, true);
        }
        // This shake covers the moment the tiles slam together.
        CameraShaker.Instance.ShakeOnce(4f, 4f, shakeDuration, shakeDuration);
        yield return new WaitForSeconds(0.25f);
        areTilesSetup = true;
        onTilesMovedClose?.Invoke();
    }

    public class DistanceFromTerrainCenterComparer : IComparer<GameObject>
    {
        private Vector3 center; 

        public DistanceFromTerrainCenterComparer(Vector3 center)
        {
            this.center = center;
        }

        public int Compare(GameObject a, GameObject b)
        {
            float distanceA = Vector3.Distance(center, a.transform.position);
            float distanceB = Vector3.Distance(center, b.transform.position);

            return distanceA.CompareTo(distanceB);
        }
    }

    /// <summary>
    /// Returns a unit vector. If customDirection is set, the vector points from the tile's
    /// renderer-bounds center, flattened to y = 0, toward that transform. Otherwise it points from
    /// the tile's pivot to the flattened bounds center. For example, a pivot at the origin with a
    /// bounds center of (3, 2, 4) gives (0.6, 0, 0.8).
    /// </summary>
    private Vector3 GetDirectionVectorFromCenter(GameObject tile)
    {
        Vector3 tileCenter = tile.GetComponent<Renderer>().bounds.center;
        tileCenter = new Vector3(tileCenter.x, 0, tileCenter.z);

        if (tile.GetComponent<DetachedTerrainTileController>().customDirection != null)
        {
            return (tile.GetComponent<DetachedTerrainTileController>().customDirection.position - tileCenter).normalized;
        }

        return (tileCenter - tile.transform.position).normalized;
    }

    private IEnumerator StartFarthestTileDestruction()
    {
        CameraShaker.Instance.ShakeOnce(2f, 4f, shakeDuration, shakeDuration);
        // The wait is half the shake duration, so the tile breaks away in the middle of the shake.
        yield return new WaitForSeconds(shakeDuration / 2f);
        GameObject terrainTile = terrainTiles[terrainTiles.Count - 1];
        // Detached tiles at the end of the list are dropped until the last entry is one that is
        // still attached.
        while (terrainTile.GetComponent<DetachedTerrainTileController>().isDetached && terrainTiles.Count > 0)
        {
            terrainTiles.RemoveAt(terrainTiles.Count - 1);
            if (terrainTiles.Count > 0)
            {
                terrainTile = terrainTiles[terrainTiles.Count - 1];
            }
        }

        Vector3 detachForce = GetDirectionVectorFromCenter(terrainTile) * detachForceMultiplier;
        terrainTile.GetPhotonView().RPC("StartDetach", RpcTarget.All, detachForce);
        // Removing the tile means the next crack takes the next-highest index.
        terrainTiles.Remove(terrainTile);
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("ContinueDestruction", newMasterClient, secondsToNextCrack);
        }
    }

    [PunRPC]
    public void ContinueDestruction(float currentSecondsToNextCrack)
    {
        secondsToNextCrack = currentSecondsToNextCrack;
        LoadTerrainTiles();
    }
}
