// Stand-in for UnityEngine colliders and Collision: world shapes from center/size/radius/height and the
// transform's position, rotation and scale; rays hit a shape from outside (a MeshCollider's ray tests its
// mesh, its overlaps use its bounds); not the real engine.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        // Every collider made, for the physics step (destroyed ones and prefab assets are dropped there).
        internal static readonly System.Collections.Generic.List<Collider> all = new System.Collections.Generic.List<Collider>();

        public Collider()
        {
            all.Add(this);
        }

        // The world frame of the collider's transform as the last physics step placed it, its reach there,
        // and when (a change of the shape's size places it again).
        internal ColliderFrame frame;
        internal float reach;
        internal int frameAt = -1;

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
        public Bounds bounds
        {
            // Computed even when the collider is disabled, unlike Unity, whose bounds are empty
            // for a disabled collider or an inactive GameObject.
            get { return Shape().bounds; }
        }

        internal ColliderShape Shape()
        {
            return Shape(new ColliderFrame(transform.position, transform.rotation, transform.lossyScale));
        }

        // The shape placed by the frame of the collider's transform.
        internal virtual ColliderShape Shape(ColliderFrame frame)
        {
            return ColliderShape.Box(frame.position, frame.rotation, Vector3.zero);
        }

        // The ray's first entry into the shape within maxDistance; a ray starting inside hits nothing.
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float distance;
            Vector3 normal;
            if (!enabled || !Shape().Raycast(ray, maxDistance, out distance, out normal))
                return false;
            hitInfo.point = ray.origin + ray.direction * distance;
            hitInfo.distance = distance;
            hitInfo.normal = normal;
            hitInfo.collider = this;
            return true;
        }

        // A distance from the frame's position that the shape does not pass.
        internal virtual float Reach(ColliderFrame frame)
        {
            return 0f;
        }

        internal static float MaxScale(ColliderFrame frame)
        {
            return MaxOf(frame.scale.x, MaxOf(frame.scale.y, frame.scale.z));
        }

        protected static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        protected static float MaxOf(float a, float b)
        {
            return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; frameAt = -1; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; frameAt = -1; }
        }

        internal override ColliderShape Shape(ColliderFrame frame)
        {
            return ColliderShape.Box(frame.Point(m_Center), frame.rotation, Vector3.Scale(Abs(frame.scale), m_Size) * 0.5f);
        }

        internal override float Reach(ColliderFrame frame)
        {
            return MaxScale(frame) * (m_Center.magnitude + m_Size.magnitude * 0.5f);
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; frameAt = -1; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; frameAt = -1; }
        }

        internal override ColliderShape Shape(ColliderFrame frame)
        {
            Vector3 s = frame.scale;
            Vector3 c = frame.Point(m_Center);
            return ColliderShape.Capsule(c, c, m_Radius * MaxOf(s.x, MaxOf(s.y, s.z)));
        }

        internal override float Reach(ColliderFrame frame)
        {
            return MaxScale(frame) * (m_Center.magnitude + m_Radius);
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
            set { m_Center = value; frameAt = -1; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; frameAt = -1; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; frameAt = -1; }
        }

        // 0 = X, 1 = Y, 2 = Z.
        public int direction
        {
            get { return m_Direction; }
            set { m_Direction = value; frameAt = -1; }
        }

        // The radius scales with the larger of the two other axes, the height with its own axis.
        internal override ColliderShape Shape(ColliderFrame frame)
        {
            Vector3 s = frame.scale;
            Vector3 axis = m_Direction == 0 ? Vector3.right : m_Direction == 2 ? Vector3.forward : Vector3.up;
            float along = m_Direction == 0 ? s.x : m_Direction == 2 ? s.z : s.y;
            float across = m_Direction == 0 ? MaxOf(s.y, s.z) : m_Direction == 2 ? MaxOf(s.x, s.y) : MaxOf(s.x, s.z);
            float r = m_Radius * across;
            float halfSegment = Mathf.Max(0f, m_Height * Mathf.Abs(along) * 0.5f - r);
            Vector3 c = frame.Point(m_Center);
            Vector3 d = frame.rotation * axis * halfSegment;
            return ColliderShape.Capsule(c - d, c + d, r);
        }

        internal override float Reach(ColliderFrame frame)
        {
            return MaxScale(frame) * (m_Center.magnitude + Mathf.Max(m_Height * 0.5f, m_Radius));
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; frameAt = -1; }
        }

        /// <summary>
        /// Stored only here: shapes and rays ignore it, while Unity builds and uses a convex hull
        /// of the mesh when it is set.
        /// </summary>
        public bool convex
        {
            get { return m_Convex; }
            set { m_Convex = value; }
        }

        // Overlaps use the box around the mesh's vertices in world space.
        internal override ColliderShape Shape(ColliderFrame frame)
        {
            if (m_Mesh == null || m_Mesh.vertexCount == 0)
                return base.Shape(frame);
            Vector3[] verts = m_Mesh.vertices;
            Vector3 min = frame.Point(verts[0]);
            Vector3 max = min;
            foreach (var v in verts)
            {
                Vector3 w = frame.Point(v);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return ColliderShape.Box((min + max) * 0.5f, Quaternion.identity, (max - min) * 0.5f);
        }

        internal override float Reach(ColliderFrame frame)
        {
            return float.PositiveInfinity;
        }

        // Ray against the mesh's triangles in world space (Moller-Trumbore); the nearest hit wins.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (m_Mesh == null || !enabled)
                return false;

            // The mesh's vertices are read on every call, so edits to the mesh take effect at
            // once; Unity needs sharedMesh assigned again to pick them up.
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
                // Only a near-zero det is skipped, so triangles facing away from the ray are hit
                // too; Unity's mesh raycasts skip back faces by default.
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

    /// <summary>
    /// Only the other collider and the relative velocity are kept here; Unity's Collision also
    /// reports contact points and impulse.
    /// </summary>
    public class Collision
    {
        private readonly Collider m_Collider;
        private readonly Vector3 m_RelativeVelocity;

        public Collision()
        {
        }

        // The other collider of a contact, as the physics step reports it.
        internal Collision(Collider collider, Vector3 relativeVelocity)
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
