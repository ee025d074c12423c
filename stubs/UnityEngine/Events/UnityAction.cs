// Stands in for UnityEngine.Events.UnityAction: the delegate type of the engine's events (SceneManager.sceneLoaded).
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
