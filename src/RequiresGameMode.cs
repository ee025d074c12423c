using UnityEngine;

/// <summary>
/// Serialization Shim for form behavior
/// </summary>
public class RequiresGameMode : MonoBehaviour
{
    public Assets.Code.GameLogic.UI.Settings.Gameplay.Mode Mode;
}
