// Stand-in for UNET's UnityEngine.Networking.NetworkConnection (one end of a link: a loopback socket to a peer, or
// the in-process link between a host and its own local client) and PlayerController.
using System.Collections.Generic;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        public NetworkError lastError;
        internal NetworkConnection peer;
        internal Socket socket;
        internal long sent;
        internal long received;
        internal NetworkClient client;
        internal bool connected;
        internal float lastLatency;
        readonly List<PlayerController> _playerControllers = new List<PlayerController>();

        // The host's own ends (hostId -1) never count as connected, as the game's host checks rely on.
        public bool isConnected
        {
            get { return connected && hostId != -1; }
        }

        public List<PlayerController> playerControllers
        {
            get { return _playerControllers; }
        }

        internal Dictionary<uint, NetworkIdentity> scene
        {
            get { return client == null || client.isLocal ? NetworkServer.objects : client.objects; }
        }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            return SendWriter(msgType, writer);
        }

        internal bool SendWriter(short msgType, NetworkWriter writer)
        {
            if (!connected || (peer == null && socket == null))
            {
                Debug.LogError("NetworkConnection.Send: connection " + connectionId + " is not connected");
                return false;
            }
            NetworkTransport.Send(this, msgType, writer.ToArray());
            return true;
        }

        public void Disconnect()
        {
            NetworkTransport.Close(this, NetworkError.Ok);
        }
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public GameObject gameObject;

        public PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            this.playerControllerId = playerControllerId;
        }
    }
}
