// Stand-in for Mirror networking in host mode, in one process: one copy of every object, as on a host.
// [Command], [ClientRpc], [TargetRpc] and [Server] are plain attributes, so a call runs the body at once.
// SyncVar hooks are called once a frame for the fields that changed. A client on another machine joining
// is the transport's part: NetworkServer.ConnectRemoteClient opens its connection and adds its player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        /// <summary>
        /// This flag is never read in this stub, so any call runs. In Mirror, a command from a
        /// client that does not own the object is dropped unless the flag is false.
        /// </summary>
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute
    {
    }

    /// <summary>
    /// Here a target RPC runs in this process whatever connection is passed. Mirror sends it only
    /// to that connection's client.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute
    {
    }

    public enum TransportError
    {
        DnsResolve,
        Refused,
        Timeout,
        Congestion,
        InvalidReceive,
        InvalidSend,
        ConnectionClosed,
        Unexpected
    }

    public class NetworkConnection
    {
        public readonly int connectionId;
        public NetworkIdentity identity;

        public NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId) : base(connectionId)
        {
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] public uint netId;
        [NonSerialized] public bool isServer;
        [NonSerialized] public bool isClient;
        [NonSerialized] public bool isLocalPlayer;
        [NonSerialized] public NetworkConnectionToClient connectionToClient;

        [NonSerialized] NetworkBehaviour[] behaviours;

        internal NetworkBehaviour[] Behaviours => behaviours ??= GetComponentsInChildren<NetworkBehaviour>(true);

        public void AssignClientAuthority(NetworkConnectionToClient conn) => connectionToClient = conn;

        public void RemoveClientAuthority() => connectionToClient = null;

        private void OnDestroy() => NetworkServer.Unspawn(this);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkIdentity identity;
        [NonSerialized] internal Dictionary<FieldInfo, object> syncValues;

        public NetworkIdentity netIdentity => identity != null ? identity : identity = GetComponentInParent<NetworkIdentity>();
        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStopClient()
        {
        }

        IEnumerable<FieldInfo> HookedFields()
        {
            for (Type t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!string.IsNullOrEmpty(f.GetCustomAttribute<SyncVarAttribute>()?.hook)) yield return f;
                }
            }
        }

        internal void TakeSyncSnapshot() => syncValues = HookedFields().ToDictionary(f => f, f => f.GetValue(this));

        internal void CallChangedHooks()
        {
            if (destroyed || syncValues == null) return;
            foreach (FieldInfo f in syncValues.Keys.ToList())
            {
                object old = syncValues[f], now = f.GetValue(this);
                if (Equals(old, now)) continue;
                syncValues[f] = now;
                string hook = f.GetCustomAttribute<SyncVarAttribute>().hook;
                MethodInfo method = GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Engine.Run(() => method.Invoke(this, new[] { old, now }));
            }
        }
    }

    public class NetworkTransformUnreliable : NetworkBehaviour
    {
    }

    public static class NetworkClient
    {
        public static Action OnConnectedEvent;
        public static Action OnDisconnectedEvent;
        public static Action<TransportError, string> OnErrorEvent;
        static int failing;
        static string failingAddress;

        public static bool active { get; internal set; }

        internal static void Reset()
        {
            OnConnectedEvent = null;
            OnDisconnectedEvent = null;
            OnErrorEvent = null;
            active = false;
            failing = 0;
        }

        // Only a server in this process could answer; without one the attempt is refused on the next frame,
        // and the transport reports the disconnect on the frame after.
        internal static void Connect(string address)
        {
            if (active)
            {
                Debug.LogWarning("Client already started.");
                return;
            }
            active = true;
            failing = 1;
            failingAddress = address;
        }

        internal static void EarlyUpdate()
        {
            if (failing == 1)
            {
                failing = 2;
                OnErrorEvent?.Invoke(TransportError.Refused, $"Connection to {failingAddress} refused");
            }
            else if (failing == 2)
            {
                failing = 0;
                active = false;
                OnDisconnectedEvent?.Invoke();
            }
        }
    }

    public static class NetworkServer
    {
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint nextNetId = 1;
        static int nextConnectionId = 1;

        public static bool active { get; internal set; }
        public static NetworkConnectionToClient localConnection { get; private set; }

        internal static void Reset()
        {
            connections.Clear();
            spawned.Clear();
            nextNetId = 1;
            nextConnectionId = 1;
            active = false;
            localConnection = null;
            NetworkClient.Reset();
            NetworkManager.singleton = null;
            NetworkManager.startPositions.Clear();
            NetworkManager.startPositionIndex = 0;
        }

        internal static void Listen()
        {
            active = true;
            localConnection = new NetworkConnectionToClient(0);
            connections[0] = localConnection;
        }

        internal static void SpawnObjects()
        {
            foreach (NetworkIdentity identity in Engine.SceneIdentities().Where(i => i.netId == 0))
            {
                Spawn(identity.gameObject);
            }
        }

        // A client on another machine connects: the transport opens its connection and its player is added.
        public static NetworkConnectionToClient ConnectRemoteClient()
        {
            if (!active)
            {
                Debug.Log("No server is running here: there is nothing to join.");
                return null;
            }
            var conn = new NetworkConnectionToClient(nextConnectionId++);
            connections[conn.connectionId] = conn;
            NetworkManager.singleton.OnServerAddPlayer(conn);
            return conn;
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null) return false;
            conn.identity = identity;
            identity.isLocalPlayer = conn == localConnection;
            Spawn(player, conn);
            return true;
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (!active)
            {
                Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            if (identity == null)
            {
                Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}");
                return;
            }
            if (identity.netId != 0) return;
            identity.netId = nextNetId++;
            identity.isServer = true;
            identity.isClient = NetworkClient.active;
            identity.connectionToClient = ownerConnection;
            spawned[identity.netId] = identity;
            NetworkBehaviour[] behaviours = identity.Behaviours;
            foreach (NetworkBehaviour b in behaviours) b.TakeSyncSnapshot();
            obj.SetActive(true);
            foreach (NetworkBehaviour b in behaviours) Engine.Run(b.OnStartServer);
            if (!identity.isClient) return;
            foreach (NetworkBehaviour b in behaviours) Engine.Run(b.OnStartClient);
            if (ownerConnection != null && ownerConnection == localConnection)
            {
                foreach (NetworkBehaviour b in behaviours) Engine.Run(b.OnStartAuthority);
            }
            if (identity.isLocalPlayer)
            {
                foreach (NetworkBehaviour b in behaviours) Engine.Run(b.OnStartLocalPlayer);
            }
        }

        internal static void Unspawn(NetworkIdentity identity)
        {
            if (!spawned.Remove(identity.netId)) return;
            foreach (NetworkBehaviour b in identity.Behaviours) Engine.Run(b.OnStopServer);
            foreach (NetworkBehaviour b in identity.Behaviours) Engine.Run(b.OnStopClient);
        }

        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null) Unspawn(identity);
            UnityEngine.Object.Destroy(obj);
        }

        internal static void EarlyUpdate()
        {
            NetworkClient.EarlyUpdate();
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (identity.destroyed) continue;
                foreach (NetworkBehaviour b in identity.Behaviours) b.CallChangedHooks();
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static readonly List<Transform> startPositions = new List<Transform>();
        internal static int startPositionIndex;

        public string networkAddress = "localhost";
        public GameObject playerPrefab;

        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

        public virtual void Awake() => singleton = this;

        public void StartHost()
        {
            if (NetworkServer.active)
            {
                Debug.LogWarning("Server already started.");
                return;
            }
            NetworkServer.Listen();
            NetworkClient.active = true;
            NetworkServer.SpawnObjects();
            NetworkClient.OnConnectedEvent?.Invoke();
            OnServerAddPlayer(NetworkServer.localConnection);
        }

        public void StartClient() => NetworkClient.Connect(networkAddress);

        public Transform GetStartPosition()
        {
            if (startPositions.Count == 0) return null;
            // This stub always picks start positions round-robin. Mirror's NetworkManager picks a
            // random one unless its spawn method is set to round robin.
            return startPositions[startPositionIndex++ % startPositions.Count];
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            Transform start = GetStartPosition();
            GameObject player = start != null
                ? Instantiate(playerPrefab, start.position, start.rotation)
                : Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }
    }
}
