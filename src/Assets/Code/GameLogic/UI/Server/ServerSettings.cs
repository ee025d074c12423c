/*
 * Declares the keys for the boolean, string, integer and float settings of a JSON-backed
 * singleton, and gives defaults for some of them.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class ServerSettings : Libaries.Generic.JsonMonoSingleton<ServerSettings, ServerSettings.B, ServerSettings.S, ServerSettings.I, ServerSettings.F>
    {
        public enum B
        {
            AllowMisc,
            PowerHosting,
            AllowPlayingHerbivore,
            AllowBots,
            EnableBosses,
            UPnP,
            FriendlyFire
        }

        public enum F
        {
            MaxPlayers,
            FoodAmount,
            PredatorAmount,
            StartingPoints,
            HebivoreAmount,
            ExperienceRate
        }

        public enum I
        {
            UDP_STEAM_PORT,
            TCP_PORT,
            UDP_PORT
        }

        public enum S
        {
            ServerName,
            Map,
            WelcomeMessage,
            Password
        }

        protected override void SetDefaults()
        {
            // The Steam UDP port and the TCP port share one number, and the plain UDP port is one
            // higher.
            this[I.UDP_STEAM_PORT] = 19132;
            this[I.TCP_PORT] = 19132;
            this[I.UDP_PORT] = 19133;

            // Float settings are stored as 0–1 fractions by ServerSettingSlider, so 0.1 shows as
            // 10 on a slider running from 0 to 100.
            this[F.MaxPlayers] = 0.1f;

            // Only these two strings get defaults here; Map and Password are not set by this
            // method.
            this[S.ServerName] = "undefined_server_name";
            this[S.WelcomeMessage] = "default_welcome_message";
        }
    }
}
