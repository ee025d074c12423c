// Stands in for UnityEngine.Screen (with Resolution), Cursor (CursorLockMode), QualitySettings, RenderSettings,
// SystemInfo and Gizmos: the settings the game sets and reads back. There is no display and no graphics device here:
// the screen is the one resolution set last (1920x1080 at 60 Hz to begin), and no render texture format is supported.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private static Resolution _current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width
        {
            get { return _current.width; }
        }

        public static int height
        {
            get { return _current.height; }
        }

        public static bool fullScreen { get; set; }

        public static Resolution currentResolution
        {
            get { return _current; }
        }

        public static Resolution[] resolutions
        {
            get { return new[] { _current }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            _current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        private static int _level;

        public static int vSyncCount { get; set; }

        public static void SetQualityLevel(int index)
        {
            _level = index;
        }

        public static int GetQualityLevel()
        {
            return _level;
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }

        public static Material skybox { get; set; }
    }

    public static class SystemInfo
    {
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return false;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
