using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Finds or creates the room of the current game mode, and after each return to the master server
/// sends the player on: into the next room when rejoining, to the tutorial, or to the main menu.
/// </summary>
public class MatchMaker : MonoBehaviourPunSingleton<MatchMaker>
{
    public enum GameMode { BotsOpen, BotsClosed, DeathMatch, RamRoyale, SinglePlayerQuickPlay }

    public class GameModeConfig
    {
        public float matchTime;
        public bool deathmatch;
        public int numBots;
        public byte maxPlayers;

        public System.Action ModeEnteredCallback;
        public System.Action PlayersLeftCallback;

        public GameModeConfig(float matchTime, bool deathmatch, int numBots, byte maxPlayers)
        {
            this.matchTime = matchTime;
            this.deathmatch = deathmatch;
            this.numBots = numBots;
            this.maxPlayers = maxPlayers;
        }

        public Hashtable GetRoomProperties()
        {
            return new Hashtable { { "mt", matchTime }, { "dm", deathmatch }, { "b", numBots > 0 }, { "numBots", numBots } };
        }
    }

    // Rooms of one player are closed: nobody else can join them.
    public Dictionary<GameMode, GameModeConfig> GameModes { get; } = new Dictionary<GameMode, GameModeConfig>
    {
        { GameMode.BotsOpen, new GameModeConfig(300f, false, 2, 4) },
        { GameMode.BotsClosed, new GameModeConfig(300f, false, 3, 1) },
        { GameMode.DeathMatch, new GameModeConfig(120f, true, 2, 4) },
        { GameMode.RamRoyale, new GameModeConfig(300f, false, 0, 4) },
        { GameMode.SinglePlayerQuickPlay, new GameModeConfig(300f, false, 0, 1) },
    };

    private GameMode chosenMode;
    private bool rejoining;

    /// <summary>
    /// The mode of the rooms joined; while the tutorial runs, the player is alone in
    /// SinglePlayerQuickPlay.
    /// </summary>
    public GameMode CurrentMode
    {
        get { return GameController.Instance.runTutorial ? GameMode.SinglePlayerQuickPlay : chosenMode; }
        set { chosenMode = value; }
    }

    public override void OnConnectedToMaster()
    {
        // An ad leaves the room before it shows; when it ends, GameplayController rejoins.
        if (AdvertisementController.Instance.IsShowing()) return;

        if (rejoining)
        {
            JoinGame();
        }
        else if (GameController.Instance.runTutorial)
        {
            SceneController.Instance.LoadLobby();
        }
        else
        {
            // Back from a match or the tutorial: the gameplay root is torn down.
            if (GameplayController.Instance != null)
            {
                GameplayController.Instance.DestroyMe();
            }
            PhotonNetwork.JoinLobby(GlobalLobbyController.Lobby);
            SceneController.Instance.LoadMainMenu();
        }
    }

    public void JoinGame()
    {
        GameModeConfig config = GameModes[CurrentMode];
        if (config.maxPlayers > 1)
        {
            PhotonNetwork.JoinRandomRoom(config.GetRoomProperties(), config.maxPlayers);
        }
        else
        {
            CreateRoom();
        }
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        CreateRoom();
    }

    private void CreateRoom()
    {
        GameModeConfig config = GameModes[CurrentMode];
        PhotonNetwork.CreateRoom(null, new RoomOptions
        {
            MaxPlayers = config.maxPlayers,
            CustomRoomProperties = config.GetRoomProperties(),
            CustomRoomPropertiesForLobby = new[] { "mt", "dm", "b", "numBots" }
        });
    }

    public override void OnJoinedRoom()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (GameController.Instance.runTutorial)
                SceneController.Instance.LoadTutorial();
            else
                SceneController.Instance.RequestPhotonRandomMap();
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
        {
            GameModes[CurrentMode].PlayersLeftCallback?.Invoke();
        }
    }

    /// <summary>
    /// Leaves the current room and, back on the master server, joins a room of the given mode.
    /// </summary>
    public void RejoinTo(GameMode mode)
    {
        CurrentMode = mode;
        rejoining = true;

        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        else if (PhotonNetwork.IsConnectedAndReady)
        {
            JoinGame();
        }
        // Otherwise the client is still on its way back to the master server, where
        // OnConnectedToMaster joins.
    }

    /// <summary>
    /// Called when the lobby of each map is set up: a rejoin has arrived, and the mode sets up its
    /// room again (the bots of the last match are gone).
    /// </summary>
    public void ResetConfig()
    {
        rejoining = false;
        GameModes[CurrentMode].ModeEnteredCallback?.Invoke();
    }

    public void HandleMatchProperties(ref float matchTime, GameplayController.GameState state, System.Action onMatchEnd)
    {
        if (state == GameplayController.GameState.GameRunning && matchTime <= 0)
        {
            matchTime = 0;
            onMatchEnd();
        }
    }
}
