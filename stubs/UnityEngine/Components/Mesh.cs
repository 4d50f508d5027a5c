// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance: vertex data kept and combined for real, nothing drawn; not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private int[] m_Triangles = new int[0];
        private Bounds m_Bounds;

        // The filter that made this copy through MeshFilter.mesh, if any.
        internal MeshFilter instanceOwner;

        public Mesh()
        {
        }

        internal Mesh Copy()
        {
            var copy = new Mesh();
            copy.name = name;
            copy.m_Vertices = (Vector3[])m_Vertices.Clone();
            copy.m_Normals = (Vector3[])m_Normals.Clone();
            copy.m_UV = (Vector2[])m_UV.Clone();
            copy.m_Triangles = (int[])m_Triangles.Clone();
            copy.m_Bounds = m_Bounds;
            return copy;
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            // Unity recalculates the bounds when triangles are assigned. This setter leaves
            // m_Bounds as it was until RecalculateBounds or CombineMeshes runs.
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++)
                normals[i] = normals[i].normalized;
            m_Normals = normals;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Merges the meshes into this one, each moved by its matrix, as one submesh.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            // subMeshIndex is never read, so each mesh is taken whole. Unity takes only the named
            // submesh of each instance.
            foreach (var ci in combine)
            {
                if (ci.mesh == null)
                    continue;
                int offset = verts.Count;
                foreach (var v in ci.mesh.m_Vertices)
                    verts.Add(ci.transform.MultiplyPoint3x4(v));
                foreach (var n in ci.mesh.m_Normals)
                    norms.Add(ci.transform.MultiplyVector(n).normalized);
                uvs.AddRange(ci.mesh.m_UV);
                foreach (var t in ci.mesh.m_Triangles)
                    tris.Add(t + offset);
            }
            m_Vertices = verts.ToArray();
            m_Normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
            m_UV = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
            m_Triangles = tris.ToArray();
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        // The first access gives this filter its own copy of the shared mesh, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && m_Mesh.instanceOwner == this)
                    return m_Mesh;
                Mesh copy = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
                copy.instanceOwner = this;
                m_Mesh = copy;
                return copy;
            }
            set { m_Mesh = value; }
        }
    }
}
