// Stand-in for the NavMeshComponents NavMeshSurface and NavMeshModifier (UnityEngine.AI): BuildNavMesh bakes, from the render meshes
// it collects (every enabled renderer's mesh in the scene, or under the surface for Children), the triangles no steeper than 45 degrees
// into NavMesh, leaving out what an ignoreFromBuild modifier covers; no agent radius, heights or areas; not the real package.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshSurface : MonoBehaviour
    {
        [SerializeField] private CollectObjects m_CollectObjects = CollectObjects.All;

        private List<Vector3> m_Triangles;

        public CollectObjects collectObjects
        {
            get { return m_CollectObjects; }
            set { m_CollectObjects = value; }
        }

        public void BuildNavMesh()
        {
            RemoveData();
            m_Triangles = new List<Vector3>();
            MeshFilter[] filters = m_CollectObjects == CollectObjects.Children ? GetComponentsInChildren<MeshFilter>() : FindObjectsOfType<MeshFilter>();
            foreach (MeshFilter filter in filters)
            {
                Renderer renderer = filter.GetComponent<Renderer>();
                NavMeshModifier modifier = filter.GetComponentInParent<NavMeshModifier>();
                if (filter.sharedMesh == null || renderer == null || !renderer.enabled || modifier != null && modifier.ignoreFromBuild)
                    continue;
                Vector3[] vertices = filter.sharedMesh.vertices;
                int[] triangles = filter.sharedMesh.triangles;
                Matrix4x4 matrix = filter.transform.localToWorldMatrix;
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 a = matrix.MultiplyPoint3x4(vertices[triangles[i]]);
                    Vector3 b = matrix.MultiplyPoint3x4(vertices[triangles[i + 1]]);
                    Vector3 c = matrix.MultiplyPoint3x4(vertices[triangles[i + 2]]);
                    Vector3 normal = Vector3.Cross(b - a, c - a);
                    if (normal.sqrMagnitude > 0f && Mathf.Abs(normal.normalized.y) >= Mathf.Cos(45f * Mathf.Deg2Rad))
                        m_Triangles.AddRange(new[] { a, b, c });
                }
            }
            NavMesh.Add(m_Triangles);
        }

        public void RemoveData()
        {
            if (m_Triangles != null)
                NavMesh.Remove(m_Triangles);
            m_Triangles = null;
        }

        // A disabled or destroyed surface takes its navmesh away.
        private void OnDisable()
        {
            RemoveData();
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
