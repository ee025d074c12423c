// Stand-in for UNET's UnityEngine.Networking.NetworkManager: starts and stops the server and the client and
// turns their connection events into the On* virtuals.
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public string onlineScene = "";
        public NetworkClient client;
        public NetworkMatch matchMaker;

        void Awake()
        {
            if (singleton != null && singleton != this)
            {
                enabled = false;
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public void StartMatchMaker()
        {
            if (matchMaker == null)
            {
                matchMaker = gameObject.AddComponent<NetworkMatch>();
            }
        }

        public bool StartServer()
        {
            if (!NetworkServer.Listen(networkPort))
            {
                return false;
            }
            networkPort = NetworkServer.listenPort;
            NetworkServer.RegisterHandler(MsgType.Connect, msg => OnServerConnect(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, msg => OnServerDisconnect(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, msg => OnServerReady(msg.conn));
            NetworkServer.RegisterHandler(MsgType.AddPlayer, msg =>
            {
                short playerControllerId = msg.reader.ReadInt16();
                var extra = new NetworkReader(msg.reader.ReadBytesAndSize() ?? new byte[0]);
                extra.objects = NetworkServer.objects;
                OnServerAddPlayer(msg.conn, playerControllerId, extra);
            });
            if (!string.IsNullOrEmpty(onlineScene) && SceneManager.GetActiveScene().name != onlineScene)
            {
                SceneManager.LoadScene(onlineScene);
            }
            return true;
        }

        public NetworkClient StartClient()
        {
            client = new NetworkClient();
            RegisterClientMessages(client);
            client.Connect(networkAddress, networkPort);
            return client;
        }

        public NetworkClient StartClient(MatchInfo info)
        {
            networkAddress = info.address;
            networkPort = info.port;
            return StartClient();
        }

        public virtual NetworkClient StartHost()
        {
            if (!StartServer())
            {
                return null;
            }
            client = new NetworkClient();
            RegisterClientMessages(client);
            client.ConnectLocalServer();
            return client;
        }

        void RegisterClientMessages(NetworkClient c)
        {
            c.RegisterHandler(MsgType.Connect, msg => OnClientConnect(msg.conn));
            c.RegisterHandler(MsgType.Disconnect, msg => OnClientDisconnect(msg.conn));
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            if (client != null)
            {
                client.Shutdown();
                client.DestroyObjects();
                client = null;
            }
        }

        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success)
            {
                StartClient(matchInfo);
            }
            else
            {
                Debug.LogError("Join match failed: " + extendedInfo);
            }
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
            Debug.LogError("OnServerAddPlayer: this NetworkManager has no player to add");
        }

        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
        {
            if (player.gameObject != null)
            {
                NetworkServer.Destroy(player.gameObject);
            }
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            if (conn.lastError != NetworkError.Ok)
            {
                Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
            }
            StopClient();
        }
    }
}
