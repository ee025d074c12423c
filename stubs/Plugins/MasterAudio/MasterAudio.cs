// Stands in for the DarkTonic.MasterAudio namespace: the game imports it but uses none of its types.
namespace DarkTonic.MasterAudio
{
    internal static class NamespaceMarker
    {
    }
}
