// Stand-in for the NAT Traversal plugin's NATTraversal.NetworkManager: hosts a match through this machine's
// own facilitator and keeps the clients that reached a host directly, by punch-through or by relay.
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

namespace NATTraversal
{
    public class NetworkManager : UnityEngine.Networking.NetworkManager
    {
        public NetworkClient directClient;
        public NetworkClient punchthroughClient;
        public NetworkClient relayClient;

        public virtual void Start()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void OnDoneConnectingToFacilitator(ulong guid)
        {
        }

        public void StartHostAll(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, int eloScoreForMatch, int requestDomain, int hostPort)
        {
            if (hostPort != 0)
            {
                networkPort = hostPort;
            }
            if (StartHost() == null)
            {
                return;
            }
            StartMatchMaker();
            matchMaker.CreateMatch(matchName, matchSize, matchAdvertise, matchPassword, networkPort);
        }

        public override void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            base.OnMatchJoined(success, extendedInfo, matchInfo);
            if (success)
            {
                directClient = client;
            }
        }
    }
}
