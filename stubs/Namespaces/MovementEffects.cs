// Stand-in for More Effective Coroutines (MovementEffects): the game imports the namespace and uses none of it; not the real library.
namespace MovementEffects
{
    internal static class NamespacePlaceholder
    {
    }
}
