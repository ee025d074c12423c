// Stand-in for UNET's matchmaker (UnityEngine.Networking.Match): the matches are the ones that this process
// has created; ListMatches lists them and JoinMatch gives the address and port of the host.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        internal class Hosted
        {
            public MatchInfoSnapshot snapshot;
            public string password;
            public int port;
        }

        internal static readonly List<Hosted> matches = new List<Hosted>();
        static ulong s_NextId = 1;

        internal MatchInfo CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, int port)
        {
            var snapshot = new MatchInfoSnapshot
            {
                networkId = (NetworkID)s_NextId++,
                name = matchName,
                maxSize = (int)matchSize,
                isPrivate = !string.IsNullOrEmpty(matchPassword)
            };
            if (matchAdvertise)
            {
                matches.Add(new Hosted { snapshot = snapshot, password = matchPassword ?? "", port = port });
            }
            return new MatchInfo { networkId = snapshot.networkId, address = "127.0.0.1", port = port };
        }

        internal void DropMatchesOf(int port)
        {
            matches.RemoveAll(m => m.port == port);
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            var list = matches
                .Where(m => string.IsNullOrEmpty(matchNameFilter) || m.snapshot.name.Contains(matchNameFilter))
                .Where(m => !filterOutPrivateMatchesFromResults || !m.snapshot.isPrivate)
                .Skip(startPageNumber * resultPageSize)
                .Take(resultPageSize)
                .Select(m => m.snapshot)
                .ToList();
            foreach (var snapshot in list)
            {
                snapshot.currentSize = NetworkServer.active ? NetworkServer.connections.Count : 0;
            }
            callback(true, "", list);
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreTarget, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            var match = matches.FirstOrDefault(m => m.snapshot.networkId == netId);
            if (match == null)
            {
                callback(false, "Match not found", null);
            }
            else if (match.password != (matchPassword ?? ""))
            {
                callback(false, "Wrong password", null);
            }
            else
            {
                callback(true, "", new MatchInfo { networkId = netId, address = "127.0.0.1", port = match.port });
            }
        }
    }

    public class MatchInfo
    {
        public string address;
        public int port;
        public NetworkID networkId;
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId;
        public string name;
        public int maxSize;
        public int currentSize;
        public bool isPrivate;
    }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
        Invalid = ulong.MaxValue
    }
}
