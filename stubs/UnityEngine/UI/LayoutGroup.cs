// Stand-in for UnityEngine.UI layout groups and LayoutRebuilder: no layout is computed; not the real engine.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : EventSystems.UIBehaviour
    {
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
