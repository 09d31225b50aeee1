// Stand-in for Photon.Realtime (the Photon matchmaking client): players, rooms, lobbies, room options, event options,
// client states, the callback interfaces and the client object that raises EventReceived.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    /// <summary>
    /// Unlike Photon's Player, this one has no CustomProperties, UserId, IsMasterClient or
    /// SetCustomProperties.
    /// </summary>
    public class Player
    {
        internal Player(int actorNumber, string nickName, bool isLocal) { ActorNumber = actorNumber; NickName = nickName; IsLocal = isLocal; }

        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public bool IsLocal { get; }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public byte MaxPlayers { get; set; }
        public bool IsOpen { get; set; } = true;
        public Hashtable CustomProperties { get; } = new Hashtable();
    }

    public class Room : RoomInfo
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int PlayerCount => Players.Count;
        public int MasterClientId { get; internal set; }
        internal int lastActor;

        public Player GetPlayer(int id) => Players.TryGetValue(id, out var p) ? p : null;
    }

    /// <summary>
    /// Holds only three of Photon's room options: IsVisible, IsOpen, PlayerTtl and EmptyRoomTtl are
    /// absent.
    /// </summary>
    public class RoomOptions
    {
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    public class TypedLobby
    {
        public string Name;
        public LobbyType Type;
        public static readonly TypedLobby Default = new TypedLobby();
        public TypedLobby() { Name = ""; }
        public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
    }

    public class TypedLobbyInfo : TypedLobby
    {
        public int PlayerCount;
        public int RoomCount;
    }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public class WebFlags
    {
        public const byte HttpForwardConst = 0x01;
        public byte WebhookFlags;
        public WebFlags(byte webhookFlags) { WebhookFlags = webhookFlags; }
    }

    /// <summary>
    /// There is no TargetActors or CachingOption here, so an event cannot be aimed at chosen
    /// players or cached for players who join later, as it can with Photon's options.
    /// </summary>
    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
        public WebFlags Flags;

        internal bool ReachesLocal() => Receivers == ReceiverGroup.All || Receivers == ReceiverGroup.MasterClient && PhotonNetwork.IsMasterClient;
    }

    public enum ClientState
    {
        PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, JoiningLobby, JoinedLobby,
        Joining, Joined, Leaving, Disconnecting, Disconnected
    }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic,
        DisconnectByServerReasonUnknown, InvalidAuthentication, MaxCcuReached, InvalidRegion, DisconnectByClientLogic
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
        void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void Deliver(EventData ev)
        {
            if (EventReceived == null) return;
            foreach (Action<EventData> h in EventReceived.GetInvocationList())
                if (UnityEngine.StandIn.Loop.Live(h.Target)) UnityEngine.StandIn.Loop.Guard(() => h(ev));
        }
    }
}
