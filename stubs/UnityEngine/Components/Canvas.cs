// Stand-in for UnityEngine.Canvas: keeps its scale factor and sorting order, draws nothing; not the real engine.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private int m_SortingOrder;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }
}
