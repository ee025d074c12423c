// Stands in for the tk2dRuntime.TileMap namespace of 2D Toolkit: the game imports it but uses none of its types.
namespace tk2dRuntime.TileMap
{
    internal static class NamespaceMarker
    {
    }
}
