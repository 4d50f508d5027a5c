// Stand-in for MyBox (MyBox): the game imports the namespace and uses none of it; not the real library.
namespace MyBox
{
    internal static class NamespacePlaceholder
    {
    }
}
