// Stand-in for UNET's UnityEngine.Networking.NetworkTransport: every peer lives in this process; a message's
// bytes are queued and handed to the far end of the link on the next frame, in the order they were sent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        struct Delivery
        {
            public NetworkConnection to;
            public short msgType;
            public byte[] data;
            public float sentAt;
        }

        static readonly Queue<Delivery> s_Queue = new Queue<Delivery>();
        static TransportPump s_Pump;
        static bool s_Closing;

        public static void Init()
        {
            EnsurePump();
        }

        public static void Shutdown()
        {
            s_Closing = true;
            try
            {
                NetworkServer.Shutdown();
                foreach (var client in new List<NetworkClient>(NetworkClient.allClients))
                {
                    client.Shutdown();
                }
                Match.NetworkMatch.matches.Clear();
                s_Queue.Clear();
            }
            finally
            {
                s_Closing = false;
            }
        }

        public static int GetCurrentRtt(int hostId, int connectionId, out byte error)
        {
            var conn = FindConnection(hostId, connectionId);
            if (conn == null || !conn.connected)
            {
                error = (byte)NetworkError.WrongConnection;
                return 0;
            }
            error = (byte)NetworkError.Ok;
            return (int)Math.Round((conn.lastLatency + conn.peer.lastLatency) * 1000f);
        }

        static NetworkConnection FindConnection(int hostId, int connectionId)
        {
            foreach (var conn in NetworkServer.connections)
            {
                if (conn.hostId == hostId && conn.connectionId == connectionId)
                {
                    return conn;
                }
            }
            foreach (var client in NetworkClient.allClients)
            {
                var conn = client.connection;
                if (conn != null && conn.hostId == hostId && conn.connectionId == connectionId)
                {
                    return conn;
                }
            }
            return null;
        }

        internal static void Post(NetworkConnection to, short msgType, byte[] data)
        {
            if (s_Closing)
            {
                return;
            }
            EnsurePump();
            s_Queue.Enqueue(new Delivery { to = to, msgType = msgType, data = data, sentAt = Time.time });
        }

        internal static void Link(NetworkConnection a, NetworkConnection b)
        {
            a.peer = b;
            b.peer = a;
            a.connected = true;
            b.connected = true;
            Post(a, MsgType.Connect, new byte[0]);
            Post(b, MsgType.Connect, new byte[0]);
        }

        internal static void Close(NetworkConnection end, NetworkError error)
        {
            if (!end.connected)
            {
                return;
            }
            end.connected = false;
            Post(end, MsgType.Disconnect, new byte[0]);
            if (end.peer != null && end.peer.connected)
            {
                end.peer.connected = false;
                end.peer.lastError = error;
                Post(end.peer, MsgType.Disconnect, new byte[0]);
            }
        }

        internal static void Fail(NetworkConnection end, NetworkError error)
        {
            end.lastError = error;
            Post(end, MsgType.Disconnect, new byte[0]);
        }

        static void EnsurePump()
        {
            if (s_Pump == null)
            {
                var go = new GameObject("NetworkTransport");
                Object.DontDestroyOnLoad(go);
                s_Pump = go.AddComponent<TransportPump>();
            }
        }

        internal static void Deliver()
        {
            int count = s_Queue.Count;
            for (int i = 0; i < count && s_Queue.Count > 0; i++)
            {
                var d = s_Queue.Dequeue();
                if (!d.to.connected && d.msgType != MsgType.Disconnect)
                {
                    continue;
                }
                d.to.lastLatency = Time.time - d.sentAt;
                var msg = new NetworkMessage { msgType = d.msgType, conn = d.to, reader = new NetworkReader(d.data) };
                msg.reader.objects = d.to.scene;
                try
                {
                    if (d.to.client != null)
                    {
                        d.to.client.HandleMessage(msg);
                    }
                    else
                    {
                        NetworkServer.HandleMessage(msg);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Network message " + d.msgType + " failed: " + e);
                }
            }
        }
    }

    internal class TransportPump : MonoBehaviour
    {
        void Update()
        {
            NetworkTransport.Deliver();
        }

        void OnDestroy()
        {
            NetworkTransport.Shutdown();
        }
    }
}
