// Stand-in for Photon.Pun.PhotonNetwork and the Photon cloud behind it, with one local client. Connection, lobby and
// room operations answer on the next frame; a room is made locally (the local player is actor 1 and its master);
// Instantiate builds the prefab registered with StandIn.Loop under that name; RaiseEvent comes back to this client.
// Hooks for the host and tests: StandInRemoteJoin / StandInRemoteLeave (a remote player enters or leaves the room).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        static ClientState state;
        static bool offline;
        static Room room;
        static int epoch, lastSubId;
        static readonly List<object> targets = new List<object>();
        internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

        static PhotonNetwork() { Loop.OnReset += Clear; Clear(); }

        static void Clear()
        {
            state = ClientState.PeerCreated; offline = false; room = null; epoch++; lastSubId = 0;
            targets.Clear(); views.Clear();
            LocalPlayer = new Player(-1, "", true);
            NetworkingClient = new LoadBalancingClient();
            CloudRegion = null; AutomaticallySyncScene = false;
            SendRate = 30; SerializationRate = 10;
        }

        // ---------- settings and state ----------
        public static bool AutomaticallySyncScene { get; set; }
        public static int SendRate { get; set; }
        public static int SerializationRate { get; set; }
        public static string CloudRegion { get; private set; }
        public static LoadBalancingClient NetworkingClient { get; private set; }
        public static Player LocalPlayer { get; private set; }
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }

        public static bool IsConnected => offline || state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.ConnectingToMasterServer;
        public static bool IsConnectedAndReady => offline || state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby || state == ClientState.Joined;
        public static bool InLobby => state == ClientState.JoinedLobby;
        public static bool InRoom => state == ClientState.Joined;
        public static bool IsMasterClient => offline || room != null && room.MasterClientId == LocalPlayer.ActorNumber;
        public static Room CurrentRoom => room;
        // What the one server knows: this client and the room it is in (an offline client counts nowhere).
        public static int CountOfRooms => room != null && !offline ? 1 : 0;
        public static int CountOfPlayersInRooms => CountOfRooms == 1 ? room.PlayerCount : 0;
        public static int CountOfPlayers => CountOfPlayersInRooms + (IsConnected && !offline && room == null ? 1 : 0);
        // A request is answered on the next frame.
        public static int GetPing() => (int)Math.Round(Loop.FrameTime * 1000);

        public static bool OfflineMode
        {
            get => offline;
            set
            {
                if (value == offline) return;
                if (value && IsConnected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
                epoch++;
                offline = value;
                state = value ? ClientState.ConnectedToMasterServer : ClientState.PeerCreated;
                if (value) Answer(() => Call<IConnectionCallbacks>(c => c.OnConnectedToMaster()));
                else if (room != null) LeftRoom();
            }
        }

        // ---------- answers and callbacks ----------
        static void Answer(Action a) { int e = epoch; Loop.NextFrame(() => { if (e == epoch) a(); }); }
        internal static void InRoomAnswer(Room r, Action a) => Loop.NextFrame(() => { if (r == room) a(); });

        internal static void Call<T>(Action<T> call) where T : class
        {
            foreach (var t in targets.ToArray())
                if (t is T c && Loop.Live(t)) Loop.Guard(() => call(c));
        }

        public static void AddCallbackTarget(object target) { if (!targets.Contains(target)) targets.Add(target); }
        public static void RemoveCallbackTarget(object target) => targets.Remove(target);

        // ---------- connection ----------
        public static bool ConnectUsingSettings() => Connect("ConnectUsingSettings", "eu");
        public static bool ConnectToRegion(string region) => Connect("ConnectToRegion", region);

        static bool Connect(string op, string region)
        {
            if (!offline && state != ClientState.PeerCreated && state != ClientState.Disconnected)
            {
                Debug.LogWarning($"{op}() failed: the client can only connect while disconnected. Current state: {state}");
                return false;
            }
            if (offline) { OfflineMode = false; Debug.LogWarning($"{op}() turned the offline mode off."); }
            state = ClientState.ConnectingToMasterServer;
            Answer(() =>
            {
                state = ClientState.ConnectedToMasterServer;
                CloudRegion = region;
                Call<IConnectionCallbacks>(c => c.OnConnected());
                Call<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (!offline && (state == ClientState.PeerCreated || state == ClientState.Disconnected)) return;
            bool wasInRoom = room != null;
            offline = false;
            epoch++;
            state = ClientState.Disconnecting;
            Answer(() =>
            {
                if (wasInRoom) LeftRoom();
                state = ClientState.Disconnected;
                CloudRegion = null;
                Call<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }
        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (state != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError($"JoinLobby() failed: the client must be on the Master Server, in no room or lobby. Current state: {state}");
                return false;
            }
            state = ClientState.JoiningLobby;
            Answer(() =>
            {
                state = ClientState.JoinedLobby;
                Call<ILobbyCallbacks>(c => c.OnJoinedLobby());
                // No other client has made a room, so the lobby's room list is empty.
                if ((typedLobby ?? TypedLobby.Default).Type == LobbyType.Default)
                    Call<ILobbyCallbacks>(c => c.OnRoomListUpdate(new List<RoomInfo>()));
            });
            return true;
        }

        // ---------- rooms ----------
        static bool CanMatch(string op)
        {
            if (state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby) return true;
            Debug.LogError($"{op} failed: matchmaking needs the client on the Master Server (connected, in no room). Current state: {state}");
            return false;
        }
        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            if (!CanMatch("JoinRandomRoom")) return false;
            // Online, PUN calls OnJoinRandomFailed when no open room matches. Here the client
            // joins a fresh room instead, sized by expectedMaxPlayers (0 means no limit) and given
            // the expected properties. It gets OnCreatedRoom only in offline mode.
            Enter(null, new RoomOptions { MaxPlayers = expectedMaxPlayers, CustomRoomProperties = expectedCustomRoomProperties }, offline);
            return true;
        }

        /// <summary>
        /// The typedLobby argument is ignored. In PUN it picks the lobby that lists the room.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (!CanMatch("CreateRoom")) return false;
            Enter(roomName, roomOptions, true);
            return true;
        }

        static void Enter(string name, RoomOptions options, bool created)
        {
            options = options ?? new RoomOptions();
            state = ClientState.Joining;
            Answer(() =>
            {
                room = new Room
                {
                    Name = name ?? (offline ? "offline room" : Guid.NewGuid().ToString()), MaxPlayers = options.MaxPlayers,
                    MasterClientId = 1, lastActor = 1
                };
                room.CustomProperties.Merge(options.CustomRoomProperties);
                LocalPlayer.ActorNumber = 1;
                room.Players[1] = LocalPlayer;
                state = ClientState.Joined;
                if (created) Call<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                Call<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
            });
        }

        /// <summary>
        /// The becomeInactive argument is ignored: the player is always removed. PUN keeps a
        /// leaving player inactive, able to rejoin, while the room's PlayerTtl allows it.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (state != ClientState.Joined)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: this client is not in a room.");
                return false;
            }
            state = ClientState.Leaving;
            Answer(() =>
            {
                // Like the real client, it goes back to the Master Server after leaving.
                state = offline ? ClientState.ConnectedToMasterServer : ClientState.ConnectingToMasterServer;
                LeftRoom();
                Answer(() =>
                {
                    state = ClientState.ConnectedToMasterServer;
                    Call<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                });
            });
            return true;
        }

        /// <summary>Leaving a room removes what this client instantiated in it.</summary>
        static void LeftRoom()
        {
            foreach (var v in views.Values.Where(v => v != null && v.instantiated).ToList()) UnityEngine.Object.Destroy(v.gameObject);
            room = null;
            LocalPlayer.ActorNumber = -1;
            lastSubId = 0;
            Call<IMatchmakingCallbacks>(c => c.OnLeftRoom());
        }

        /// <summary>
        /// Only loads the scene locally. PUN also pauses its message queue during the load. When
        /// AutomaticallySyncScene is on and this client is the master, PUN also has the other
        /// clients load the same level.
        /// </summary>
        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

        // ---------- networked objects (the interest group only matters to other clients) ----------
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) =>
            Spawn("Instantiate", prefabName, position, rotation, LocalPlayer.ActorNumber);

        public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group)
        {
            if (IsMasterClient) return Spawn("InstantiateRoomObject", prefabName, position, rotation, 0);
            Debug.LogError($"Failed to InstantiateRoomObject prefab: {prefabName}. Client is not the MasterClient.");
            return null;
        }

        static GameObject Spawn(string op, string prefabName, Vector3 position, Quaternion rotation, int actor)
        {
            if (!InRoom)
            {
                Debug.LogError($"Failed to {op} prefab: {prefabName}. Client should be in a room. Current state: {state}");
                return null;
            }
            var prefab = Loop.LoadAsset(prefabName);
            if (prefab == null || prefab.GetComponent<PhotonView>() == null)
            {
                Debug.LogError($"Failed to {op} prefab: {prefabName}. " + (prefab == null ? "No prefab of that name is registered." : "It has no PhotonView."));
                return null;
            }
            // Awake waits until the views know their ids and owner.
            Loop.BeginDefer();
            try
            {
                var go = UnityEngine.Object.Instantiate(prefab, position, rotation);
                foreach (var v in go.GetComponentsInChildren<PhotonView>(true))
                {
                    int id = actor == 0 ? NextFreeId(1) : NextFreeId(actor * 1000 + ++lastSubId);
                    if (actor != 0) lastSubId = id - actor * 1000;
                    v.Setup(id, actor);
                }
                return go;
            }
            finally { Loop.EndDefer(); }
        }

        internal static int NextFreeId(int from)
        {
            while (PhotonView.Find(from) != null) from++;
            return from;
        }

        internal static void Unregister(PhotonView v)
        {
            if (views.TryGetValue(v.ViewID, out var r) && ReferenceEquals(r, v)) views.Remove(v.ViewID);
        }

        internal static Player PlayerOf(int actor) => actor == LocalPlayer.ActorNumber ? LocalPlayer : room?.GetPlayer(actor);

        public static void Destroy(PhotonView targetView) => Destroy(targetView != null ? targetView.gameObject : null);
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) { Debug.LogError("Failed to 'network-remove' GameObject because it's null."); return; }
            var v = targetGo.GetComponent<PhotonView>();
            if (v == null) { Debug.LogError($"Failed to 'network-remove' GameObject because it has no PhotonView: {targetGo.name}"); return; }
            if (InRoom && !v.IsMine) { Debug.LogError($"Failed to 'network-remove' GameObject {targetGo.name}: this client neither owns it nor is the MasterClient."); return; }
            UnityEngine.Object.Destroy(targetGo);
        }

        // Buffers, caches, interest groups and the send queue only matter to other clients; there are none.
        public static void SetInterestGroups(byte group, bool enabled) { }
        public static bool OpRemoveCompleteCacheOfPlayer(int actorNumber) => InRoom;
        public static void OpCleanActorRpcBuffer(int actorNumber) { }
        public static void OpCleanRpcBuffer(PhotonView view) { }
        public static void SendAllOutgoingCommands() { }

        public static bool LocalCleanPhotonView(PhotonView view)
        {
            if (view == null || PhotonView.Find(view.ViewID) != view) return false;
            Unregister(view);
            return true;
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom || eventCode >= 200)
            {
                Debug.LogWarning($"RaiseEvent({eventCode}) failed: the client must be in a room and the code below 200.");
                return false;
            }
            if ((raiseEventOptions ?? RaiseEventOptions.Default).ReachesLocal())
            {
                var ev = new EventData { Code = eventCode, CustomData = eventContent };
                InRoomAnswer(room, () =>
                {
                    NetworkingClient.Deliver(ev);
                    Call<IOnEventCallback>(c => c.OnEvent(ev));
                });
            }
            return true;
        }

        // ---------- stand-in hooks ----------
        /// <summary>A remote player (who owns no objects) enters the current online room; null when there is none or it is closed or full.</summary>
        public static Player StandInRemoteJoin(string nickName)
        {
            if (!InRoom || offline) { Debug.LogWarning($"{nickName} can't join: this client is in no online room."); return null; }
            if (!room.IsOpen || room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers)
            {
                Debug.LogWarning($"{nickName} can't join room {room.Name}: it is {(room.IsOpen ? "full" : "closed")}.");
                return null;
            }
            var p = new Player(++room.lastActor, nickName, false);
            room.Players[p.ActorNumber] = p;
            Call<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(p));
            return p;
        }

        /// <summary>The remote player of that name leaves the current room; returns it, or null when there is none.</summary>
        public static Player StandInRemoteLeave(string nickName)
        {
            var p = room?.Players.Values.FirstOrDefault(x => !x.IsLocal && x.NickName == nickName);
            if (p == null) { Debug.LogWarning($"No remote player {nickName} is in the room."); return null; }
            room.Players.Remove(p.ActorNumber);
            Call<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(p));
            return p;
        }
    }
}
