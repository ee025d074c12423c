using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Libaries.Generic;
using Assets.Code.UI;
using Assets.Code.UI.Settings;
using System;
using UnityEngine;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;

namespace Assets.Code.GameLogic
{
    public class Launcher : MonoBehaviour
    {
        void Start()
        {
            string sceneName = "MainMenu";

            Action act = null;

            //New launch settings
            var commandLine = System.Environment.GetCommandLineArgs();

            foreach (var it in commandLine)
            {
                if (it.StartsWith("-cheat"))
                {
                    PlayerCurrency.CheatsAllowed = true;
                    UnityEngine.Debug.Log("Starting game with cheats allowed");
                }

                if (it.StartsWith("-server"))
                {
                    sceneName = JsonMonoSingleton<ServerSettings, ServerSettings.B, ServerSettings.S, ServerSettings.I, ServerSettings.F>.Instance[ServerSettings.S.Map];

                    act = delegate
                    {
                        if (Assets.Code.Generic.Monosingleton<UICamera>.Instance.GetComponent<AudioListener>() != null)
                        {
                            AudioListener.Destroy(Assets.Code.Generic.Monosingleton<UICamera>.Instance.GetComponent<AudioListener>());
                        }

                        Assets.Code.GameLogic.UI.Server.ServerSettingsButton.Instance.gameObject.SetActive(true);
                    };
                }
            }

            LoadingScreen.Load(sceneName, act);



            if (PlayerPrefs.GetInt("patch-4.11") == 0)
            {
                PlayerPrefs.SetInt("patch-4.11", 1);
                PlayerPrefs.Save();
                Graphics.LODDistance = 1;
                Graphics.Quality = 3;
                Assets.Code.GameLogic.UI.Settings.Graphics.Set(Graphics.Setting.BLOOM, 1);
                Assets.Code.GameLogic.UI.Settings.Graphics.Set(Graphics.Setting.OCCULUSION, 1);
                Monosingleton<Controls>.Instance.Set(Controls.Setting.Action2, KeyCode.E);

                PlayerPrefs.Save();
            }

            if (PlayerPrefs.GetInt("patch-5.0") == 0)
            {
                PlayerPrefs.SetInt("patch-5.0", 1);
                PlayerPrefs.Save();

                JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode = Gameplay.Mode.Deathmatch;
                JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty = Gameplay.Difficult.Normal;
            }

            if (PlayerPrefs.GetInt("patch-6.0") == 0)
            {
                PlayerPrefs.SetInt("patch-6.0", 1);


                Audiomanager.MusicVolume = 0.50f;
                Audiomanager.SoundVolume = 0.70f;


                Graphics.Set(Graphics.Setting.OCCULUSION, 0);
                Graphics.Set(Graphics.Setting.GLOBAL_ILLUMINATION, 0);

                PlayerPrefs.Save();
            }

            if (PlayerPrefs.GetInt("patch-7.5") == 0)
            {
                PlayerPrefs.SetInt("patch-7.5", 1);


                Audiomanager.MusicVolume = 0.50f;
                Audiomanager.SoundVolume = 0.70f;

                Graphics.LODDistance = 0.5f;

                PlayerPrefs.Save();
            }

            //Enable Vsync as default for new users
            if (PlayerPrefs.GetInt("patch-1") == 0)
            {
                PlayerPrefs.SetInt("patch-1", 1);
                Assets.Code.GameLogic.UI.Settings.Graphics.Set(Graphics.Setting.VSYNC, 1);
                PlayerPrefs.Save();
            }

            if (PlayerPrefs.GetInt("patch-13") == 0)
            {
                PlayerPrefs.SetInt("patch-13", 1);

                Audiomanager.MusicVolume = 0.75f;
                Audiomanager.SoundVolume = 0.75f;

                PlayerPrefs.Save();
            }
        }

        static Action hp;
    }
}
