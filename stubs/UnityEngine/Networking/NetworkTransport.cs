// Stand-in for UNET's UnityEngine.Networking.NetworkTransport: carries a message's bytes between the peers on this
// machine. A server listens on a TCP port of the loopback address; a client, in another game or in this one, connects
// to it (only this machine's addresses: localhost, 127.0.0.1, ::1). Each message is a frame (length, type, send time,
// bytes); a thread per connection reads the frames off the socket as they come, and the loop hands them on in order
// on its next frame, so a game handles them only while its loop runs. A host's own local client is linked in this
// process: its messages are queued and handed to the far end on the next frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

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
            public long sentTicks;
            public bool remote;
        }

        static readonly ConcurrentQueue<Delivery> s_Queue = new ConcurrentQueue<Delivery>();
        static TransportPump s_Pump;
        static TcpListener s_Listener;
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
                Match.NetworkMatch.DropAll();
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
            return (int)Math.Round((conn.lastLatency + (conn.peer ?? conn).lastLatency) * 1000f);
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

        // Listens on the loopback address; returns the port (the one given, or the system's pick for 0), or -1.
        internal static int Listen(int port)
        {
            try
            {
                s_Listener = new TcpListener(IPAddress.Loopback, port);
                s_Listener.Start();
                return ((IPEndPoint)s_Listener.LocalEndpoint).Port;
            }
            catch (SocketException e)
            {
                s_Listener = null;
                Debug.LogError("NetworkTransport: cannot listen on port " + port + ": " + e.Message);
                return -1;
            }
        }

        internal static void StopListening()
        {
            if (s_Listener != null)
            {
                s_Listener.Stop();
                s_Listener = null;
            }
        }

        internal static bool Connect(NetworkConnection conn, string address, int port)
        {
            if (address != "localhost" && address != "127.0.0.1" && address != "::1")
            {
                return false;
            }
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(IPAddress.Loopback, port);
            }
            catch (SocketException)
            {
                socket.Dispose();
                return false;
            }
            Open(conn, socket);
            return true;
        }

        static void Open(NetworkConnection conn, Socket socket)
        {
            socket.NoDelay = true;
            conn.socket = socket;
            conn.connected = true;
            Post(conn, MsgType.Connect, new byte[0]);
            new Thread(() => Read(conn, socket)) { IsBackground = true }.Start();
        }

        // The connection's thread: queues the frames as they come. A socket closed without the far end's Disconnect
        // frame (which carries its error) is a timeout.
        static void Read(NetworkConnection conn, Socket socket)
        {
            var error = NetworkError.Timeout;
            try
            {
                while (ReadFrame(conn, socket, ref error))
                {
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            socket.Dispose();
            s_Queue.Enqueue(new Delivery { to = conn, msgType = MsgType.Disconnect, data = new[] { (byte)error }, sentTicks = DateTime.UtcNow.Ticks, remote = true });
        }

        static bool ReadFrame(NetworkConnection conn, Socket socket, ref NetworkError error)
        {
            var head = new byte[14];
            if (!Fill(socket, head))
            {
                return false;
            }
            var data = new byte[BitConverter.ToInt32(head, 0)];
            short msgType = BitConverter.ToInt16(head, 4);
            if (!Fill(socket, data))
            {
                return false;
            }
            if (msgType == MsgType.Disconnect)
            {
                error = (NetworkError)data[0];
                return false;
            }
            s_Queue.Enqueue(new Delivery { to = conn, msgType = msgType, data = data, sentTicks = BitConverter.ToInt64(head, 6), remote = true });
            Interlocked.Increment(ref conn.received);
            return true;
        }

        // When both ends of a socket are in this process, wait (a moment at most) until the far end's thread has queued
        // the frames sent, so that they are handed on in the next frame, as on the local link.
        static void Settle()
        {
            var clock = Stopwatch.StartNew();
            foreach (var conn in NetworkServer.connections.Concat(NetworkClient.allClients.Select(c => c.connection)).ToList())
            {
                while (conn != null && conn.socket != null && conn.peer != null && conn.connected && Interlocked.Read(ref conn.peer.received) < conn.sent && clock.ElapsedMilliseconds < 100)
                {
                    Thread.Yield();
                }
            }
        }

        static bool Fill(Socket socket, byte[] buffer)
        {
            for (int n = 0, got; n < buffer.Length; n += got)
            {
                if ((got = socket.Receive(buffer, n, buffer.Length - n, SocketFlags.None)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        internal static void Send(NetworkConnection from, short msgType, byte[] data)
        {
            if (from.socket == null)
            {
                Post(from.peer, msgType, data);
                return;
            }
            var frame = new byte[14 + data.Length];
            BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
            BitConverter.GetBytes(msgType).CopyTo(frame, 4);
            BitConverter.GetBytes(DateTime.UtcNow.Ticks).CopyTo(frame, 6);
            data.CopyTo(frame, 14);
            from.sent++;
            try
            {
                from.socket.Send(frame);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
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
            if (end.socket != null)
            {
                Send(end, MsgType.Disconnect, new[] { (byte)error });
                try
                {
                    end.socket.Shutdown(SocketShutdown.Send);
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
            else if (end.peer != null && end.peer.connected)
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
            while (s_Listener != null && s_Listener.Pending())
            {
                var socket = s_Listener.AcceptSocket();
                var conn = NetworkServer.Accept(false);
                conn.peer = NetworkClient.allClients.Select(c => c.connection).FirstOrDefault(c => c.socket != null && c.socket.LocalEndPoint.Equals(socket.RemoteEndPoint));
                if (conn.peer != null)
                {
                    conn.peer.peer = conn;
                }
                Open(conn, socket);
            }
            Settle();
            int count = s_Queue.Count;
            Delivery d;
            for (int i = 0; i < count && s_Queue.TryDequeue(out d); i++)
            {
                if (d.remote && d.msgType == MsgType.Disconnect)
                {
                    if (!d.to.connected)
                    {
                        continue;
                    }
                    d.to.connected = false;
                    d.to.lastError = (NetworkError)d.data[0];
                    d.data = new byte[0];
                }
                if (!d.to.connected && d.msgType != MsgType.Disconnect)
                {
                    continue;
                }
                d.to.lastLatency = d.remote ? (float)TimeSpan.FromTicks(DateTime.UtcNow.Ticks - d.sentTicks).TotalSeconds : Time.time - d.sentAt;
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
