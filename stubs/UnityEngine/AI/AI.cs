// Stands in for the UnityEngine.AI namespace: two game files import it, but nothing moves by a navigation mesh and
// nothing from it is used; it holds only the agent type.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }
}
