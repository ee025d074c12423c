// Stands in for UnityEngine.SceneManagement (SceneManager, Scene). A scene is what the host registers
// for its name (RegisterScene); a load, applied at the end of the frame, destroys what is not DontDestroyOnLoad and
// builds the named scene. A name that no scene has logs an error and loads nothing, the current scene stays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> Builds = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        private static Scene _active = new Scene { name = string.Empty };
        private static string _pending;
        private static AsyncOperation _pendingOp;

        public static void RegisterScene(string name, Action build)
        {
            Builds[name] = build;
        }

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Builds.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' can't be loaded: it is not in the build.");
                return null;
            }
            _pending = sceneName;
            _pendingOp = new AsyncOperation();
            return _pendingOp;
        }

        internal static void ApplyPendingLoad()
        {
            if (_pending == null)
            {
                return;
            }
            string name = _pending;
            AsyncOperation op = _pendingOp;
            _pending = null;
            _pendingOp = null;
            GameLoop.DestroyScene(false);
            string registered = Builds.Keys.First(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            _active = new Scene { name = registered };
            Time.LevelLoaded();
            try
            {
                Builds[name]();
                op.isDone = true;
            }
            catch (Exception e)
            {
                GameLoop.Report(e);
            }
        }

        internal static void Reset()
        {
            Builds.Clear();
            _pending = null;
            _pendingOp = null;
            _active = new Scene { name = string.Empty };
        }
    }
}
