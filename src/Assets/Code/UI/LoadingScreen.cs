using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.UI
{
    // Loads a scene, then runs the caller's action once the scene's objects have started.
    public class LoadingScreen : MonoBehaviour
    {
        public static string SceneName { get; private set; }

        private Action _onLoaded;

        public static void Load(string sceneName, Action onLoaded = null)
        {
            SceneName = sceneName;
            var screen = new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
            DontDestroyOnLoad(screen.gameObject);
            screen._onLoaded = onLoaded;
            SceneManager.LoadScene(sceneName);
        }

        private IEnumerator Start()
        {
            yield return null;
            if (_onLoaded != null) _onLoaded();
            Destroy(gameObject);
        }
    }
}
