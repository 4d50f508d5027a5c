// Stand-in for DOTween (DG.Tweening): the game imports the namespace and uses none of it; not the real library.
namespace DG.Tweening
{
    internal static class NamespacePlaceholder
    {
    }
}
