/// <summary>
/// Component that only stores a map name as data and has no behaviour of its own.
/// </summary>
public class RequiresMap : UnityEngine.MonoBehaviour
{
    public string MapName = "Alpha map";
}
