// Stands in for the UnityEngine.EventSystems namespace: a game file imports it, but the game's input goes through
// 2D Toolkit and nothing from it is used; it holds only the base type of its behaviours.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
