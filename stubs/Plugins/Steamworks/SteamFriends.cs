// Stands in for Steamworks.NET's SteamFriends and SteamUtils: the user's name from the environment, the game's app id.
using System;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            string name = Environment.GetEnvironmentVariable("USER");
            if (string.IsNullOrEmpty(name))
            {
                name = Environment.GetEnvironmentVariable("USERNAME");
            }
            return string.IsNullOrEmpty(name) ? Environment.UserName : name;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return AppId_t.FeedAndGrowFish;
        }
    }
}
