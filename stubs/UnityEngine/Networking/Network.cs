// Stand-in for Unity's legacy UnityEngine.Network, answered from the UNET server and client state.
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class Network
    {
        public static bool isServer
        {
            get { return NetworkServer.active; }
        }

        public static bool isClient
        {
            get { return NetworkClient.active && !NetworkServer.active; }
        }
    }
}
