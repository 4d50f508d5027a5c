// Stand-in for UnityEngine.Playables: imported, none of it used; not the real engine.
namespace UnityEngine.Playables
{
    internal static class NamespacePlaceholder
    {
    }
}
