// Stand-in for PUN's networked-object layer: PhotonView (view ids, ownership, RPCs dispatched by name to the [PunRPC]
// methods on its GameObject), MonoBehaviourPun, MonoBehaviourPunCallbacks, the observation types and the
// synchronising components (plain components here: there is no remote client to synchronise with).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.StandIn;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    // No stream is built: there is no remote client to observe.
    public class PhotonStream
    {
        readonly Queue<object> data = new Queue<object>();
        /// <summary>
        /// IsWriting has no setter, so it is always false here, while in PUN it is true on the side
        /// that writes the stream.
        /// </summary>
        public bool IsWriting { get; }
        public void SendNext(object obj) => data.Enqueue(obj);
        public object ReceiveNext() => data.Dequeue();
    }

    /// <summary>
    /// Carries only the view: PUN's PhotonMessageInfo also gives the Sender and the server send
    /// time, which this one lacks.
    /// </summary>
    public struct PhotonMessageInfo
    {
        public readonly PhotonView photonView;
        internal PhotonMessageInfo(PhotonView view) { photonView = view; }
    }

    public class PhotonView : MonoBehaviour
    {
        int viewId;
        internal int ownerActorNr;
        internal bool instantiated;

        public int ViewID
        {
            get => viewId;
            set
            {
                PhotonNetwork.Unregister(this);
                viewId = value;
                ownerActorNr = value / 1000;
                if (value != 0 && !gameObject.isAsset) PhotonNetwork.views[value] = this;
            }
        }
        public int OwnerActorNr => ownerActorNr;
        public Player Owner => PhotonNetwork.PlayerOf(ownerActorNr);
        public bool IsMine => ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber || ownerActorNr == 0 && PhotonNetwork.IsMasterClient;

        internal void Setup(int id, int actor)
        {
            ViewID = id;
            ownerActorNr = actor;
            instantiated = true;
        }

        // A view in a scene that nobody instantiated gets a scene view id (owned by the room, so the master's).
        void Awake()
        {
            if (viewId == 0) { ViewID = PhotonNetwork.NextFreeId(1); ownerActorNr = 0; }
            else if (Find(viewId) == null) PhotonNetwork.views[viewId] = this;
        }

        void OnDestroy() => PhotonNetwork.Unregister(this);

        public static PhotonView Find(int viewID) => PhotonNetwork.views.TryGetValue(viewID, out var v) && v != null ? v : null;

        public void TransferOwnership(Player newOwner) => ownerActorNr = newOwner?.ActorNumber ?? 0;

        // ---------- RPCs ----------
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!CanSend(methodName)) return;
            // Others and OthersBuffered have no case, so nothing runs for them. The buffered
            // targets are not kept for players who join later, unlike PUN, which buffers them in
            // the room.
            switch (target)
            {
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    Execute(methodName, parameters);
                    break;
                case RpcTarget.MasterClient:
                    if (PhotonNetwork.IsMasterClient) Execute(methodName, parameters);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    // Through the server it comes back on the next frame; offline there is no server.
                    if (PhotonNetwork.OfflineMode) Execute(methodName, parameters);
                    else PhotonNetwork.InRoomAnswer(PhotonNetwork.CurrentRoom, () => { if (this != null) Execute(methodName, parameters); });
                    break;
            }
        }

        /// <summary>
        /// A call aimed at any player other than the local one is dropped, where PUN would send it
        /// to that player's client.
        /// </summary>
        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (CanSend(methodName) && targetPlayer != null && targetPlayer.IsLocal) Execute(methodName, parameters);
        }

        static bool CanSend(string methodName)
        {
            if (PhotonNetwork.InRoom) return true;
            Debug.LogWarning($"RPC \"{methodName}\" was not sent: RPCs can only be sent in rooms.");
            return false;
        }

        void Execute(string methodName, object[] args)
        {
            args = args ?? new object[0];
            var info = new PhotonMessageInfo(this);
            bool named = false, called = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
                foreach (var m in RpcMethods(mb.GetType(), methodName))
                {
                    named = true;
                    var call = Bind(m, args, info);
                    if (call == null) continue;
                    called = true;
                    Messages.Invoke(mb, m, call);
                    break;
                }
            if (called) return;
            string types = string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"));
            if (!named)
                Debug.LogError($"RPC method '{methodName}({types})' not found on object with PhotonView {viewId}. Implement as non-static. Apply [PunRPC]. Components on children are not found.");
            else
                Debug.LogError($"PhotonView with ID {viewId} has no matching method \"{methodName}\" that takes {args.Length} argument(s): {types}");
        }

        static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] RpcMethods(Type type, string name)
        {
            if (rpcMethods.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && Attribute.IsDefined(m, typeof(PunRPC)) && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add(m);
            return rpcMethods[(type, name)] = list.ToArray();
        }

        /// <summary>The call's arguments when they fit the parameters (optional ones filled, a trailing PhotonMessageInfo added), else null.</summary>
        static object[] Bind(MethodInfo m, object[] args, PhotonMessageInfo info)
        {
            var ps = m.GetParameters();
            int n = ps.Length;
            bool withInfo = n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
            if (withInfo) n--;
            if (args.Length > n) return null;
            var call = new object[ps.Length];
            for (int i = 0; i < n; i++)
            {
                if (i >= args.Length)
                {
                    if (!ps[i].HasDefaultValue) return null;
                    call[i] = Type.Missing;
                    continue;
                }
                Type p = ps[i].ParameterType;
                object a = args[i];
                if (a == null ? p.IsValueType && Nullable.GetUnderlyingType(p) == null : !p.IsInstanceOfType(a) && !(p.IsEnum && Enum.GetUnderlyingType(p) == a.GetType()))
                    return null;
                call[i] = a != null && p.IsEnum && !p.IsInstanceOfType(a) ? Enum.ToObject(p, a) : a;
            }
            if (withInfo) call[n] = info;
            return call;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponentInParent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }

    public static class PunExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
    }

    /// <summary>
    /// Both are empty here. PUN's versions implement IPunObservable and expose their
    /// synchronisation settings as fields, while these have no fields and do nothing.
    /// </summary>
    public class PhotonRigidbodyView : MonoBehaviour { }
    public class PhotonTransformView : MonoBehaviour { }
}
