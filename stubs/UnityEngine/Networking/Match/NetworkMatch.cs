// Stand-in for UNET's matchmaker (UnityEngine.Networking.Match), with no outside server: the matches are small files
// in a folder that every game on this machine shares (<temp>/unet-matches, or $UNET_MATCHES_PATH). A game that creates
// an advertised match writes its file (name, size, password, port, the players it counts, its process id), keeps the
// count up to date, and deletes the file when its server stops or the game ends. ListMatches reads the files, passing
// over (and deleting) those whose game is gone; JoinMatch gives this machine's address, 127.0.0.1, and the host's port.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        class Listing
        {
            public ulong networkId;
            public string name;
            public int maxSize;
            public int currentSize = -1;
            public string password;
            public int port;
            public int process;
        }

        static readonly List<string> s_Written = new List<string>();
        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { IncludeFields = true };
        Listing _hosted;

        static string Folder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNET_MATCHES_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "unet-matches") : path;
            }
        }

        internal MatchInfo CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, int port)
        {
            int process = Environment.ProcessId;
            var listing = new Listing { networkId = ((ulong)process << 16) | (ushort)port, name = matchName, maxSize = (int)matchSize, password = matchPassword ?? "", port = port, process = process };
            if (matchAdvertise)
            {
                _hosted = listing;
                Update();
            }
            return new MatchInfo { networkId = (NetworkID)listing.networkId, address = "127.0.0.1", port = port };
        }

        // The host keeps its match's player count up to date, and drops the match once its server has stopped.
        void Update()
        {
            if (_hosted == null)
            {
                return;
            }
            string file = Path.Combine(Folder, _hosted.networkId + ".json");
            if (!NetworkServer.active)
            {
                Drop(file);
                _hosted = null;
            }
            else if (_hosted.currentSize != NetworkServer.connections.Count)
            {
                _hosted.currentSize = NetworkServer.connections.Count;
                Directory.CreateDirectory(Folder);
                File.WriteAllText(file + ".new", JsonSerializer.Serialize(_hosted, s_Json));
                File.Move(file + ".new", file, true);
                if (!s_Written.Contains(file))
                {
                    s_Written.Add(file);
                }
            }
        }

        static void Drop(string file)
        {
            File.Delete(file);
            s_Written.Remove(file);
        }

        internal static void DropAll()
        {
            foreach (string file in s_Written.ToList())
            {
                Drop(file);
            }
        }

        static List<Listing> Listings()
        {
            var found = new List<Listing>();
            foreach (string file in Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.json") : new string[0])
            {
                try
                {
                    var listing = JsonSerializer.Deserialize<Listing>(File.ReadAllText(file), s_Json);
                    if (Running(listing.process))
                    {
                        found.Add(listing);
                    }
                    else
                    {
                        File.Delete(file);
                    }
                }
                catch (IOException)
                {
                }
                catch (JsonException)
                {
                }
            }
            return found.OrderBy(m => m.networkId).ToList();
        }

        static bool Running(int process)
        {
            try
            {
                Process.GetProcessById(process).Dispose();
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            var list = Listings()
                .Where(m => string.IsNullOrEmpty(matchNameFilter) || m.name.Contains(matchNameFilter))
                .Where(m => !filterOutPrivateMatchesFromResults || m.password.Length == 0)
                .Skip(startPageNumber * resultPageSize)
                .Take(resultPageSize)
                .Select(m => new MatchInfoSnapshot { networkId = (NetworkID)m.networkId, name = m.name, maxSize = m.maxSize, currentSize = m.currentSize, isPrivate = m.password.Length > 0 })
                .ToList();
            callback(true, "", list);
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreTarget, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            var match = Listings().FirstOrDefault(m => (NetworkID)m.networkId == netId);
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
