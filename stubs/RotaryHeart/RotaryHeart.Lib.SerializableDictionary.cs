// Stand-in for RotaryHeart SerializableDictionary (RotaryHeart.Lib.SerializableDictionary): the game imports the namespace and uses none of it; not the real library.
namespace RotaryHeart.Lib.SerializableDictionary
{
    internal static class NamespacePlaceholder
    {
    }
}
