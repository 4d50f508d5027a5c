// Stand-in for the Post Processing Stack (UnityEngine.Rendering.PostProcessing): imported, none of it used; not the real package.
namespace UnityEngine.Rendering.PostProcessing
{
    internal static class NamespacePlaceholder
    {
    }
}
