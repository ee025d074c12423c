// Stand-in for UNET's UnityEngine.Networking.ClientScene: readiness, players and objects of the clients.
namespace UnityEngine.Networking
{
    public static class ClientScene
    {
        public static bool Ready(NetworkConnection conn)
        {
            if (conn == null || !conn.connected)
            {
                Debug.LogError("ClientScene.Ready: no connection");
                return false;
            }
            conn.isReady = true;
            return conn.SendWriter(MsgType.Ready, new NetworkWriter());
        }

        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            if (readyConn == null || !readyConn.connected)
            {
                Debug.LogError("ClientScene.AddPlayer: no connection");
                return false;
            }
            if (!readyConn.isReady)
            {
                Ready(readyConn);
            }
            var extra = new NetworkWriter();
            if (extraMessage != null)
            {
                extraMessage.Serialize(extra);
            }
            var writer = new NetworkWriter();
            writer.Write(playerControllerId);
            writer.WriteBytesFull(extra.ToArray());
            return readyConn.SendWriter(MsgType.AddPlayer, writer);
        }

        public static void DestroyAllClientObjects()
        {
            foreach (var client in NetworkClient.allClients)
            {
                client.DestroyObjects();
            }
        }
    }
}
