// Stands in for UnityEngine.Application: the player is always playing; Quit sends OnApplicationQuit to the
// behaviours, destroys the scene, saves the PlayerPrefs and stops the GameLoop; OpenURL logs the address.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying
        {
            get { return true; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "fishgame");
                }
                return path;
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in GameLoop.Behaviours.ToArray())
            {
                if (!b.destroyed)
                {
                    GameLoop.Call(b, "OnApplicationQuit", null, false);
                }
            }
            GameLoop.DestroyScene(true);
            PlayerPrefs.Save();
            GameLoop.Stopped = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}
