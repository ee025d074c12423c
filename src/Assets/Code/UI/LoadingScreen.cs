using System;
using UnityEngine.SceneManagement;

namespace Assets.Code.UI
{
    public static class LoadingScreen
    {
        public static string SceneName { get; private set; }

        public static void Load(string sceneName, Action onLoaded = null)
        {
            SceneName = sceneName;
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = null;
            loaded = (scene, mode) =>
            {
                SceneManager.sceneLoaded -= loaded;
                if (onLoaded != null) onLoaded();
            };
            SceneManager.sceneLoaded += loaded;
            SceneManager.LoadScene(sceneName);
        }
    }
}
