using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager _instance;
    private bool _initialized;

    private static SteamManager Instance
    {
        get
        {
            if (_instance == null)
            {
                new GameObject("SteamManager").AddComponent<SteamManager>();
            }
            return _instance;
        }
    }

    public static bool Initialized
    {
        get { return Instance._initialized; }
    }

    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        _initialized = SteamAPI.Init();
        if (!_initialized)
        {
            Debug.LogError("SteamAPI.Init() failed: the Steam client is not running or could not be reached.");
        }
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
            if (_initialized)
            {
                SteamAPI.Shutdown();
            }
        }
    }

    void Update()
    {
        if (_initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }
}
