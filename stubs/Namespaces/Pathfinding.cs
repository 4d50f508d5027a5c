// Stand-in for A* Pathfinding Project (Pathfinding): the game imports the namespace and uses none of it; not the real library.
namespace Pathfinding
{
    internal static class NamespacePlaceholder
    {
    }
}
