// Stands in for the UnityEngine.UI namespace: a few game files import it, but the game's UI is 2D Toolkit and
// nothing from it is used; it holds only the base type of its visible components.
namespace UnityEngine.UI
{
    /// <summary>
    /// Empty here, unlike Unity's.
    /// </summary>
    public abstract class Graphic : Behaviour
    {
    }
}
