// Stand-in for UNET's UnityEngine.Networking.NetworkClient: a client of a server on this machine (another game's or
// this one's, over a loopback socket), with its own copies of the server's objects (a host's local client is linked
// in this process and shares the server's objects instead).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        static int s_NextHostId = 1;
        readonly Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection _connection;
        bool _connected;
        internal bool isLocal;
        internal readonly Dictionary<uint, NetworkIdentity> objects = new Dictionary<uint, NetworkIdentity>();

        public static bool active
        {
            get { return s_Clients.Count > 0; }
        }

        internal static List<NetworkClient> allClients
        {
            get { return s_Clients; }
        }

        public NetworkConnection connection
        {
            get { return _connection; }
        }

        public bool isConnected
        {
            get { return _connected && _connection != null && _connection.connected; }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            _handlers[msgType] = handler;
        }

        public void Connect(string serverIp, int serverPort)
        {
            _connection = new NetworkConnection { client = this, hostId = s_NextHostId++, connectionId = 1, address = serverIp };
            if (!s_Clients.Contains(this))
            {
                s_Clients.Add(this);
            }
            if (!NetworkTransport.Connect(_connection, serverIp, serverPort))
            {
                NetworkTransport.Fail(_connection, NetworkError.Timeout);
            }
        }

        internal void ConnectLocalServer()
        {
            isLocal = true;
            _connection = new NetworkConnection { client = this, hostId = -1, connectionId = 0, address = "localServer" };
            s_Clients.Add(this);
            NetworkTransport.Link(NetworkServer.Accept(true), _connection);
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (_connection == null)
            {
                Debug.LogError("NetworkClient.Send with no connection");
                return false;
            }
            return _connection.Send(msgType, msg);
        }

        public void Disconnect()
        {
            if (_connection != null)
            {
                _connection.Disconnect();
            }
        }

        public void Shutdown()
        {
            if (_connection != null)
            {
                NetworkTransport.Close(_connection, NetworkError.Ok);
            }
            _connected = false;
            s_Clients.Remove(this);
        }

        internal void DestroyObjects()
        {
            if (isLocal)
            {
                foreach (var identity in NetworkServer.objects.Values.ToList())
                {
                    if (identity != null)
                    {
                        Object.Destroy(identity.gameObject);
                    }
                }
                return;
            }
            foreach (var identity in objects.Values.ToList())
            {
                if (identity != null)
                {
                    Object.Destroy(identity.gameObject);
                }
            }
            objects.Clear();
        }

        internal void HandleMessage(NetworkMessage msg)
        {
            switch (msg.msgType)
            {
                case MsgType.Connect:
                    _connected = true;
                    break;
                case MsgType.Disconnect:
                    _connected = false;
                    break;
                case MsgType.ObjectSpawn:
                    OnSpawn(msg.reader);
                    return;
                case MsgType.ObjectDestroy:
                    OnDestroyMessage(msg.reader);
                    return;
                case MsgType.Owner:
                    OnOwner(msg.reader);
                    return;
                case MsgType.Rpc:
                    OnRpc(msg.reader);
                    return;
                case MsgType.UpdateVars:
                    var identity = Find(msg.reader.ReadPackedUInt32());
                    if (identity != null && !isLocal)
                    {
                        identity.ReadUpdate(msg.reader);
                    }
                    return;
            }
            NetworkMessageDelegate handler;
            if (_handlers.TryGetValue(msg.msgType, out handler))
            {
                handler(msg);
            }
            else if (msg.msgType != MsgType.Connect && msg.msgType != MsgType.Disconnect)
            {
                Debug.LogError("NetworkClient: unknown message ID " + msg.msgType);
            }
        }

        NetworkIdentity Find(uint id)
        {
            NetworkIdentity identity;
            var scene = isLocal ? NetworkServer.objects : objects;
            if (scene.TryGetValue(id, out identity) && identity != null)
            {
                return identity;
            }
            Debug.LogWarning("NetworkClient: no object with netId " + id);
            return null;
        }

        void OnSpawn(NetworkReader reader)
        {
            uint id = reader.ReadPackedUInt32();
            string path = reader.ReadString();
            Vector3 position = reader.ReadVector3();
            Quaternion rotation = reader.ReadQuaternion();
            bool owned = reader.ReadBoolean();
            short playerId = reader.ReadInt16();
            // A copy of the server's object when it is in this process, else of its prefab.
            NetworkIdentity original;
            var source = NetworkServer.objects.TryGetValue(id, out original) && original != null ? original.gameObject
                : string.IsNullOrEmpty(path) ? null : Resources.Load<GameObject>(path);
            if (source == null)
            {
                Debug.LogError("NetworkClient: cannot spawn netId " + id + ", no prefab at '" + path + "'");
                return;
            }
            var go = (GameObject)Object.Instantiate(source, position, rotation);
            var identity = go.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                identity = go.AddComponent<NetworkIdentity>();
            }
            identity.netId = new NetworkInstanceId(id);
            identity.client = this;
            identity.playerControllerId = playerId;
            objects[id] = identity;
            identity.ReadState(reader, true);
            identity.StartLocalClient(_connection, false);
            if (owned)
            {
                identity.StartLocalAuthority(playerId >= 0);
            }
        }

        void OnDestroyMessage(NetworkReader reader)
        {
            uint id = reader.ReadPackedUInt32();
            var identity = Find(id);
            objects.Remove(id);
            if (identity != null)
            {
                Object.Destroy(identity.gameObject);
            }
        }

        void OnOwner(NetworkReader reader)
        {
            var identity = Find(reader.ReadPackedUInt32());
            if (identity != null)
            {
                identity.playerControllerId = reader.ReadInt16();
                identity.StartLocalAuthority(true);
            }
        }

        void OnRpc(NetworkReader reader)
        {
            var identity = Find(reader.ReadPackedUInt32());
            if (identity == null)
            {
                return;
            }
            int index = (int)reader.ReadPackedUInt32();
            string method = reader.ReadString();
            identity.behaviours[index].InvokeFromReader(method, reader);
        }
    }
}
