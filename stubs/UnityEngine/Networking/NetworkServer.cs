// Stand-in for UNET's UnityEngine.Networking.NetworkServer: the one server of this process, listening on a loopback
// port of this machine (NetworkTransport) for the clients of every game here; the host's local client is linked in.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        static bool s_Active;
        static int s_ListenPort;
        static int s_NextConnectionId = 1;
        static uint s_NextNetId = 1;
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly Dictionary<uint, NetworkIdentity> objects = new Dictionary<uint, NetworkIdentity>();
        internal static NetworkConnection localConnection;

        public static bool active
        {
            get { return s_Active; }
        }

        internal static int listenPort
        {
            get { return s_ListenPort; }
        }

        public static ReadOnlyCollection<NetworkConnection> connections
        {
            get { return s_Connections.AsReadOnly(); }
        }

        public static bool Listen(int serverPort)
        {
            if (s_Active)
            {
                Debug.LogError("NetworkServer.Listen: the server already listens on port " + s_ListenPort);
                return false;
            }
            NetworkTransport.Init();
            s_ListenPort = NetworkTransport.Listen(serverPort);
            if (s_ListenPort < 0)
            {
                return false;
            }
            s_Active = true;
            if (!s_Handlers.ContainsKey(MsgType.Ready))
            {
                s_Handlers[MsgType.Ready] = msg => SetClientReady(msg.conn);
            }
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            s_Handlers[msgType] = handler;
        }

        internal static NetworkConnection Accept(bool local)
        {
            var conn = new NetworkConnection();
            conn.hostId = local ? -1 : 0;
            conn.connectionId = local ? 0 : s_NextConnectionId++;
            conn.address = local ? "localClient" : "127.0.0.1";
            s_Connections.Add(conn);
            if (local)
            {
                localConnection = conn;
            }
            return conn;
        }

        internal static void HandleMessage(NetworkMessage msg)
        {
            if (msg.msgType == MsgType.Disconnect)
            {
                s_Connections.Remove(msg.conn);
                if (localConnection == msg.conn)
                {
                    localConnection = null;
                }
            }
            if (msg.msgType == MsgType.Command)
            {
                HandleCommand(msg);
                return;
            }
            if (msg.msgType == MsgType.UpdateVars)
            {
                var identity = FindOwned(msg);
                if (identity != null)
                {
                    identity.ReadUpdate(msg.reader);
                }
                return;
            }
            NetworkMessageDelegate handler;
            if (s_Handlers.TryGetValue(msg.msgType, out handler))
            {
                handler(msg);
            }
            else if (msg.msgType != MsgType.Connect && msg.msgType != MsgType.Disconnect)
            {
                Debug.LogError("NetworkServer: unknown message ID " + msg.msgType + " from connection " + msg.conn.connectionId);
            }
        }

        static NetworkIdentity FindOwned(NetworkMessage msg)
        {
            uint id = msg.reader.ReadPackedUInt32();
            NetworkIdentity identity;
            if (!objects.TryGetValue(id, out identity) || identity == null)
            {
                Debug.LogWarning("NetworkServer: no object with netId " + id);
                return null;
            }
            if (identity.connectionToClient != msg.conn)
            {
                Debug.LogWarning("NetworkServer: connection " + msg.conn.connectionId + " has no authority over " + identity.name);
                return null;
            }
            return identity;
        }

        static void HandleCommand(NetworkMessage msg)
        {
            var identity = FindOwned(msg);
            if (identity == null)
            {
                return;
            }
            int index = (int)msg.reader.ReadPackedUInt32();
            string method = msg.reader.ReadString();
            identity.behaviours[index].InvokeFromReader(method, msg.reader);
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool result = true;
            foreach (var conn in s_Connections.Where(c => c.connected).ToList())
            {
                result &= conn.Send(msgType, msg);
            }
            return result;
        }

        internal static void SendToReady(short msgType, NetworkWriter writer)
        {
            foreach (var conn in s_Connections.ToList())
            {
                if (conn.isReady && conn.connected)
                {
                    conn.SendWriter(msgType, writer);
                }
            }
        }

        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady)
            {
                return;
            }
            conn.isReady = true;
            foreach (var identity in objects.Values.ToList())
            {
                if (identity != null)
                {
                    ShowTo(conn, identity);
                }
            }
        }

        public static bool Spawn(GameObject obj)
        {
            return SpawnObject(obj, null);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            return SpawnObject(obj, conn);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                identity = player.AddComponent<NetworkIdentity>();
            }
            if (conn.playerControllers.Any(p => p.playerControllerId == playerControllerId))
            {
                Debug.LogError("AddPlayerForConnection: connection " + conn.connectionId + " already has player " + playerControllerId);
                return false;
            }
            conn.playerControllers.Add(new PlayerController(player, playerControllerId));
            identity.playerControllerId = playerControllerId;
            if (identity.netId.Value == 0)
            {
                return SpawnObject(player, conn);
            }
            identity.connectionToClient = conn;
            if (conn == localConnection)
            {
                identity.StartLocalAuthority(true);
            }
            else
            {
                var writer = new NetworkWriter();
                writer.WritePackedUInt32(identity.netId.Value);
                writer.Write(playerControllerId);
                conn.SendWriter(MsgType.Owner, writer);
            }
            return true;
        }

        static bool SpawnObject(GameObject obj, NetworkConnection owner)
        {
            if (!s_Active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return false;
            }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                identity = obj.AddComponent<NetworkIdentity>();
            }
            if (identity.netId.Value != 0)
            {
                return true;
            }
            identity.netId = new NetworkInstanceId(s_NextNetId++);
            objects[identity.netId.Value] = identity;
            identity.StartServer(owner);
            foreach (var conn in s_Connections.ToList())
            {
                if (conn.isReady && conn.connected)
                {
                    ShowTo(conn, identity);
                }
            }
            return true;
        }

        static void ShowTo(NetworkConnection conn, NetworkIdentity identity)
        {
            bool owned = identity.connectionToClient == conn;
            if (conn == localConnection)
            {
                identity.StartLocalClient(conn.peer, owned);
                return;
            }
            var writer = new NetworkWriter();
            writer.WritePackedUInt32(identity.netId.Value);
            writer.Write(identity.gameObject.prefabPath);
            writer.Write(identity.transform.position);
            writer.Write(identity.transform.rotation);
            writer.Write(owned);
            writer.Write(owned ? identity.playerControllerId : (short)-1);
            identity.WriteState(writer, true);
            conn.SendWriter(MsgType.ObjectSpawn, writer);
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                Unspawn(identity);
            }
            Object.Destroy(obj);
        }

        internal static void Unspawn(NetworkIdentity identity)
        {
            uint id = identity.netId.Value;
            if (id == 0 || !objects.Remove(id))
            {
                return;
            }
            var writer = new NetworkWriter();
            writer.WritePackedUInt32(id);
            foreach (var conn in s_Connections.ToList())
            {
                if (conn.isReady && conn.connected && conn != localConnection)
                {
                    conn.SendWriter(MsgType.ObjectDestroy, writer);
                }
            }
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (var player in conn.playerControllers.ToList())
            {
                Destroy(player.gameObject);
            }
            conn.playerControllers.Clear();
            foreach (var identity in objects.Values.ToList())
            {
                if (identity != null && identity.connectionToClient == conn)
                {
                    Destroy(identity.gameObject);
                }
            }
        }

        public static void DisconnectAll()
        {
            foreach (var conn in s_Connections.ToList())
            {
                conn.Disconnect();
            }
        }

        public static void Shutdown()
        {
            if (!s_Active)
            {
                return;
            }
            foreach (var conn in s_Connections.ToList())
            {
                NetworkTransport.Close(conn, NetworkError.Timeout);
            }
            s_Connections.Clear();
            localConnection = null;
            NetworkTransport.StopListening();
            foreach (var identity in objects.Values)
            {
                if (identity != null)
                {
                    identity.StopServer();
                }
            }
            objects.Clear();
            s_Handlers.Clear();
            s_Active = false;
        }
    }
}
