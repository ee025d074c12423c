// Stands in for the DigitalSalmon.Extensions namespace: the game imports it but calls none of its members.
namespace DigitalSalmon.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
