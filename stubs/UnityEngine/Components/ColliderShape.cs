// Engine stand-in's collider geometry (not a Unity type): a collider's world shape is an oriented box or
// a capsule (a sphere when its segment is a point); overlap and ray tests between them.
namespace UnityEngine
{
    // A transform's world position, rotation and scale.
    internal struct ColliderFrame
    {
        public Vector3 position, scale;
        public Quaternion rotation;

        public ColliderFrame(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        public Vector3 Point(Vector3 local)
        {
            return position + rotation * Vector3.Scale(scale, local);
        }

        // This frame, given in the space of the transform, in the space of the transform's parent.
        public ColliderFrame Under(Transform t)
        {
            // Only position, rotation and per-axis scale are carried. The parent's scale is
            // multiplied into the child's scale axis by axis, with no regard to the child's
            // rotation, so a non-uniform scale under a rotated parent comes out as a plain scale
            // along the child's own axes. Unity's world transform would contain shear in that
            // case, and this frame cannot hold shear.
            return new ColliderFrame(t.localPos + t.localRot * Vector3.Scale(t.localScl, position), t.localRot * rotation, Vector3.Scale(t.localScl, scale));
        }
    }

    internal struct ColliderShape
    {
        public bool isBox;
        // Box: centre, unit axes and half extents along them.
        public Vector3 center, axisX, axisY, axisZ, half;
        // Capsule: the segment's ends and the radius.
        public Vector3 a, b;
        public float radius;
        // World-space box around the shape.
        public Vector3 min, max;

        public Bounds bounds
        {
            get { return new Bounds((min + max) * 0.5f, max - min); }
        }

        public static ColliderShape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            var s = new ColliderShape { isBox = true, center = center, half = half };
            s.axisX = rotation * Vector3.right;
            s.axisY = rotation * Vector3.up;
            s.axisZ = rotation * Vector3.forward;
            Vector3 extent = new Vector3(
                Mathf.Abs(s.axisX.x) * half.x + Mathf.Abs(s.axisY.x) * half.y + Mathf.Abs(s.axisZ.x) * half.z,
                Mathf.Abs(s.axisX.y) * half.x + Mathf.Abs(s.axisY.y) * half.y + Mathf.Abs(s.axisZ.y) * half.z,
                Mathf.Abs(s.axisX.z) * half.x + Mathf.Abs(s.axisY.z) * half.y + Mathf.Abs(s.axisZ.z) * half.z);
            s.min = center - extent;
            s.max = center + extent;
            return s;
        }

        public static ColliderShape Capsule(Vector3 a, Vector3 b, float radius)
        {
            var s = new ColliderShape { a = a, b = b, radius = radius, center = (a + b) * 0.5f };
            Vector3 r = new Vector3(radius, radius, radius);
            s.min = Vector3.Min(a, b) - r;
            s.max = Vector3.Max(a, b) + r;
            return s;
        }

        // The shape moved by the offset.
        public ColliderShape Moved(Vector3 offset)
        {
            ColliderShape s = this;
            s.center += offset;
            s.a += offset;
            s.b += offset;
            s.min += offset;
            s.max += offset;
            return s;
        }

        // Whether a sphere around the point reaches the box around the shape.
        public bool Near(Vector3 point, float reach)
        {
            return point.x + reach >= min.x && point.x - reach <= max.x && point.y + reach >= min.y && point.y - reach <= max.y
                && point.z + reach >= min.z && point.z - reach <= max.z;
        }

        public static bool Overlap(in ColliderShape p, in ColliderShape q)
        {
            if (p.min.x > q.max.x || q.min.x > p.max.x || p.min.y > q.max.y || q.min.y > p.max.y || p.min.z > q.max.z || q.min.z > p.max.z)
                return false;
            if (p.isBox && q.isBox)
                return BoxBox(p, q);
            if (p.isBox)
                return q.SegmentDistanceToBox(p) <= q.radius;
            if (q.isBox)
                return p.SegmentDistanceToBox(q) <= p.radius;
            return SegmentSegmentDistance(p.a, p.b, q.a, q.b) <= p.radius + q.radius;
        }

        // Separating axis test of two oriented boxes: their six face axes and nine edge cross products.
        static bool BoxBox(in ColliderShape p, in ColliderShape q)
        {
            Vector3[] pa = { p.axisX, p.axisY, p.axisZ };
            Vector3[] qa = { q.axisX, q.axisY, q.axisZ };
            Vector3 d = q.center - p.center;
            for (int i = 0; i < 3; i++)
            {
                if (Separates(pa[i], d, p, q) || Separates(qa[i], d, p, q))
                    return false;
                for (int j = 0; j < 3; j++)
                {
                    Vector3 axis = Vector3.Cross(pa[i], qa[j]);
                    if (axis.sqrMagnitude > 1e-6f && Separates(axis, d, p, q))
                        return false;
                }
            }
            return true;
        }

        static bool Separates(Vector3 axis, Vector3 d, in ColliderShape p, in ColliderShape q)
        {
            return Mathf.Abs(Vector3.Dot(d, axis)) > p.Radius(axis) + q.Radius(axis);
        }

        // Half the box's extent along the axis.
        float Radius(Vector3 axis)
        {
            return Mathf.Abs(Vector3.Dot(axisX, axis)) * half.x + Mathf.Abs(Vector3.Dot(axisY, axis)) * half.y + Mathf.Abs(Vector3.Dot(axisZ, axis)) * half.z;
        }

        Vector3 ToBox(Vector3 p)
        {
            Vector3 d = p - center;
            return new Vector3(Vector3.Dot(d, axisX), Vector3.Dot(d, axisY), Vector3.Dot(d, axisZ));
        }

        static float DistanceToBox(Vector3 local, Vector3 half)
        {
            Vector3 outside = new Vector3(Mathf.Max(0f, Mathf.Abs(local.x) - half.x), Mathf.Max(0f, Mathf.Abs(local.y) - half.y), Mathf.Max(0f, Mathf.Abs(local.z) - half.z));
            return outside.magnitude;
        }

        // Distance from this capsule's segment to the box: convex along the segment, so a ternary search finds it.
        float SegmentDistanceToBox(in ColliderShape box)
        {
            Vector3 la = box.ToBox(a), lb = box.ToBox(b);
            if (la == lb)
                return DistanceToBox(la, box.half);
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (DistanceToBox(Vector3.Lerp(la, lb, m1), box.half) <= DistanceToBox(Vector3.Lerp(la, lb, m2), box.half))
                    hi = m2;
                else
                    lo = m1;
            }
            return DistanceToBox(Vector3.Lerp(la, lb, (lo + hi) * 0.5f), box.half);
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        static float SegmentSegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f)
                return r.magnitude;
            if (a < 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
        }

        // The distance along the ray to where it enters the shape; false when it starts inside or misses.
        public bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float t = isBox ? RayBox(ray, out normal) : RayCapsule(ray);
            if (t < 0f || t > maxDistance)
                return false;
            distance = t;
            if (!isBox)
                normal = (ray.origin + ray.direction * t - ClosestOnSegment(a, b, ray.origin + ray.direction * t)).normalized;
            return true;
        }

        float RayBox(Ray ray, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 local = ToBox(ray.origin);
            Vector3[] axes = { axisX, axisY, axisZ };
            float[] o = { local.x, local.y, local.z };
            float[] h = { half.x, half.y, half.z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float d = Vector3.Dot(ray.direction, axes[i]);
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (Mathf.Abs(o[i]) > h[i])
                        return -1f;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d, t2 = (h[i] - o[i]) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = axes[i] * (d > 0f ? -1f : 1f);
                }
                exit = Mathf.Min(exit, t2);
            }
            return enter <= exit && enter >= 0f ? enter : -1f;
        }

        // Whether the ray passes through the box within maxDistance (from inside too).
        public static bool RayMeetsBounds(Ray ray, Bounds box, float maxDistance)
        {
            ColliderShape s = Box(box.center, Quaternion.identity, box.extents);
            Vector3 o = ray.origin - box.center, e = box.extents;
            if (Mathf.Abs(o.x) <= e.x && Mathf.Abs(o.y) <= e.y && Mathf.Abs(o.z) <= e.z)
                return true;
            Vector3 normal;
            float t = s.RayBox(ray, out normal);
            return t >= 0f && t <= maxDistance;
        }

        float RayCapsule(Ray ray)
        {
            if ((ClosestOnSegment(a, b, ray.origin) - ray.origin).sqrMagnitude <= radius * radius)
                return -1f;
            float best = Mathf.Min(RaySphere(ray, a), RaySphere(ray, b));
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                // The side of the cylinder: the ray's part across the axis meets the radius.
                Vector3 u = ab / len;
                Vector3 o = ray.origin - a;
                Vector3 oPerp = o - u * Vector3.Dot(o, u), dPerp = ray.direction - u * Vector3.Dot(ray.direction, u);
                float qa = dPerp.sqrMagnitude, qb = Vector3.Dot(oPerp, dPerp), qc = oPerp.sqrMagnitude - radius * radius;
                float h = qb * qb - qa * qc;
                if (qa > 1e-12f && h >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(h)) / qa;
                    float along = Vector3.Dot(o + ray.direction * t, u);
                    if (t >= 0f && along >= 0f && along <= len)
                        best = Mathf.Min(best, t);
                }
            }
            return float.IsPositiveInfinity(best) ? -1f : best;
        }

        float RaySphere(Ray ray, Vector3 c)
        {
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), h = b * b - (oc.sqrMagnitude - radius * radius);
            if (h < 0f)
                return float.PositiveInfinity;
            float t = -b - Mathf.Sqrt(h);
            return t >= 0f ? t : float.PositiveInfinity;
        }
    }
}
