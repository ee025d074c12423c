// Stand-in for UNET's UnityEngine.Networking.NetworkIdentity: an object's network id, its roles on this
// peer, and the spawn, state and transform messages that keep its copies alike.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour
    {
        bool _isServer;
        Vector3 _sentPosition;
        Quaternion _sentRotation;
        internal NetworkClient client;

        public NetworkInstanceId netId { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public short playerControllerId { get; internal set; } = -1;
        public NetworkConnection connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer { get; internal set; }

        public bool isServer
        {
            get { return _isServer && NetworkServer.active; }
        }

        NetworkBehaviour[] _behaviours;

        internal NetworkBehaviour[] behaviours
        {
            get { return _behaviours ?? (_behaviours = GetComponents<NetworkBehaviour>()); }
        }

        internal void StartServer(NetworkConnection owner)
        {
            _isServer = true;
            connectionToClient = owner;
            hasAuthority = owner == null || owner == NetworkServer.localConnection;
            _sentPosition = transform.position;
            _sentRotation = transform.rotation;
            foreach (var b in behaviours)
            {
                b.OnStartServer();
            }
        }

        void Awake()
        {
            _isServer = false;
            _behaviours = null;
            client = null;
            netId = new NetworkInstanceId(0);
            isClient = false;
            isLocalPlayer = false;
            hasAuthority = false;
            playerControllerId = -1;
            connectionToClient = null;
            connectionToServer = null;
        }

        internal void StopServer()
        {
            _isServer = false;
            isClient = false;
            netId = new NetworkInstanceId(0);
        }

        internal void StartLocalClient(NetworkConnection toServer, bool owned)
        {
            if (!isClient)
            {
                isClient = true;
                connectionToServer = toServer;
                foreach (var b in behaviours)
                {
                    b.OnStartClient();
                }
            }
            if (owned)
            {
                StartLocalAuthority(playerControllerId >= 0);
            }
        }

        internal void StartLocalAuthority(bool isPlayer)
        {
            hasAuthority = true;
            isLocalPlayer = isPlayer;
            foreach (var b in behaviours)
            {
                b.OnStartAuthority();
            }
            if (isPlayer)
            {
                foreach (var b in behaviours)
                {
                    b.OnStartLocalPlayer();
                }
            }
        }

        internal void WriteState(NetworkWriter writer, bool initialState)
        {
            foreach (var b in behaviours)
            {
                var part = new NetworkWriter();
                b.OnSerialize(part, initialState);
                writer.WriteBytesFull(part.ToArray());
            }
        }

        internal void ReadState(NetworkReader reader, bool initialState)
        {
            foreach (var b in behaviours)
            {
                var part = new NetworkReader(reader.ReadBytesAndSize());
                part.objects = reader.objects;
                b.OnDeserialize(part, initialState);
            }
        }

        internal void ReadUpdate(NetworkReader reader)
        {
            transform.position = reader.ReadVector3();
            transform.rotation = reader.ReadQuaternion();
            if (!isServer)
            {
                _sentPosition = transform.position;
                _sentRotation = transform.rotation;
            }
            if (reader.ReadBoolean())
            {
                ReadState(reader, false);
            }
        }

        void LateUpdate()
        {
            if (netId.Value == 0)
            {
                return;
            }
            var targets = new List<NetworkConnection>();
            if (isServer)
            {
                foreach (var conn in NetworkServer.connections)
                {
                    if (conn.isReady && conn.connected && conn != NetworkServer.localConnection && conn != connectionToClient)
                    {
                        targets.Add(conn);
                    }
                }
            }
            else if (hasAuthority && client != null && client.isConnected)
            {
                targets.Add(client.connection);
            }
            bool dirty = false;
            foreach (var b in behaviours)
            {
                dirty |= b.syncVarDirtyBitsValue != 0;
            }
            bool moved = transform.position != _sentPosition || transform.rotation != _sentRotation;
            if (targets.Count > 0 && (dirty || moved))
            {
                var writer = new NetworkWriter();
                writer.WritePackedUInt32(netId.Value);
                writer.Write(transform.position);
                writer.Write(transform.rotation);
                writer.Write(dirty && isServer);
                if (dirty && isServer)
                {
                    WriteState(writer, false);
                }
                foreach (var conn in targets)
                {
                    conn.SendWriter(MsgType.UpdateVars, writer);
                }
            }
            if (dirty && isServer)
            {
                foreach (var b in behaviours)
                {
                    b.ClearAllDirtyBits();
                }
            }
            _sentPosition = transform.position;
            _sentRotation = transform.rotation;
        }

        void OnDestroy()
        {
            if (_isServer)
            {
                NetworkServer.Unspawn(this);
            }
            if (client != null)
            {
                client.objects.Remove(netId.Value);
            }
        }
    }
}
