/*
 * Runs one networked match room from lobby to results and back: it keeps the shared game state,
 * assigns spawn points, manages bots and players, times the match and picks the winner. The master
 * client decides the state changes and sends them to the other clients as a state name and the
 * remaining time through the SetCurrentState RPC. Each state then runs its local setup in
 * SetGameState. The lobby setup (SetupLobbyState) finds the scene's camera, terrain and spawn
 * points, so later steps need it to have run first; the flag lobbySet tells coroutines when it
 * has. After a match, statistics upload, reward, rank and leaderboard requests are chained through
 * the success callback, and unsynced coins are sent as currency on a timer.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using ExitGames.Client.Photon;
public class GameplayController : MonoBehaviourPunSingleton<GameplayController>, IOnEventCallback
{
    /// <summary>
    /// Assigned to a newly created GameModel when the scene has none; the spawn code then reads the
    /// prefab names from gameModel.
    /// </summary>
    public GameObject playerPrefab;
    public GameObject botPrefab;

    /// <summary>
    /// Holds the players, spawn points and alive count. It is found in the scene or created and
    /// parented next to this controller by CreateGameModel.
    /// </summary>
    public GameModel gameModel;
    
    public string[] maps;
    /// <summary>
    /// Seconds the end-of-round screen is given before it runs its LoadNextScene callback.
    /// </summary>
    public float timeOnEndRound = 10f;

    /// <summary>
    /// Time.time when RunGame ran; non-deathmatch timers show the seconds elapsed since this value.
    /// </summary>
    public float gameStartedTimeStamp;
    /// <summary>
    /// The last state received from the master; SetCurrentState picks which join path to run from
    /// it.
    /// </summary>
    private GameState masterState;

    /// <summary>
    /// Caps how many bots FillRoomWithBots adds, and is the spawn-point count below which
    /// GetRandomSpawnPoint frees all occupied points.
    /// </summary>
    public byte maxPlayersPerRoom = 4;

    /// <summary>
    /// Static and rebuilt in Awake; the lobby UI gets it in SetupLobbyState and it fires whenever
    /// RemovePlayer drops someone.
    /// </summary>
    public static UnityEvent playerListUpdatedEvent;

    /// <summary>
    /// Counted down in Update only while GameRunning; the master passes it by reference to
    /// MatchMaker, which can call EndMatch.
    /// </summary>
    public float matchTimeRemaining;

    /// <summary>
    /// A default length only; it is replaced by the room property "mt" in StartGame and
    /// RunGameForEveryone.
    /// </summary>
    private float matchTimeInSeconds = 60f;

    private OrthoCamCenterController cameraController;
    public TerrainManager terrainManager;

    /// <summary>
    /// Collision handlers that restartCollisionCoroutines stops and clears before it registers them
    /// again.
    /// </summary>
    private List<Coroutine> collisionCoroutines = new List<Coroutine>();

    private UnityEvent allReadyEvent;
    public UnityEvent gameStartEvent;
    public UnityEvent gameEndedEvent;
    public UnityEvent localPlayerInstantiationEvent;
    public UnityEvent leaveRoomEvent;
    public UnityEvent collisionRestartEvent;

    /// <summary>
    /// Counted on the master only, one per FinishedMapSetup RPC, and reset to zero on each lobby
    /// setup.
    /// </summary>
    private int playersFinishedTerrainSetup;

    public GameState gameState { get; private set; }

    public bool isDeathmatch { get; set; }

    /// <summary>
    /// Starts at -1, so the first SetupLobbyState makes it 0 and each later lobby setup adds one.
    /// </summary>
    private int timesLoadedMap = -1;
    /// <summary>
    /// Pause in seconds between the end of the match and the winner move and results screen in
    /// MatchEnded.
    /// </summary>
    public float matchEndedDelay = .75f;

    /// <summary>
    /// Interval in seconds of the SynchronizeGold loop started in Start.
    /// </summary>
    public float goldSynchronizationDelay = 30f;

    /// <summary>
    /// Starts at 1 for the local client. It goes up and down with room join and leave callbacks,
    /// and the master's value overwrites it on every client when someone enters.
    /// </summary>
    public int connectedPlayers = 1;

    /// <summary>
    /// Set to false by CloseRoom.
    /// </summary>
    public bool shouldBeOpen = true;

    private bool isLeaving;
    private bool isRejoining;
    /// <summary>
    /// Set only when event code 10 arrives and cleared on each lobby setup, so the statistics and
    /// leaderboard branches of HandleCallbackSuccess run only after that signal.
    /// </summary>
    private bool areRankpointsCalculated;
    /// <summary>
    /// Countdown in seconds that the lobby gets in RamRoyale once at least two players are present.
    /// </summary>
    public float readyDelayOnRamRoyale = 15f;

    private bool wasStateSet;

    /// <summary>
    /// True between SetupLobbyState and the end of MatchEnded; join and bot coroutines wait on it
    /// before they touch the scene.
    /// </summary>
    public bool lobbySet = false;

    /// <summary>
    /// Handle of the running ManageBotsCR, so a new mode callback can stop the previous run first.
    /// </summary>
    private Coroutine GameModeInit;
    public bool withBots = false;
    /// <summary>
    /// Pending WaitAndLeave started when focus was lost, kept so that regaining focus can stop it.
    /// </summary>
    private Coroutine lostFocusCR;

    /// <summary>
    /// True while the AssignSpawnPoints batch runs; a new batch starts only when it is false, and
    /// RunGameForEveryoneCR waits for it to be false.
    /// </summary>
    private bool IsAssigningSpawnpoints = false;
    /// <summary>
    /// Views queued by relaxed spawn requests; the batch coroutine works through them and clears
    /// the list when done.
    /// </summary>
    private List<PhotonView> viewsToAssign = new List<PhotonView>();

    /// <summary>
    /// Seconds the app may stay unfocused before the room is left.
    /// </summary>
    private float onLostFocusTimeToLeave = 6f;

    #region MonoBehaviours

    private void Awake() {
        // The base singleton setup runs first, so Instance is in place before the model and events
        // are built.
        base.Awake();
        
        CreateGameModel();
        CleanUp();
        // The Photon client follows the master client's scene loads.
        PhotonNetwork.AutomaticallySyncScene = true;
        
        isDeathmatch = true;
        withBots = false;

        // The events are created here, before OnEnable and Start, so any code that later adds
        // listeners finds them non-null.
        playerListUpdatedEvent = new UnityEvent();
        allReadyEvent = new UnityEvent();
        gameStartEvent = new UnityEvent();
        gameEndedEvent = new UnityEvent();
        localPlayerInstantiationEvent
        = new UnityEvent();

        collisionRestartEvent = new UnityEvent();
        leaveRoomEvent = new UnityEvent();
    }

    public override void OnEnable() {
        base.OnEnable();

        // Every subscription here has a matching removal in OnDisable; if one side changes, change
        // the other too.
        SceneManager.sceneLoaded += OnSceneLoaded;
        PF_Bridge.OnPlayfabCallbackSuccess += HandleCallbackSuccess;
        PF_Bridge.OnPlayfabCallbackError += HandleCallbackError;

        // Entering any of the two bot modes or deathmatch starts a bot count check. Only
        // deathmatch also reacts when players leave, through RejoinOrLeave.
        MatchMaker.Instance.GameModes[MatchMaker.GameMode.BotsOpen].ModeEnteredCallback += ManageBots;
        MatchMaker.Instance.GameModes[MatchMaker.GameMode.BotsClosed].ModeEnteredCallback += ManageBots;
        MatchMaker.Instance.GameModes[MatchMaker.GameMode.DeathMatch].ModeEnteredCallback += ManageBots;

        MatchMaker.Instance.GameModes[MatchMaker.GameMode.DeathMatch].PlayersLeftCallback += RejoinOrLeave;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        SceneManager.sceneLoaded -= OnSceneLoaded;
        PF_Bridge.OnPlayfabCallbackSuccess -= HandleCallbackSuccess;
        PF_Bridge.OnPlayfabCallbackError -= HandleCallbackError;

        MatchMaker.Instance.GameModes[MatchMaker.GameMode.BotsOpen].ModeEnteredCallback -= ManageBots;
        MatchMaker.Instance.GameModes[MatchMaker.GameMode.BotsClosed].ModeEnteredCallback -= ManageBots;
        MatchMaker.Instance.GameModes[MatchMaker.GameMode.DeathMatch].ModeEnteredCallback -= ManageBots;

        MatchMaker.Instance.GameModes[MatchMaker.GameMode.DeathMatch].PlayersLeftCallback -= RejoinOrLeave;
    }

    // Use this for initialization
    private void Start()
    {
        // Clears leftover bots and collectibles again once the scene is up. DontDestroyOnLoad on
        // the parent keeps the whole root, including the GameModel created under it, alive through
        // map loads.
        CleanUp();

        DontDestroyOnLoad(transform.parent);
        transform.parent.SetAsFirstSibling();

        // Joining is started only after the controller has survived the scene change and its
        // callbacks are subscribed.
        MatchMaker.Instance.JoinGame();

        StartCoroutine(SynchronizeGold(goldSynchronizationDelay));
    }

    private void Update()
    {
        // The tutorial map has no match timer, match properties or quit prompt.
        if (SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap)
        {
            if (gameState == GameState.GameRunning)
            {
                matchTimeRemaining -= Time.deltaTime;
            }

            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master owns the match clock. MatchMaker may change matchTimeRemaining
                // through the ref and can call EndMatch, which broadcasts GameEnded.
                MatchMaker.Instance.HandleMatchProperties(ref matchTimeRemaining, gameState, EndMatch);
            }

            if (Input.GetKeyDown(KeyCode.Escape) && PhotonNetwork.InRoom)
            {
                DialogCanvasController.Instance.RequestConfirmationPrompt(
                    "Leaving the game",
                    "Are you sure you want to quit the current game?",
                    arg => LeaveGameConfirmationCallback(arg), true,
                    "Yes",
                    "No");
            }
        }

        // The lobby polls readiness every frame; an empty player list is skipped, so an empty
        // lobby never starts on its own.
        if (gameState == GameState.InLobby && gameModel.playersList.Count != 0)
        {
            CheckAllReady();
        }

        if (gameState == GameState.GameRunning && SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap)
        {
            GameplayCanvasController.Instance.SetTimer(GetTimerString());
        }

        // Key H lets the master end the match for everyone; key C adds one coin only when dev mode
        // is on.
        if (Input.GetKeyDown(KeyCode.H) && PhotonNetwork.IsMasterClient) {
            EndMatch();
        }

        if (Input.GetKeyDown(KeyCode.C) && GameController.Instance.devModeEnabled) {
            Coin.GiveCoin(1, Coin.GatherType.Pickup);
        }
    }

    /// <summary>
    /// Receives the answer from the quit prompt; a "No" does nothing.
    /// </summary>
    private void LeaveGameConfirmationCallback(bool accepted)
    {
        if (accepted) LeaveRoom();
    }

    private void EndMatch()
    {
        // The master switches its own state first, then sends the state and time to everyone else.
        SetGameState(GameState.GameEnded);
        
        photonView.RPC("SetCurrentState", RpcTarget.Others, gameState.ToString(), matchTimeRemaining);
    }

    #endregion

    /// <summary>
    /// Coroutine started when focus is lost; it leaves the room if it is not stopped within the
    /// given time.
    /// </summary>
    private IEnumerator WaitAndLeave(float time)
    {
        yield return new WaitForSeconds(time);

        LeaveRoom();
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus in an online game with no ad showing starts the leave timer, unless the
        // chat field has the input focus. Any other focus change stops a pending timer.
        if (!focus && !AdvertisementController.Instance.IsShowing() && !PhotonNetwork.OfflineMode) {
            Debug.LogError("OnApplicationFocus: " + focus);

            var ramChatObject = GameObject.Find("RamChat");
            if (!ramChatObject.GetComponent<RamChat>().MessageInputField.isFocused) {
                lostFocusCR = StartCoroutine(WaitAndLeave(onLostFocusTimeToLeave));
            }
        }
        else if (lostFocusCR != null) {
            StopCoroutine(lostFocusCR);
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Pausing in an online room without an ad tears the whole controller down through
        // DestroyMe instead of waiting.
        if (pause && !AdvertisementController.Instance.IsShowing() && !PhotonNetwork.OfflineMode)
        {
            Debug.LogError("OnApplicationPause: " + pause);

            if (PhotonNetwork.IsConnected && PhotonNetwork.InRoom) {
                DestroyMe();
            }            
        }
    }

    /// <summary>
    /// Every client sends its own name, PlayFab id and model to the newcomer only. The master also
    /// broadcasts the new count and sends the newcomer the current state and match time so it can
    /// join in the right phase.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        connectedPlayers++;

        PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PropagateName", newPlayer, PlayerManager.LocalPlayerManagerInstance.photonView.Owner.NickName);
        PlayerManager.LocalPlayerManagerInstance.photonView.RPC("SetPlayFabId", newPlayer, PF_PlayerData.playFabID);
        PlayerManager.LocalPlayerManagerInstance.SendModelTo(newPlayer);

        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("SynchronizeConnectedPlayersCount", RpcTarget.Others, connectedPlayers);
            photonView.RPC("SetCurrentState", newPlayer, gameState.ToString(), matchTimeRemaining);

        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        connectedPlayers--;
    }

    /// <summary>
    /// Takes the master's state as a string; Enum.Parse throws on a name that is not a GameState
    /// member. Running games set up the lobby without moving tiles and then join as a spectator;
    /// TerrainMovingClose sets up with tile movement and then adopts that state; GameEnded starts
    /// the local end sequence.
    /// </summary>
    [PunRPC]
    private void SetCurrentState(string stateName, float currentMatchTime)
    {
        masterState = (GameState)System.Enum.Parse(typeof(GameState), stateName);

        if(masterState == GameState.GameEnded)
        {
            SetGameState(GameState.GameEnded);
        }
        else if(masterState == GameState.GameRunning)
        {
            SetupLobbyState(false);
            StartCoroutine(OnPlayerJoinedRunningGame(currentMatchTime));
            
        }else if(masterState == GameState.TerrainMovingClose)
        {
            SetupLobbyState(true);
            StartCoroutine(OnPlayerJoinedTerrainMovingClose());
        }
        else if(masterState == GameState.InLobby)
        {
            SetupLobbyState(true);
        }
    }

    /// <summary>
    /// Joining a match already under way: the wait for lobbySet and local player initialisation
    /// ensures the terrain and local player exist. The tiles are set, the player is marked as a
    /// spectator on all clients, positions are synced, and RunGame starts with the master's
    /// remaining time once the respawn timer finishes.
    /// </summary>
    private IEnumerator OnPlayerJoinedRunningGame(float currentMatchTime)
    {
        yield return new WaitUntil(() => lobbySet && PlayerManager.LocalPlayerManagerInstance.isInitialized);

        terrainManager.SetTiles();

        OnJoinedRunningGameSetUp();

        PlayerManager.LocalPlayerManagerInstance.photonView.RPC("SetAsSpectator", RpcTarget.All);

        StartSynchronizingPositions();

        PlayerManager.LocalPlayerManagerInstance.RespawnWithGuiTimer(()=> {
            RunGame(currentMatchTime);
        });
    }

    /// <summary>
    /// Late join during the tile-close phase: the player is set idle and only the local state
    /// changes. The master has no FinishedMapSetup RPC from this client in its count unless the
    /// terrain reports again.
    /// </summary>
    private IEnumerator OnPlayerJoinedTerrainMovingClose()
    {
        yield return new WaitUntil(() => lobbySet && PlayerManager.LocalPlayerManagerInstance.isInitialized);

        OnJoinedRunningGameSetUp();

        PlayerManager.LocalPlayerManagerInstance.playerState = PlayerManager.PlayerState.isIdle;

        SetGameState(GameState.TerrainMovingClose);
    }

    /// <summary>
    /// Shared by both late-join paths: it marks the friend status as playing and hides the lobby
    /// UI.
    /// </summary>
    private void OnJoinedRunningGameSetUp()
    {
        PF_FriendsData.CurrentStatus = FriendEntry.UserStatus.Playing;
        GameplayCanvasController.Instance.HideLobby();        
    }

    /// <summary>
    /// Overwrites the local count with the master's, so all clients compare the same number in
    /// FinishedMapSetup.
    /// </summary>
    [PunRPC]
    private void SynchronizeConnectedPlayersCount(int connectedPlayersCount)
    {
        connectedPlayers = connectedPlayersCount;
    }

    /// <summary>
    /// Loading the launcher destroys the persistent root. Any scene other than Lobby or Transition
    /// is treated as a map and enters InLobby; SetGameState ignores the call when already in that
    /// state.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Launcher")
        {
			Destroy(transform.parent.gameObject);
		}

        if (scene.name != "Lobby" && scene.name != "Transition") {
            SetGameState(GameState.InLobby);
        }
    }

    /// <summary>
    /// The round UI is hidden on every client, but only the master goes on to request a new map.
    /// </summary>
    public void LoadRandomMap()
    {
        GameplayCanvasController.Instance.HideMoneyPanel();
        GameplayCanvasController.Instance.HideEndRoundUI();
        GameplayCanvasController.Instance.HideStats();

        if (!PhotonNetwork.IsMasterClient)
        {
            Debug.Log("PhotonNetwork: Trying to load a level, but not a master client.");
            return;
        }
        
        SceneController.Instance.RequestPhotonRandomMap();
    }

    public void LoadNextScene()
    {
        // A deathmatch room with only this client left is torn down instead of loading another
        // map.
        if(MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.DeathMatch && PhotonNetwork.CurrentRoom.PlayerCount == 1)
        {
            DestroyMe();
            return;
        }

        LoadRandomMap();
    }

    /// <summary>
    /// Also called by the master through KickPlayer, which sends it to one player's owner. Pending
    /// coins are sent before leaving.
    /// </summary>
    [PunRPC]
    public void LeaveRoom()
    {
        SynchronizeGold();

        PhotonNetwork.LeaveRoom();
    }

    public override void OnJoinedRoom()
    {
        // Offline rooms keep the defaults from Awake. Online, the room properties "dm" and "b" set
        // the deathmatch and bot flags, and the stats button is hidden outside deathmatch.
        if (!PhotonNetwork.OfflineMode) {
            isDeathmatch = (bool)PhotonNetwork.CurrentRoom.CustomProperties["dm"];
            withBots = (bool)PhotonNetwork.CurrentRoom.CustomProperties["b"];

            if (!isDeathmatch) {
                GameplayCanvasController.Instance.statsButton.SetActive(false);
            }
        }
    }

    public override void OnLeftRoom()
    {
        Debug.Log("Left Room");
        AudioManager.Instance.Clear();

        // OnLeftRoom hands off to listeners of leaveRoomEvent after the audio is cleared.
        if (leaveRoomEvent != null)
        {
            leaveRoomEvent.Invoke();
        }
    }

    public void CloseRoom()
    {
        shouldBeOpen = false;
    }

    //RUN LOGIC AND SPAWN
    public void SpawnLocalPlayer()
    {
        // The local player is network-instantiated only once and placed at height 100;
        // RespawnPlayer in SetupLobbyState later moves it to a spawn point.
        if (PlayerManager.LocalPlayerInstance == null)
        {
            GameObject local = PhotonNetwork.Instantiate(gameModel.playerPrefab.name, new Vector3(0, 100, 0), Quaternion.identity, 0);

            if (localPlayerInstantiationEvent != null)
            {
                localPlayerInstantiationEvent.Invoke();
            }
        }

        // Every lobby setup clears the local ready flag, so CheckAllReady waits for a fresh
        // confirmation each round.
        PlayerManager.LocalPlayerManagerInstance.readyToPlay = false;

        PlayMapIntroSound();
    }

    /// <summary>
    /// Maps with no own intro sound fall back to "Gong".
    /// </summary>
    private void PlayMapIntroSound()
    {
        string soundName = string.Empty;
        switch (SceneController.Instance.activeScene)
        {
            case SceneController.GameScenes.DesertMap:
                soundName = "DesertMapIntro";
                break;
            case SceneController.GameScenes.WinterMap:
                soundName = "WinterMapIntro";
                break;
            case SceneController.GameScenes.BlockMap1:
                soundName = "BlockMap1Intro";
                break;
            default:
                soundName = "Gong";
                break;
        }

        AudioManager.Instance.Play(soundName);
    }

    /// <summary>
    /// Only the master assigns points; other clients just refresh their camera targets. A relaxed
    /// request queues the view, hides it on all clients and starts the batch coroutine if none
    /// runs, and a view already queued is ignored. A direct request picks a point at once, records
    /// the player in it when parenting, and tells every client which index to move to.
    /// </summary>
    [PunRPC]
    private void AssignSpawnPointToPlayer(bool parentToSpawnPoint, int ViewID, bool relaxed = false)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            PhotonView view = PhotonView.Find(ViewID);

            if (relaxed)
            {
                if (!viewsToAssign.Contains(view))
                {
                    viewsToAssign.Add(view);

                    view.RPC("SetVisibility", RpcTarget.All, false);

                    if(!IsAssigningSpawnpoints)
                    {
                        StartCoroutine(AssignSpawnPoints());
                    }
                }
            }
            else
            {
                //when client wants to spawn locally

                int usedSpawnpoint = GetRandomSpawnPoint();

                if (parentToSpawnPoint)
                {
                    gameModel.spawnPoints[usedSpawnpoint].GetComponent<SpawnPoint>().playersInside.Add(view.gameObject);
                } 

                view.RPC("MoveToSpawnPoint", RpcTarget.All, parentToSpawnPoint, usedSpawnpoint);
            }

        }

        UpdateCameraTargets();
    }

    /// <summary>
    /// Works through the queue one view every 0.35 s. It waits 0.5 s first outside a running game
    /// so more requests can queue. The loop reads Count on every pass, so views added while it
    /// waits are also handled, and the final Clear drops all of them together.
    /// </summary>
    private IEnumerator AssignSpawnPoints()
    {
        IsAssigningSpawnpoints = true;
        bool parentToSpawnPoint = gameState == GameState.GameRunning ? false : true;

        if (parentToSpawnPoint) yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < viewsToAssign.Count; i++)
        {
            // The state is read again for each view, because the game may start while the batch is
            // still running.
            parentToSpawnPoint = gameState == GameState.GameRunning ? false : true;

            int randomSpawnPointIndex = GetRandomSpawnPoint();
            PhotonView processedView = viewsToAssign[i];

            // A queued view destroyed before its turn is skipped.
            if (processedView == null) continue;

            Debug.Log(processedView.gameObject.name);

            gameModel.spawnPoints[randomSpawnPointIndex].GetComponent<SpawnPoint>().playersInside.Add(processedView.gameObject);

            // In the lobby and during the tile-close phase the move is buffered, so players who
            // join later still see where everyone stands; in a running game it is sent unbuffered.
            if (gameState == GameState.InLobby || gameState == GameState.TerrainMovingClose)
            {
                processedView.RPC("MoveToSpawnPoint", RpcTarget.AllBuffered, parentToSpawnPoint, randomSpawnPointIndex);
            }
            else
            {
                processedView.RPC("MoveToSpawnPoint", RpcTarget.All, parentToSpawnPoint, randomSpawnPointIndex);
            }

            yield return new WaitForSeconds(0.35f);
        }

        viewsToAssign.Clear();

        IsAssigningSpawnpoints = false;
    }

    /// <summary>
    /// Returns an index into gameModel.spawnPoints, or -1 when the map has none. With fewer points
    /// than maxPlayersPerRoom all points are marked free first, so players may share them.
    /// Otherwise the list is shuffled and the first free point in random order is mapped back to
    /// its index in the sorted list. If every point is occupied the result is 0.
    /// </summary>
    public int GetRandomSpawnPoint()
    {
        if (gameModel.spawnPoints.Count <= 0)
        {
            Debug.LogError("There are no SpawnPoints on map!!");
            GameObject error = new GameObject("Error spawnPoint");
            error.transform.position = new Vector3(0, 3, 0);
            return -1;
        }

        if (gameModel.spawnPoints.Count < maxPlayersPerRoom)
        {
            Debug.LogWarning("Warning! Less than " + maxPlayersPerRoom + " spawnPoints available on Map!");

            foreach (GameObject sp in gameModel.spawnPoints)
            {
                sp.GetComponent<SpawnPoint>().isOccupied = false;
            }
        }
        List<GameObject> shuffledSpawnPoints = gameModel.spawnPoints.OrderBy(a => Random.value).ToList();
        for (int i = 0; i < shuffledSpawnPoints.Count; i++)
        {
            if (!shuffledSpawnPoints[i].GetComponent<SpawnPoint>().isOccupied)
            {
                return gameModel.spawnPoints.FindIndex((x) => x == shuffledSpawnPoints[i]);
            }
        }
        return 0;
    }

    #region AddPlayer/RemovePlayer

    /// <summary>
    /// An existing GameModel in the scene is reused; otherwise one is created, given the prefabs
    /// and parented under the persistent root.
    /// </summary>
    private void CreateGameModel()
    {
        GameModel model = GameObject.FindObjectOfType<GameModel>();

        if (!model)
        {
            gameModel = new GameObject("GameModel").AddComponent<GameModel>();
            gameModel.playerPrefab = playerPrefab;
            gameModel.botPrefab = botPrefab;
            gameModel.transform.parent = transform.parent;
        }
        else
        {
            gameModel = model;
        }
    }

    /// <summary>
    /// Master only, and only below gameModel.maxPlayerCount. The bot is created far above the map
    /// and then respawned, with wantedSpawnPoint -1 letting RespawnPlayer choose. Its name counts
    /// the bots already listed, so with two bots the new one is "Rambot 3".
    /// </summary>
    public GameObject AddBot(bool parentToSpawnPoint, int wantedSpawnPoint)
    {
        if (!PhotonNetwork.IsMasterClient) return null;

        if (gameModel.playersList.Count >= gameModel.maxPlayerCount)
        {
            return null;
        }

        GameObject bot = PhotonNetwork.Instantiate(gameModel.botPrefab.gameObject.name, new Vector3(0, 1000, 0), Quaternion.identity, 0);
        bot.name = "Rambot " + (GetBotPlayers().Count + 1);



        var botPM = bot.GetComponent<PlayerManager>();

        botPM.RespawnPlayer(parentToSpawnPoint, wantedSpawnPoint);
        if (!parentToSpawnPoint)
        {
            // Outside the lobby the bot is in play at once, so position sync is enabled for it on
            // every client.
            botPM.photonView.RPC("EnablePositionSynchronization", RpcTarget.All);
        }
        // Bots are always ready, so they never hold up CheckAllReady.
        botPM.readyToPlay = true;

        botPM.photonView.RPC("PropagateName", RpcTarget.Others, botPM.transform.name);

        bot.GetComponent<ModelSwitcher>().SetRandomModel();
        botPM.SendModelTo(RpcTarget.Others);

        return bot;
    }

    public void AddBot(bool parentToSpawnPoint)
    {
        AddBot(parentToSpawnPoint, -1);
    }

    /// <summary>
    /// Removes the bot that is last in the player list, matched by its name in KickPlayer.
    /// </summary>
    public void RemoveBot() {
        var bots = GetBotPlayers();

        if (bots.Count > 0) {
            KickPlayer(bots.Last().name);
        }
    }

    private void ResetBotParentSpawnPoints() {
        var bots = GetBotPlayers();

        if (bots.Count > 0) {
            foreach (var bot in bots) {
                bot.ResetParentSpawnPoint();
            }
        }
    }

    private List<PlayerManager> GetBotPlayers()
    {
        var botPlayers = new List<PlayerManager>();
        foreach (var player in gameModel.playersList)
        {
            if (player.isBot)
            {
                botPlayers.Add(player);
            }
        }

        return botPlayers;
    }

    /// <summary>
    /// Waits until at least one player is registered, then fills up to maxPlayersPerRoom. With 4
    /// slots and 1 player there are 3 free: a request of 5 is cut to 3, and -1 or 0 means fill all
    /// 3. Bots come 0.25 s apart and are parented to spawn points only in the lobby.
    /// </summary>
    private IEnumerator FillRoomWithBots(int numBots = -1)
    {
        yield return new WaitUntil(() => gameModel.playersList.Count > 0);

        int freeSlots = maxPlayersPerRoom - gameModel.playersList.Count;

        int numBotsToSpawn;
        if (numBots > 0)
        {
            numBotsToSpawn = numBots > freeSlots ? freeSlots : numBots;
        } else
        {
            numBotsToSpawn = freeSlots;
        }

        bool parentToSpawnPoint = GameplayController.Instance.gameState == GameState.InLobby;

        for(int i = 0; i < numBotsToSpawn; i++)
        {
            AddBot(parentToSpawnPoint, -1);
            yield return new WaitForSeconds(0.25f);
        }
    }

    private void SetCollisionHandlingCoroutines()
    {
    }

    /// <summary>
    /// Master only: stops the stored handlers, tells listeners through collisionRestartEvent, then
    /// empties the list before registering again.
    /// </summary>
    private void restartCollisionCoroutines()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        foreach (Coroutine coroutine in collisionCoroutines)
        {
            StopCoroutine(coroutine);
        }

        collisionRestartEvent.Invoke();

        collisionCoroutines.Clear();

        SetCollisionHandlingCoroutines();
    }

    /// <summary>
    /// Sends the deathmatch flag to all clients, this one included, which then set isDeathmatch in
    /// PropagateDeathmatchToggle.
    /// </summary>
    public void DeathmatchStateChanged(bool isDeathmatch)
    {
        photonView.RPC("PropagateDeathmatchToggle", RpcTarget.All, isDeathmatch);
    }

    [PunRPC]
    public void PropagateDeathmatchToggle(bool isDeathmatch)
    {
        this.isDeathmatch = isDeathmatch;
    }


    #endregion AddPlayer/RemovePlayer

    #region GameLogic

    /// <summary>
    /// Returns at the first player who is not ready. When all are ready the lobby closes and the
    /// terrain starts moving close.
    /// </summary>
    private void CheckAllReady()
    {
        foreach (PlayerManager player in gameModel.playersList)
        {
            if (!player.readyToPlay)
            {
                return;
            }
        }

        GameplayCanvasController.Instance.HideLobby();

        SetGameState(GameState.TerrainMovingClose);
    }

    /// <summary>
    /// Each client sends this to the master when its tiles have moved close. The master starts the
    /// game once the count equals connectedPlayers and the game is not already running.
    /// </summary>
    [PunRPC]
    private void FinishedMapSetup()
    {
        playersFinishedTerrainSetup++;

        if (PhotonNetwork.IsMasterClient && playersFinishedTerrainSetup == connectedPlayers && gameState != GameState.GameRunning)
        {
            StartCoroutine(RunGameForEveryoneCR());
        }
    }

    public void RunGameForEveryone()
    {
        // Reads the room's match length from "mt" and starts every client, this one included, with
        // that full time.
        matchTimeInSeconds = (float)MatchMaker.Instance.GameModes[MatchMaker.Instance.CurrentMode].GetRoomProperties()["mt"];
        photonView.RPC("RunGame", RpcTarget.All, matchTimeInSeconds);
    }

    /// <summary>
    /// The start waits for any spawn batch to finish, plus a 0.5 s margin, so no player is still
    /// being moved when the game begins.
    /// </summary>
    private IEnumerator RunGameForEveryoneCR()
    {
        yield return new WaitUntil(() => IsAssigningSpawnpoints == false);
            yield return new WaitForSeconds(0.5f);
        RunGameForEveryone();
    }

    /// <summary>
    /// Used both for the normal start and for late joiners. A positive time continues from it, for
    /// example 42.5 s left on the master; zero or less uses matchTimeInSeconds. Interest group 1 is
    /// turned on here and off again in MatchEnded.
    /// </summary>
    [PunRPC]
    public void RunGame(float currentMatchTime)
    {
        DialogCanvasController.Instance.overlapping.Hide();

        SetGameState(GameState.GameRunning);

        PhotonNetwork.SetInterestGroups(1, true);

        gameStartedTimeStamp = Time.time;

        gameStartEvent.Invoke();

        PlayerManager.LocalPlayerInstance.GetPhotonView().RPC("ResetParentSpawnPoint", RpcTarget.All);
        ResetBotParentSpawnPoints();
        // Everyone registered counts as alive at the start; PlayerDied counts down from here.
        gameModel.alivePlayers = gameModel.players.Count;

        GameplayCanvasController.Instance.ShowMoneyPanel();
        GameplayCanvasController.Instance.ShowControls();
        GameplayCanvasController.Instance.HideLobby();
        GameplayCanvasController.Instance.ShowTimer();

        cameraController.enabled = true;
        UpdateCameraTargets();

        if (currentMatchTime > 0)
        {
            matchTimeRemaining = currentMatchTime;
        }
        else
        {
            matchTimeRemaining = matchTimeInSeconds;
        }

        // Clears the lobby ready state for the next round on the UI and on all clients.
        GameplayCanvasController.Instance.lobby.UnreadyPlayer();
        PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PropagateReadiness", RpcTarget.All, false);

        AudioManager.Instance.PlayMusic(SceneManager.GetActiveScene().name);

        StartSynchronizingPositions();
    }

    /// <summary>
    /// Registers the player under its PhotonView id, which is also the key used by RemovePlayer and
    /// the lobby UI. Players added after the lobby skip the showcase camera, and the RamRoyale
    /// countdown restarts.
    /// </summary>
    public void AddPlayer(GameObject newPlayer)
    {
        int id = newPlayer.GetPhotonView().ViewID;
        PlayerManager playerManager = newPlayer.GetComponent<PlayerManager>();

        gameModel.AddPlayer(id, playerManager);

        GameplayCanvasController.Instance.lobby.TryAddPlayer(id);
        GameplayCanvasController.Instance.SetPlayerCanvas(newPlayer);

        if (gameState != GameState.InLobby)
        {
            playerManager.DeactivateShowcaseCamera();
        }

        UpdateCameraTargets();

        RestartRamroyaleStartTimer();
    }

    /// <summary>
    /// The local player is never removed here. In the tile-close or running phase, an alive player
    /// leaving counts as a death while more than two are alive. At two or fewer alive, a
    /// non-deathmatch game in a room ends with the everyone-left exit.
    /// </summary>
    public void RemovePlayer(GameObject removedPlayer)
    {
        if (removedPlayer != null && removedPlayer != PlayerManager.LocalPlayerInstance)
        {
            int playerKey = removedPlayer.GetPhotonView().ViewID;

            if (gameModel.players.ContainsKey(playerKey))
            {
                if (gameState == GameState.GameRunning || gameState == GameState.TerrainMovingClose)
                {
                    if (gameModel.players[playerKey].playerState != PlayerManager.PlayerState.isDead && SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap)
                    {
                        if (gameModel.alivePlayers > 2)
                        {
                            PlayerDied();
                        }
                        else if(!isDeathmatch && PhotonNetwork.InRoom) // not the bots going with a room left
                        {
                            OnEveryoneLeft();
                        }
                    }
                }

                // In RamRoyale and the closed bot mode, a lobby of two losing one player stops the
                // ready countdown, since one player remains.
                if (MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.RamRoyale || MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.BotsClosed)
                {
                    if (gameState == GameState.InLobby && gameModel.playersList.Count == 2)
                    {
                        GameplayCanvasController.Instance.lobby.UnreadyPlayer();
                        GameplayCanvasController.Instance.lobby.StopSettingReady();
                    }
                }

                GameplayCanvasController.Instance.lobby.RemovePlayer(playerKey);

                gameModel.RemovePlayer(playerKey);

                UpdateCameraTargets();

                if (playerListUpdatedEvent != null)
                {
                    playerListUpdatedEvent.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Closes the room to new joiners and leaves it after 3 s; the info dialog is hidden at the
    /// same time.
    /// </summary>
    private void OnEveryoneLeft()
    {
        DialogCanvasController.Instance.RequestInfoDialog("Everyone left!", "You are alone, game will soon exit", false, true);

        if(PhotonNetwork.CurrentRoom != null)
        {
            PhotonNetwork.CurrentRoom.IsOpen = false;
        }

        Invoke("LeaveRoom", 3);

        DialogCanvasController.Instance.HideInfoDialog(3f);
    }

    /// <summary>
    /// The alive count never goes below 1. When it reaches 1 during a running game, the match ends;
    /// for example 3 alive become 2, and then 1 ends it.
    /// </summary>
    [PunRPC]
    public void PlayerDied()
    {
        Debug.LogWarning("PlayerDied");

        if (gameModel.alivePlayers > 1)
        {
            gameModel.alivePlayers--;

            if (gameState == GameState.GameRunning && gameModel.alivePlayers == 1)
            {
                SetGameState(GameState.GameEnded);
            }
        }

    }

    #endregion GameLogic
        
    /// <summary>
    /// End sequence on every client: the UI is hidden, and after matchEndedDelay the master moves
    /// the winner to the podium. Bots and collectibles are cleaned, rewards and the results screen
    /// follow, and the statistics upload starts the PlayFab callback chain. Clearing lobbySet makes
    /// waiting coroutines hold until the next lobby setup.
    /// </summary>
    private IEnumerator MatchEnded()
    {
        GameplayCanvasController.Instance.HideControls();
        GameplayCanvasController.Instance.HideTimer();
        GameplayCanvasController.Instance.lobby.ResetPlayers();

        PhotonNetwork.SetInterestGroups(1, false);

        PlayerManager winner = null;

        yield return new WaitForSeconds(matchEndedDelay);

        AudioManager.Instance.Play("MatchEnded");

        gameEndedEvent.Invoke();

        if (PhotonNetwork.IsMasterClient)
        {
            winner = GetWinner();
            winner.photonView.RPC("MoveToWinnerPosition", RpcTarget.AllViaServer, terrainManager.winnerTransform.position, terrainManager.winnerTransform.rotation);
        }

        CleanUp();
        
        if (MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.RamRoyale)
        {
            // RamRoyale pays 5 coins for each player ranked below this one. With 4 players, first
            // place gets 5*(4-0-1)=15 and last place gets 0.
            Coin.GiveCoin(5 * (gameModel.players.Count - GetLocalPlayerPosition() - 1), Coin.GatherType.Other);
        }

        GameplayCanvasController.Instance.ShowEndRoundUI(GetBestPlayerName(), GetLocalPlayerPosition(), timeOnEndRound, LoadNextScene, ShowAd);
        GameplayCanvasController.Instance.HideBottomUi();

        // Uploading kills and deaths starts the chain: on success HandleCallbackSuccess requests
        // match rewards, and the reward result requests statistics and read-only data.
        PF_PlayerData.UpdateUserStatistics(GetUserMatchStatistics());
        if (PlayerManager.LocalPlayerManagerInstance != null)
        {
            PlayerManager.LocalPlayerManagerInstance.photonView.RPC("Reset", RpcTarget.All);
        }

        lobbySet = false;
    }

    /// <summary>
    /// Only the master destroys bots and collectibles over the network and removes actor 0's event
    /// cache; every client empties its local collectible list.
    /// </summary>
    private void CleanUp() {
        if (PhotonNetwork.IsMasterClient) {
            PlayerManager[] bots = GetBotPlayers().ToArray();
            Utils.PhotonNetworkClean(bots);

            Utils.PhotonNetworkClean(Collectible.Collectibles.ToArray());
            PhotonNetwork.OpRemoveCompleteCacheOfPlayer(0);
        }

        Collectible.Collectibles.Clear();
    }

    /// <summary>
    /// Builds the Kills and Deaths entries from the local player and passes the same values to
    /// OnStatsUpdated subscribers.
    /// </summary>
    private Dictionary<string, int> GetUserMatchStatistics()
    {
        Dictionary<string, int> userStatistics = new Dictionary<string, int>()
        {
            { "Kills", PlayerManager.LocalPlayerManagerInstance.kills},
            { "Deaths", PlayerManager.LocalPlayerManagerInstance.deaths}
        };

        if(OnStatsUpdated != null)
        {
            OnStatsUpdated(PlayerManager.LocalPlayerManagerInstance.kills, PlayerManager.LocalPlayerManagerInstance.deaths);
        }

        return userStatistics;
    }

    /// <summary>
    /// Each PlayFab success moves the end-of-match chain one step: statistics upload leads to
    /// reward calculation over the human players, and rewards lead to statistics and data requests.
    /// After the GetUserData success, RamRoyale raises event 10. Once that event has set
    /// areRankpointsCalculated, new statistics update the rank score and, 1.5 s later, the
    /// leaderboard request runs.
    /// </summary>
    private void HandleCallbackSuccess(string details, PlayFabAPIMethods method, MessageDisplayStyle displayStyle) {
        if (method == PlayFabAPIMethods.UpdateUserStatistics) {
            int participatingPlayers = gameModel.players.Count - GetBotPlayers().Count;
            PF_PlayerData.CalculateMatchRewards(GetLocalPlayerPosition(), participatingPlayers);
        } else if (method == PlayFabAPIMethods.GetMatchRewards) {
            PF_PlayerData.GetUserStatistics();
            PF_PlayerData.GetUserReadOnlyData();
        }
        else if (method == PlayFabAPIMethods.GetUserData && gameState == GameState.GameEnded) {
            if (MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.RamRoyale) {
                triggerUpdateRanksEvent();
            }
            if (MatchMaker.Instance.CurrentMode != MatchMaker.GameMode.RamRoyale && Coin.timesCollected > 0) {
                GameplayCanvasController.Instance.endRoundUI.ShowWatchAdButton();
            }
        } else if(method == PlayFabAPIMethods.GetUserStatistics && areRankpointsCalculated) {
            GameplayCanvasController.Instance.endRoundUI.scorePanel.UpdateScoreValue(PF_PlayerData.playerStatistics["RankPoints"]);

            StartCoroutine(GetLeaderboardDelayed());
            if(MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.RamRoyale && Coin.timesCollected > 0) {
                GameplayCanvasController.Instance.endRoundUI.ShowWatchAdButton();
            }
        }
        else if (method == PlayFabAPIMethods.GetLeaderboardAroundCharacter && areRankpointsCalculated) {
            if (PF_PlayerData.playerDisplayData.CurrentLeaderboardPosition != PF_PlayerData.playerDisplayData.PreviousLeaderboardPosition) {
                // Positions count down toward the top, so moving from 12 to 9 gives a diff of 3.
                int diff = PF_PlayerData.playerDisplayData.PreviousLeaderboardPosition - PF_PlayerData.playerDisplayData.CurrentLeaderboardPosition;
                Debug.LogError("leaderboard change: " + diff);
                GameplayCanvasController.Instance.endRoundUI.ShowRankChange(diff);
            }
        } else if(method == PlayFabAPIMethods.AddUserVirtualCurrency) {
            // The success details carry the amount that was sent, which is taken off the unsynced
            // counter; coins gained while the request was in flight stay counted.
            Coin.notSynchronizedAmount -= System.Int32.Parse(details);
        }
    }

    private void HandleCallbackError(string details, PlayFabAPIMethods method, MessageDisplayStyle displayStyle) {
        // A failed currency upload is retried at once with the whole unsynced amount.
        if(method == PlayFabAPIMethods.AddUserVirtualCurrency) {
            SynchronizeGold();
        }
    }

    private string GetBestPlayerName()
    {
        return GetSortedPlayers()[0].name;
    }

    public PlayerManager GetPlayerInPosition(int position)
    {
        return GetSortedPlayers()[position];
    }

    public PlayerManager GetLastAlivePlayer()
    {
        // Orders by DeathTime, latest first; bots are included here, unlike in GetSortedPlayers.
        return gameModel.playersList.OrderByDescending(p => p.DeathTime).First();
    }

    private int GetLocalPlayerPosition()
    {
        // Position among humans only, since GetSortedPlayers drops bots by default; the result is
        // -1 if the local player is not in the list.
        return GetSortedPlayers().FindIndex(x => x == PlayerManager.LocalPlayerManagerInstance);
    }

    /// <summary>
    /// Deathmatch picks the top of the kill ranking among humans; other modes pick whoever has the
    /// latest DeathTime, bots included.
    /// </summary>
    private PlayerManager GetWinner()
    {

        if (isDeathmatch)
        {
            return GetPlayerInPosition(0);
        }

        return GetLastAlivePlayer();
    }

    /// <summary>
    /// Deathmatch ranks by kills minus deaths, so 4/0 (4) comes before 5/2 (3); other modes rank by
    /// latest DeathTime. ToList always builds a new list, so removing bots never touches
    /// gameModel.playersList.
    /// </summary>
    public List<PlayerManager> GetSortedPlayers(bool includeBots = false)
    {
        var players = gameModel.playersList;
        if (isDeathmatch)
        {
            players = players.OrderByDescending(x => x.kills - x.deaths).ToList();
        }
        else
        {
            players = players.OrderByDescending(p => p.DeathTime).ToList();
        }
        
        if (!includeBots)
        {
            for (int i = players.Count - 1; i >= 0; i--)
            {
                if (players[i].isBot)
                {
                    players.RemoveAt(i);
                }
            }
        }

        return players;
    }

    /// <summary>
    /// Master only. Bots are matched by name and destroyed over the network; humans are asked
    /// through the LeaveRoom RPC on their own client.
    /// </summary>
    public void KickPlayer(string playerName)
    {
        if (!PhotonNetwork.IsMasterClient) return;

        List<PlayerManager> players = GetSortedPlayers(true);
        PlayerManager playerToKick = players.Find(x => x.name == playerName);
        if (playerToKick != null)
        {
            if (playerToKick.isBot)
            {
                PhotonNetwork.Destroy(playerToKick.gameObject);
            }
            else
            {
                photonView.RPC("LeaveRoom", playerToKick.photonView.Owner);
            }
        }
    }

    /// <summary>
    /// Rebuilds the camera target list from scratch. The loop runs over a copy so destroyed
    /// players, which Unity's == treats as null, can be removed from the real list.
    /// </summary>
    private void UpdateCameraTargets()
    {
        cameraController.targets = new List<Transform>();

        foreach (PlayerManager player in gameModel.playersList.ToList())
        {
            if (player != null)
            {
                cameraController.targets.Add(player.transform);
            }
            else
            {
                gameModel.playersList.Remove(player);
            }
        }
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
    }

    /// <summary>
    /// Only the master raises event 10, sent to all clients and, through the HttpForward web flag,
    /// to the room webhooks.
    /// </summary>
    private void triggerUpdateRanksEvent() {
        if (PhotonNetwork.IsMasterClient) {
            var eventcode = (byte)10; //arbitrary event
            var raiseEventOptions = new RaiseEventOptions() { Flags = new WebFlags(WebFlags.HttpForwardConst), Receivers = ReceiverGroup.All };
            PhotonNetwork.RaiseEvent(eventcode, null, raiseEventOptions, new SendOptions());
        }
    }

    public void OnEvent(EventData photonEvent) {
        // Event 10 arrives after the master has asked for rank updates; the statistics request is
        // delayed so the server side has finished.
        if (photonEvent.Code == 10) {//update playerStatistic
            areRankpointsCalculated = true; //makes sure it only updates after the received tick from master
            StartCoroutine(DelayedGetStatisticsCR()); //to give the dedicated server time to update
        }
    }

    private IEnumerator DelayedGetStatisticsCR() {
        yield return new WaitForSeconds(1.5f);
        PF_PlayerData.GetUserStatistics();
    }

    private IEnumerator GetLeaderboardDelayed() {
        yield return new WaitForSeconds(1.5f);
        PF_PlayerData.GetUserLeaderboardPosition("RankPoints", 1);
    }

    /// <summary>
    /// A finished ad adds the coins collected this round to the unsynced amount and sends them, and
    /// the dialog shows twice that count, so 7 collected reads "14". The second callback rejoins
    /// the current mode.
    /// </summary>
    private void ShowAd() {
        AdvertisementController.Instance.ShowAd(false, ()=> {
            if (Coin.timesCollected > 0) {
                // Sent with the unsynced coins: the success subtracts what was sent from that counter.
                Coin.notSynchronizedAmount += Coin.timesCollected;
                SynchronizeGold();
            }
            DialogCanvasController.Instance.RequestInfoDialog("Coins gained", "You gained " + Coin.timesCollected * 2 + " coins!", true, true);
        }, ()=> {
            MatchMaker.Instance.RejoinTo(MatchMaker.Instance.CurrentMode);
        });
    }

    /// <summary>
    /// Setting the same state again does nothing, so state side effects such as the MatchEnded
    /// coroutine or the tile movement run once per change. Only the InLobby change is sent on to
    /// other clients, and only by the master; other callers send their own SetCurrentState.
    /// </summary>
    [PunRPC]
    private void SetGameState(GameState state)
    {
        if(gameState == state)
        {
            return;
        }

        gameState = state;

        if (state == GameState.ShowingAd) {
            Debug.Log("State == ShowingAd");
        }

        if (state == GameState.InLobby)
        {
            Debug.Log("State == InLobby");
            if (PhotonNetwork.IsMasterClient)
            {
                SetupLobbyState(true);
                photonView.RPC("SetCurrentState", RpcTarget.Others, gameState.ToString(), matchTimeInSeconds);
            }
        }

        if (state == GameState.TerrainMovingClose)
        {
            if(MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.BotsOpen)
            {
                GameplayCanvasController.Instance.ShowHelloText();
            }

            Debug.Log("State == TerrainMovingClose");
            AudioManager.Instance.Play("Gong");
            PF_FriendsData.CurrentStatus = FriendEntry.UserStatus.Playing;

            // Moving the tiles together later raises onTilesMovedClose, which sends
            // FinishedMapSetup to the master.
            terrainManager.StartMovingTilesClose();
        }

        if (state == GameState.GameRunning)
        {
            Debug.Log("State == GameRunning");
        }

        if (state == GameState.GameEnded)
        {
            Debug.Log("State == GameEnded");
            StartCoroutine(MatchEnded());
        }
    }

    /// <summary>
    /// Prepares a fresh round: it resets the match config and timer from "mt", then finds the
    /// camera, terrain and spawn points in the loaded scene. It spawns or respawns the local
    /// player, optionally moves tiles apart, resets UI, coins and achievements, and stops position
    /// sync. lobbySet is set last, so coroutines waiting on it only run once all of this is done.
    /// </summary>
    private void SetupLobbyState(bool moveTiles)
    {
        MatchMaker.Instance.ResetConfig();
        matchTimeRemaining = (float)MatchMaker.Instance.GameModes[MatchMaker.Instance.CurrentMode].GetRoomProperties()["mt"];

        DialogCanvasController.Instance.HideTransitional();

        Debug.Log("SetupLobbyState");
        PF_FriendsData.CurrentStatus = FriendEntry.UserStatus.InLobby;
        timesLoadedMap++;

        areRankpointsCalculated = false;

        cameraController = GameObject.FindObjectOfType<OrthoCamCenterController>();
        terrainManager = FindObjectOfType<TerrainManager>();
        // Each client reports to the master once its tiles have moved close; the master counts
        // these in FinishedMapSetup.
        terrainManager.onTilesMovedClose.AddListener(() => {
            photonView.RPC("FinishedMapSetup", RpcTarget.MasterClient);
        });

        // Spawn points are sorted by id, because the search order is not fixed and indexes are
        // sent between clients in MoveToSpawnPoint RPCs.
        gameModel.spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint").ToList();
        gameModel.spawnPoints.Sort((x1, x2) => (x1.GetComponent<SpawnPoint>().id.CompareTo(x2.GetComponent<SpawnPoint>().id)));

        if (SceneController.Instance.activeScene != SceneController.GameScenes.TutorialMap)
        {
            SpawnLocalPlayer();

            // -1 lets the respawn pick the point; true parents the player to it in the lobby.
            PlayerManager.LocalPlayerManagerInstance.RespawnPlayer(true, -1);

            if (moveTiles)
            {
                terrainManager.MoveTilesApart();
            }

            PlayerManager.LocalPlayerManagerInstance.ResetStats();
        }
        // Reset here so each round's FinishedMapSetup count starts from zero.
        playersFinishedTerrainSetup = 0;

        GameplayCanvasController.Instance.HideMoneyPanel();
        GameplayCanvasController.Instance.ShowLobby(playerListUpdatedEvent);
        GameplayCanvasController.Instance.HideTimer();
        GameplayCanvasController.Instance.ShowBottomUI();

        PF_PlayerData.GetUserLeaderboardPosition("RankPoints", 1);

        Coin.timesCollected = 0;
        AudioManager.Instance.StopMusic();

        PlayerAchievementListener.Instance.ResetValues();
        StopSynchronizingPositions();

        lobbySet = true;

        RestartRamroyaleStartTimer();
    }

    /// <summary>
    /// In the lobby the rigidbody views are turned off, so spawn placement is not overridden by
    /// synced physics.
    /// </summary>
    public void StopSynchronizingPositions()
    {
        foreach(PlayerManager pm in gameModel.playersList)
        {
            pm.GetComponent<PhotonRigidbodyView>().enabled = false;
        }
    }

    /// <summary>
    /// Turns physics sync back on and clears the RPCs buffered by each player's owner, so later
    /// joiners do not replay lobby calls.
    /// </summary>
    private void StartSynchronizingPositions()
    {
        foreach (PlayerManager pm in gameModel.playersList)
        {
            pm.GetComponent<PhotonRigidbodyView>().enabled = true;
            PhotonNetwork.OpCleanActorRpcBuffer(pm.photonView.OwnerActorNr);
        }
    }

    /// <summary>
    /// Runs for the controller's lifetime and sends coins only when some are unsynced.
    /// </summary>
    private IEnumerator SynchronizeGold(float synchronizationDelay)
    {
        while (true)
        {
            if(Coin.notSynchronizedAmount > 0)
            {
                SynchronizeGold();
            }

            yield return new WaitForSeconds(synchronizationDelay);
        }
    }

    private void SynchronizeGold()
    {
        // Sends the whole unsynced amount as currency "GO"; the amount is reduced only on the
        // success callback.
        PF_PlayerData.AddCurrency("GO", Coin.notSynchronizedAmount);
    }

    /// <summary>
    /// Deathmatch counts down from matchTimeRemaining. Other modes show 0 outside a running game,
    /// and otherwise the whole seconds since the start, so 12.8 s shows as 12.
    /// </summary>
    private string GetTimerString()
    {
        float time = 0f;

        if (isDeathmatch)
        {
            time = matchTimeRemaining;
        }
        else if (gameState != GameState.GameRunning)
        {
            time = 0f;
        }
        else
        {
            time = (int)(Time.time - gameStartedTimeStamp);
        }

        return GameController.Instance.FloatToTimeString(time);
    }

    /// <summary>
    /// Master only. A previous run is stopped so two checks never add or kick bots at the same
    /// time.
    /// </summary>
    private void ManageBots() {
        if (PhotonNetwork.IsMasterClient) {
            if(GameModeInit != null) {
                StopCoroutine(GameModeInit);
            }

            GameModeInit = StartCoroutine(ManageBotsCR());
        }
    }

    /// <summary>
    /// After the lobby is set, the bot count is brought to the room's "numBots" value. With 3 bots
    /// and 1 wanted it kicks bots[2], then bots[1]. In the lobby, every mode but the closed bot
    /// mode then starts the game at once.
    /// </summary>
    private IEnumerator ManageBotsCR() {
        yield return new WaitUntil(() => lobbySet);

        int wantedNumBots = (int)PhotonNetwork.CurrentRoom.CustomProperties["numBots"];

        var bots = GetBotPlayers();
        int currentNumBots = bots.Count;

        if (wantedNumBots > currentNumBots) {
            yield return FillRoomWithBots(wantedNumBots - currentNumBots);
        }
        else {
            for (int i = currentNumBots; i > wantedNumBots; i--) {
                KickPlayer(bots[i-1].name);
            }
        }


        if(gameState == GameState.InLobby && MatchMaker.Instance.CurrentMode != MatchMaker.GameMode.BotsClosed) {
            GameplayCanvasController.Instance.HideLobby();

            StartGame();
        }
    }
    /// <summary>
    /// Starts the game.
    /// </summary>
    private void StartGame()
    {
        // The full match length is read from "mt". The state is changed locally and then sent to
        // others, since SetGameState does not broadcast TerrainMovingClose.
        matchTimeInSeconds = (float)MatchMaker.Instance.GameModes[MatchMaker.Instance.CurrentMode].GetRoomProperties()["mt"];
        matchTimeRemaining = matchTimeInSeconds;

        SetGameState(GameState.TerrainMovingClose);
        photonView.RPC("SetCurrentState", RpcTarget.Others, GameState.TerrainMovingClose.ToString(), matchTimeInSeconds);
    }

    /// <summary>
    /// Closes the room first. An already ended match is left alone; otherwise it ends the match and
    /// offers to search again, and "No" tears down unless the main menu scene is active.
    /// </summary>
    private void RejoinOrLeave() {
        PhotonNetwork.CurrentRoom.IsOpen = false;

        if(gameState == GameState.GameEnded) {
            return;
        }

        SetGameState(GameState.GameEnded);

        DialogCanvasController.Instance.RequestConfirmationPrompt("All players left!", "Would you like to search another game?", response => {
            if(response) {
                MatchMaker.Instance.RejoinTo(MatchMaker.Instance.CurrentMode);
            }
            else if(SceneController.Instance.activeScene != SceneController.GameScenes.SmallMainMenu_quavitia) {
                DestroyMe();
            }
        }, true, "Yes", "No");
    }

    /// <summary>
    /// Resets the chat, destroys the local player, leaves any room and flushes outgoing commands so
    /// the leave is sent before the root object holding this controller is destroyed.
    /// </summary>
    public void DestroyMe() {
        var ramChatObject = GameObject.Find("RamChat");
        ramChatObject.GetComponent<RamChat>().SetToDefault();

        if (PlayerManager.LocalPlayerInstance != null) {
            Destroy(PlayerManager.LocalPlayerInstance);
        }

        if (PhotonNetwork.InRoom) {
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.SendAllOutgoingCommands();
        }

        Destroy(transform.parent.gameObject);
    }

    /// <summary>
    /// RamRoyale needs at least two players before the lobby starts its automatic ready countdown.
    /// </summary>
    private void RestartRamroyaleStartTimer()
    {
        if(MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.RamRoyale && gameModel.playersList.Count >= 2)
        {
            GameplayCanvasController.Instance.lobby.SetReadyAfter(readyDelayOnRamRoyale);
        }
    }

    /// <summary>
    /// Order of a round: InLobby, then TerrainMovingClose once all are ready, then GameRunning when
    /// the master has every FinishedMapSetup, then GameEnded. States travel between clients as
    /// their names.
    /// </summary>
    public enum GameState
    {
        None,
        ShowingAd,
        InLobby,
        TerrainMovingClose,
        GameRunning,
        GameEnded
    }

    /// <summary>
    /// Raised from GetUserMatchStatistics with the local player's kills and deaths when a match
    /// ends.
    /// </summary>
    public delegate void StatsUpdated(int kills, int deaths);
    public event StatsUpdated OnStatsUpdated;
}
