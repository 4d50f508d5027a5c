// Stand-in for UnityEngine colliders and Collision: shapes and flags kept; a MeshCollider answers Collider.Raycast against its mesh; not the real engine.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        // World-space box around the collider's shape.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        protected static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(m_Center), Vector3.Scale(Abs(transform.lossyScale), m_Size)); }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = Abs(transform.lossyScale);
                float r = m_Radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
                return new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * r));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        // 0 = X, 1 = Y, 2 = Z.
        public int direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        public override Bounds bounds
        {
            get
            {
                float d = 2f * m_Radius;
                float h = Mathf.Max(m_Height, d);
                Vector3 size = m_Direction == 0 ? new Vector3(h, d, d) : m_Direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
                return new Bounds(transform.TransformPoint(m_Center), Vector3.Scale(Abs(transform.lossyScale), size));
            }
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public bool convex
        {
            get { return m_Convex; }
            set { m_Convex = value; }
        }

        public override Bounds bounds
        {
            get
            {
                if (m_Mesh == null || m_Mesh.vertexCount == 0)
                    return base.bounds;
                Vector3[] verts = m_Mesh.vertices;
                Vector3 min = transform.TransformPoint(verts[0]);
                Vector3 max = min;
                foreach (var v in verts)
                {
                    Vector3 w = transform.TransformPoint(v);
                    min = Vector3.Min(min, w);
                    max = Vector3.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // Ray against the mesh's triangles in world space (Moller-Trumbore); the nearest hit wins.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (m_Mesh == null || !enabled)
                return false;

            Vector3[] verts = m_Mesh.vertices;
            int[] tris = m_Mesh.triangles;
            Vector2[] uvs = m_Mesh.uv;
            for (int i = 0; i < verts.Length; i++)
                verts[i] = transform.TransformPoint(verts[i]);

            bool found = false;
            float best = maxDistance;
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                Vector3 a = verts[tris[t]], b = verts[tris[t + 1]], c = verts[tris[t + 2]];
                Vector3 e1 = b - a, e2 = c - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-8f)
                    continue;
                float inv = 1f / det;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f)
                    continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.direction, q) * inv;
                if (v < 0f || u + v > 1f)
                    continue;
                float d = Vector3.Dot(e2, q) * inv;
                if (d < 0f || d > best)
                    continue;

                found = true;
                best = d;
                hitInfo.point = ray.origin + ray.direction * d;
                hitInfo.distance = d;
                hitInfo.normal = Vector3.Cross(e1, e2).normalized;
                hitInfo.triangleIndex = t / 3;
                hitInfo.collider = this;
                if (uvs.Length == verts.Length)
                {
                    Vector2 uvA = uvs[tris[t]], uvB = uvs[tris[t + 1]], uvC = uvs[tris[t + 2]];
                    hitInfo.textureCoord = uvA * (1f - u - v) + uvB * u + uvC * v;
                }
            }
            return found;
        }
    }

    public class Collision
    {
        private readonly Collider m_Collider;
        private readonly Vector3 m_RelativeVelocity;

        public Collision()
        {
        }

        // For the host or a test that delivers OnCollisionEnter.
        public Collision(Collider collider, Vector3 relativeVelocity)
        {
            m_Collider = collider;
            m_RelativeVelocity = relativeVelocity;
        }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public GameObject gameObject
        {
            get { return m_Collider != null ? m_Collider.gameObject : null; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        public Vector3 relativeVelocity
        {
            get { return m_RelativeVelocity; }
        }
    }
}
