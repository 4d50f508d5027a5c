// Stand-in for the NavMeshComponents NavMeshSurface and NavMeshModifier (UnityEngine.AI): settings kept, nothing is baked; not the real package.
namespace UnityEngine.AI
{
    public class NavMeshSurface : MonoBehaviour
    {
        [SerializeField] private CollectObjects m_CollectObjects = CollectObjects.All;

        public CollectObjects collectObjects
        {
            get { return m_CollectObjects; }
            set { m_CollectObjects = value; }
        }

        public void BuildNavMesh()
        {
        }

        public void RemoveData()
        {
        }
    }

    public class NavMeshModifier : MonoBehaviour
    {
        [SerializeField] private bool m_IgnoreFromBuild;

        public bool ignoreFromBuild
        {
            get { return m_IgnoreFromBuild; }
            set { m_IgnoreFromBuild = value; }
        }
    }
}
