// Stands in for Steamworks.NET's SteamUserStats: achievements kept in memory, reported through the queued callbacks.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        private static readonly List<string> UnstoredAchievements = new List<string>();

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.Initialized)
            {
                return false;
            }
            SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID(), m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            Achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            bool achieved;
            if (!Achievements.TryGetValue(pchName, out achieved) || !achieved)
            {
                Achievements[pchName] = true;
                UnstoredAchievements.Add(pchName);
            }
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamAPI.Initialized)
            {
                return false;
            }
            SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID(), m_eResult = EResult.k_EResultOK });
            foreach (string name in UnstoredAchievements)
            {
                SteamAPI.Post(new UserAchievementStored_t { m_nGameID = GameID(), m_rgchAchievementName = name });
            }
            UnstoredAchievements.Clear();
            return true;
        }

        public static SteamAPICall_t GetNumberOfCurrentPlayers()
        {
            return SteamAPI.Call(new NumberOfCurrentPlayers_t { m_bSuccess = (byte)(SteamAPI.Initialized ? 1 : 0), m_cPlayers = SteamAPI.Initialized ? 1 : 0 });
        }

        private static ulong GameID()
        {
            return (ulong)new CGameID(SteamUtils.GetAppID());
        }
    }
}
