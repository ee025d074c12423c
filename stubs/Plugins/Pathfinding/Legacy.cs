// Stands in for the Pathfinding.Legacy namespace of the A* Pathfinding Project: the game imports it but uses none of its types.
namespace Pathfinding.Legacy
{
    internal static class NamespaceMarker
    {
    }
}
