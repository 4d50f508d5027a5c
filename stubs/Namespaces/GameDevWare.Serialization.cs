// Stand-in for GameDevWare JSON/MessagePack serialization (GameDevWare.Serialization): the game imports the namespace and uses none of it; not the real library.
namespace GameDevWare.Serialization
{
    internal static class NamespacePlaceholder
    {
    }
}
