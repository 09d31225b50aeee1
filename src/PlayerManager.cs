using System;
using System.Collections;
using CommandPattern;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The hub of a player or bot ram: keeps it running forward during the match, places it at spawn
/// points, counts kills and deaths, and answers the RPCs sent to the ram. It is registered with
/// GameplayController for its lifetime. Bots are owned by the master client.
/// </summary>
public class PlayerManager : MonoBehaviourPun
{
    public static GameObject LocalPlayerInstance;
    public static PlayerManager LocalPlayerManagerInstance;

    public enum PlayerState
    {
        isIdle,
        isDashing,
        isDead
    }

    public bool isBot;
    public ArrowIndicator arrowIndicator;
    public GameObject HitParticleSystem;
    // Degrees per second.
    public float rotationSpeed = 150f;
    // The forward running speed, and how fast the ram gets back to it.
    public float movementSpeed = 1.5f;
    public float acceleration = 10f;
    public float slideTime = 1.5f;
    public int respawnTime = 3;
    // How far below the pivot the floor may be for the ram to count as over terrain.
    public float groundCheckDistance = 1f;

    public UnityEvent OnPlayerDied = new UnityEvent();
    public PlayerState playerState;
    public bool readyToPlay;
    public int kills;
    public int deaths;
    // The time of the last death. The living carry float.MaxValue, so they rank above the dead.
    public float DeathTime = float.MaxValue;
    public float currentForwardMovementFactor = 1f;
    public int CurrentNumTaps;
    public bool InBush;
    public PlayerCanvas PlayerCanvas;
    public string playFabId;

    public Rigidbody m_Rigidbody { get; private set; }
    public DashCommandReceiver dashCommandReceiver { get; private set; }
    public PlayerCollisionHandler playerCollisionHandler { get; private set; }
    public PowerUpManager powerUpManager { get; private set; }
    public Animator animator { get; private set; }
    public bool isInitialized { get; private set; }
    public bool isSliding { get; private set; }
    public bool isDashLocked { get; private set; }
    public bool canMove { get; private set; } = true;
    // The horizontal velocity, and its signed angle from the facing direction.
    public Vector3 movementVector { get; private set; }
    public float facingMovementAngle { get; private set; }
    public Player photonPlayer => photonView.Owner;

    public bool IsOverTerrain => Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out _,
        0.5f + groundCheckDistance, LayerMask.GetMask("Terrain"), QueryTriggerInteraction.Ignore);

    private ModelSwitcher modelSwitcher;
    private SpawnPoint parentSpawnPoint;
    private Coroutine slideCoroutine, movementLerpCoroutine, dashLockCoroutine;

    private object[] ModelIds => new object[] { modelSwitcher.faceId, modelSwitcher.hornsId, modelSwitcher.materialSetId };

    private void Awake()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        dashCommandReceiver = GetComponent<DashCommandReceiver>();
        playerCollisionHandler = GetComponent<PlayerCollisionHandler>();
        powerUpManager = GetComponent<PowerUpManager>();
        modelSwitcher = GetComponent<ModelSwitcher>();
        animator = GetComponentInChildren<Animator>();
        // Held in the air until a spawn point is assigned.
        m_Rigidbody.isKinematic = true;

        // Set here, so the caller of PhotonNetwork.Instantiate can use them at once.
        if (photonView.IsMine && !isBot)
        {
            LocalPlayerInstance = gameObject;
            LocalPlayerManagerInstance = this;
        }
    }

    private void Start()
    {
        bool isLocalPlayer = photonView.IsMine && !isBot;
        if (isLocalPlayer)
        {
            photonView.RPC("PropagateName", RpcTarget.All, photonView.Owner.NickName);
            photonView.RPC("SetPlayFabId", RpcTarget.All, PF_PlayerData.playFabID);
            modelSwitcher.SetModel(PF_PlayerData.currentFaceID, PF_PlayerData.currentHornsID, PF_PlayerData.currentPaletteID);
            SendModelTo(RpcTarget.Others);
        }

        GameplayController.Instance.AddPlayer(gameObject);

        if (isLocalPlayer)
        {
            arrowIndicator.InitializeIndicator();
            FindObjectOfType<AngryGUIMaskController>().RegisterMask(dashCommandReceiver);
        }
    }

    private void OnDestroy()
    {
        if (GameplayController.Instance != null)
        {
            GameplayController.Instance.RemovePlayer(gameObject);
        }
    }

    /// <summary>
    /// On the owner: during the match the ram runs forward on its own, and a locked ram stands. Sliding,
    /// dashing or a hit (currentForwardMovementFactor below 1) takes that grip away.
    /// </summary>
    private void FixedUpdate()
    {
        if (!photonView.IsMine)
            return;

        Vector3 velocity = m_Rigidbody.velocity;
        movementVector = new Vector3(velocity.x, 0f, velocity.z);
        facingMovementAngle = movementVector.magnitude > 0.1f ? Vector3.SignedAngle(transform.forward, movementVector, Vector3.up) : 0f;

        // Only on the ground: over terrain, or resting on something (such as the terrain's edge).
        if (!isSliding && !dashCommandReceiver.isDashing && !m_Rigidbody.isKinematic && (Mathf.Abs(velocity.y) < 0.05f || IsOverTerrain)
            && GameplayController.Instance.gameState == GameplayController.GameState.GameRunning)
        {
            Vector3 run = Vector3.MoveTowards(movementVector, canMove ? transform.forward * movementSpeed : Vector3.zero, acceleration * currentForwardMovementFactor * Time.fixedDeltaTime);
            m_Rigidbody.velocity = new Vector3(run.x, velocity.y, run.z);
        }
    }

    #region Movement

    public void ToggleMovement()
    {
        canMove = !canMove;
    }

    public void LockMovement()
    {
        canMove = false;
    }

    public void UnlockMovement()
    {
        canMove = true;
    }

    public void MakeDynamic()
    {
        m_Rigidbody.isKinematic = false;
    }

    /// <summary>
    /// Slides for slideTime.
    /// </summary>
    public void Slide()
    {
        StartSlide();
        slideCoroutine = Restart(slideCoroutine, EndSlideAfter(slideTime));
    }

    public void StartSlide()
    {
        isSliding = true;
    }

    /// <summary>
    /// A dash carried by the slide ends with it.
    /// </summary>
    public void EndSlide()
    {
        if (slideCoroutine != null)
            StopCoroutine(slideCoroutine);

        if (!isSliding)
            return;

        isSliding = false;
        dashCommandReceiver.FinishDash(false, false);
    }

    private IEnumerator EndSlideAfter(float time)
    {
        yield return new WaitForSeconds(time);
        EndSlide();
    }

    /// <summary>
    /// Takes the ram's own running away at once and gives it back gradually over the time.
    /// </summary>
    public void StopAndLerpMovementBack(float time)
    {
        movementLerpCoroutine = Restart(movementLerpCoroutine, LerpMovementBack(time));
    }

    public void StopLerpingMovement()
    {
        if (movementLerpCoroutine != null)
            StopCoroutine(movementLerpCoroutine);
    }

    private IEnumerator LerpMovementBack(float time)
    {
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            currentForwardMovementFactor = t / time;
            yield return null;
        }
        currentForwardMovementFactor = 1f;
    }

    /// <summary>
    /// Marks the ram as thrown by a hit for the time: it turns at half speed and breaks props.
    /// </summary>
    public void DashLock(float time)
    {
        dashLockCoroutine = Restart(dashLockCoroutine, DashLockFor(time));
    }

    private IEnumerator DashLockFor(float time)
    {
        isDashLocked = true;
        yield return new WaitForSeconds(time);
        isDashLocked = false;
    }

    private Coroutine Restart(Coroutine running, IEnumerator routine)
    {
        if (running != null)
            StopCoroutine(running);

        return StartCoroutine(routine);
    }

    /// <summary>
    /// Ends power-ups, slides, dashes and knock-backs and refills stamina.
    /// </summary>
    private void ResetState()
    {
        powerUpManager.Deactivate();
        EndSlide();
        StopLerpingMovement();
        currentForwardMovementFactor = 1f;
        if (dashLockCoroutine != null)
            StopCoroutine(dashLockCoroutine);
        isDashLocked = false;
        dashCommandReceiver.OnReset.Invoke();
    }

    #endregion

    #region Spawning and death

    /// <summary>
    /// Without a wanted spawn point, the master picks a free one; spawns into the lobby are spaced
    /// out by the master (its "relaxed" assignment).
    /// </summary>
    public void RespawnPlayer(bool parentToSpawnPoint = false, int wantedSpawnPoint = -1)
    {
        if (wantedSpawnPoint >= 0)
        {
            photonView.RPC("MoveToSpawnPoint", RpcTarget.All, parentToSpawnPoint, wantedSpawnPoint);
        }
        else
        {
            GameplayController.Instance.photonView.RPC("AssignSpawnPointToPlayer", RpcTarget.MasterClient, parentToSpawnPoint, photonView.ViewID, parentToSpawnPoint);
        }
    }

    /// <summary>
    /// Counts down respawnTime seconds (shown to the local player), then respawns.
    /// </summary>
    public void RespawnWithGuiTimer(Action onDone)
    {
        StartCoroutine(RespawnAfterCountdown(onDone));
    }

    private IEnumerator RespawnAfterCountdown(Action onDone)
    {
        for (int secondsLeft = respawnTime; secondsLeft > 0; secondsLeft--)
        {
            if (this == LocalPlayerManagerInstance)
            {
                DialogCanvasController.Instance.overlapping.Show("Respawning in " + secondsLeft, () => this != null && playerState == PlayerState.isDead, false, false);
            }
            yield return new WaitForSeconds(1f);
        }

        RespawnPlayer(false, -1);
        onDone?.Invoke();
    }

    /// <summary>
    /// Run by the owner when the ram falls into a death trigger. The kill goes to the last player
    /// that rammed it (PlayerCollisionHandler's kill credit). In deathmatch the ram respawns after
    /// the countdown; otherwise it watches until the match ends. The tutorial's lessons respawn it
    /// themselves.
    /// </summary>
    public void Kill()
    {
        PlayerManager killer = playerCollisionHandler.LastPlayerContact;
        KillLogEntry.KillType killType = killer == null ? KillLogEntry.KillType.SELF
            : playerCollisionHandler.shitContact ? KillLogEntry.KillType.SHIT
            : playerCollisionHandler.hidingContact ? KillLogEntry.KillType.BUSH
            : KillLogEntry.KillType.NORMAL;

        photonView.RPC("Died", RpcTarget.All, killer != null ? killer.photonView.ViewID : 0, (int)killType);

        if (killer != null && !killer.isBot)
        {
            PhotonView achievements = PlayerAchievementListener.Instance.photonView;
            if (playerCollisionHandler.ricochetedContact)
                achievements.RPC("RicochetKill", killer.photonView.Owner);
            if (playerCollisionHandler.shitContact)
                achievements.RPC("ShitKill", killer.photonView.Owner);
            if (playerCollisionHandler.hidingContact)
                achievements.RPC("HidingKill", killer.photonView.Owner);
        }
        playerCollisionHandler.LastPlayerContact = null;

        if (SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap)
        {
            if (GameplayController.Instance.isDeathmatch)
                RespawnWithGuiTimer(null);
            else
                GameplayController.Instance.photonView.RPC("PlayerDied", RpcTarget.All);
        }
    }

    /// <summary>
    /// On every client: the ram is hidden and held, the death and the kill are counted and shown in
    /// the kill feed. A killer id of 0 means it fell by itself.
    /// </summary>
    [PunRPC]
    private void Died(int killerViewID, int killType)
    {
        playerState = PlayerState.isDead;
        DeathTime = Time.time;
        deaths++;
        m_Rigidbody.isKinematic = true;
        SetVisibility(false);
        ResetState();
        AudioHelper.PlayRandomDeathSound(name);

        KillsPanelControler killFeed = FindObjectOfType<KillsPanelControler>();
        if (GameplayController.Instance.gameModel.players.TryGetValue(killerViewID, out PlayerManager killer))
        {
            killer.kills++;
            killFeed.AddKill((KillLogEntry.KillType)killType, killer.name, name);
        }
        else
        {
            killFeed.AddKill(KillLogEntry.KillType.SELF, name);
        }

        OnPlayerDied.Invoke();
    }

    public void ResetStats()
    {
        kills = 0;
        deaths = 0;
        DeathTime = float.MaxValue;
    }

    /// <summary>
    /// Parented, the ram is held on the spawn point (which moves with its tile) until the match
    /// starts; otherwise it is set down there free.
    /// </summary>
    [PunRPC]
    public void MoveToSpawnPoint(bool parentToSpawnPoint, int spawnPointIndex)
    {
        Transform spawnPoint = GameplayController.Instance.gameModel.spawnPoints[spawnPointIndex].transform;
        parentSpawnPoint = parentToSpawnPoint ? spawnPoint.GetComponent<SpawnPoint>() : null;
        transform.SetParent(parentToSpawnPoint ? spawnPoint : null);
        transform.position = spawnPoint.position;
        transform.rotation = spawnPoint.rotation;
        m_Rigidbody.velocity = Vector3.zero;
        m_Rigidbody.angularVelocity = Vector3.zero;
        m_Rigidbody.isKinematic = parentToSpawnPoint;

        ResetState();
        playerState = PlayerState.isIdle;
        DeathTime = float.MaxValue;
        SetVisibility(true);
        isInitialized = true;
    }

    /// <summary>
    /// Lets go of the spawn point the ram waited on, and frees it.
    /// </summary>
    [PunRPC]
    public void ResetParentSpawnPoint()
    {
        if (parentSpawnPoint == null)
            return;

        parentSpawnPoint.playersInside.Remove(gameObject);
        parentSpawnPoint = null;
        transform.SetParent(null);
        MakeDynamic();
    }

    /// <summary>
    /// A player who joined a running match watches until it respawns.
    /// </summary>
    [PunRPC]
    private void SetAsSpectator()
    {
        playerState = PlayerState.isDead;
        m_Rigidbody.isKinematic = true;
        SetVisibility(false);
    }

    [PunRPC]
    private void MoveToWinnerPosition(Vector3 position, Quaternion rotation)
    {
        m_Rigidbody.isKinematic = true;
        transform.position = position;
        transform.rotation = rotation;
        SetVisibility(true);
    }

    /// <summary>
    /// At the end of the match.
    /// </summary>
    [PunRPC]
    private void Reset()
    {
        ResetState();
    }

    #endregion

    #region Identity and looks

    [PunRPC]
    private void PropagateName(string playerName)
    {
        name = playerName;
    }

    [PunRPC]
    private void SetPlayFabId(string id)
    {
        playFabId = id;
    }

    [PunRPC]
    private void PropagateReadiness(bool ready)
    {
        readyToPlay = ready;
    }

    [PunRPC]
    private void EnablePositionSynchronization()
    {
        GetComponent<PhotonRigidbodyView>().enabled = true;
    }

    public void SendModelTo(Player player)
    {
        photonView.RPC("SetModel", player, ModelIds);
    }

    public void SendModelTo(RpcTarget target)
    {
        photonView.RPC("SetModel", target, ModelIds);
    }

    [PunRPC]
    public void SetVisibility(bool isVisible)
    {
        foreach (Renderer part in GetComponentsInChildren<Renderer>(true))
        {
            part.enabled = isVisible;
        }
    }

    public void DeactivateShowcaseCamera()
    {
        transform.Find("ShowcaseCamera").gameObject.SetActive(false);
    }

    #endregion

    #region Effects

    [PunRPC]
    private void PlaySound(string soundName, float volume, string sourceObjectName, bool stoppable)
    {
        AudioManager.Instance.PlaySISO(soundName, volume, sourceObjectName, stoppable);
    }

    /// <summary>
    /// Flashes the ram three times after it was rammed.
    /// </summary>
    [PunRPC]
    private IEnumerator RamBlink()
    {
        for (int i = 0; i < 6; i++)
        {
            SetVisibility(i % 2 == 1 && playerState != PlayerState.isDead);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// A cart or a rock blew up near the ram; only its owner moves it.
    /// </summary>
    [PunRPC]
    private void AddExplosionForce(float force, Vector3 explosionCentre)
    {
        if (!photonView.IsMine)
            return;

        StopAndLerpMovementBack(1f);
        DashLock(1f);
        m_Rigidbody.AddExplosionForce(force, explosionCentre, 5f, 0.5f);
    }

    #endregion
}
