/*
 * Selects which objects to gather: all of them, those in a volume, or children.
 */
namespace UnityEngine.AI
{
    public enum CollectObjects
    {
        All = 0,
        Volume = 1,
        Children = 2,
    }
}
