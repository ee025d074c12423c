// Stands in for Steamworks.NET's SteamUser: the logged-on user, auth tickets and sessions kept in memory; the licence check refuses.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUser
    {
        private const ulong IndividualAccountBase = 76561197960265728UL;
        private static readonly Dictionary<uint, byte[]> Tickets = new Dictionary<uint, byte[]>();
        private static readonly HashSet<ulong> Sessions = new HashSet<ulong>();
        private static uint _lastTicket;

        public static CSteamID GetSteamID()
        {
            uint account = 2166136261;
            foreach (char c in SteamFriends.GetPersonaName())
            {
                account = (account ^ c) * 16777619;
            }
            return new CSteamID(IndividualAccountBase + account);
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            byte[] ticket = new byte[12];
            uint handle = ++_lastTicket;
            BitConverter.GetBytes(GetSteamID().m_SteamID).CopyTo(ticket, 0);
            BitConverter.GetBytes(handle).CopyTo(ticket, 8);
            if (pTicket == null || cbMaxTicket < ticket.Length || pTicket.Length < ticket.Length)
            {
                pcbTicket = 0;
                return HAuthTicket.Invalid;
            }
            ticket.CopyTo(pTicket, 0);
            Tickets[handle] = ticket;
            pcbTicket = (uint)ticket.Length;
            return new HAuthTicket(handle);
        }

        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            if (Sessions.Contains(steamID.m_SteamID))
            {
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
            }
            if (pAuthTicket != null && cbAuthTicket == 12 && pAuthTicket.Length >= 12
                && BitConverter.ToUInt64(pAuthTicket, 0) == steamID.m_SteamID)
            {
                byte[] issued;
                if (Tickets.TryGetValue(BitConverter.ToUInt32(pAuthTicket, 8), out issued)
                    && new ReadOnlySpan<byte>(pAuthTicket, 0, 12).SequenceEqual(issued))
                {
                    Sessions.Add(steamID.m_SteamID);
                    return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
                }
            }
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
        }

        public static void EndAuthSession(CSteamID steamID)
        {
            Sessions.Remove(steamID.m_SteamID);
        }

        public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID)
        {
            return EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense;
        }

        internal static void EndAllSessions()
        {
            Sessions.Clear();
            Tickets.Clear();
        }
    }
}
