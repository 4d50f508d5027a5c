// Stand-in for an unidentified plug-in (PA): the game imports the namespace and uses none of it; not the real library.
namespace PA
{
    internal static class NamespacePlaceholder
    {
    }
}
