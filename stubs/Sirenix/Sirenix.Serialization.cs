// Stand-in for Odin Serializer (Sirenix.Serialization): the game imports the namespace and uses none of it; not the real library.
namespace Sirenix.Serialization
{
    internal static class NamespacePlaceholder
    {
    }
}
