// Stand-in for UnityEngine.GeometryUtility: camera frustum planes and box tests, approximate; not the real engine.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        const float NearClip = 0.3f;

        // Planes in Unity's order (left, right, bottom, top, near, far), normals pointing inwards,
        // for a perspective camera from its transform, fieldOfView, aspect and farClipPlane.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 pos = t.position;
            Vector3 forward = t.forward;
            Vector3 right = t.right;
            Vector3 up = t.up;
            float halfV = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfH = halfV * camera.aspect;
            Vector3 toLeft = forward - right * halfH;
            Vector3 toRight = forward + right * halfH;
            Vector3 toBottom = forward - up * halfV;
            Vector3 toTop = forward + up * halfV;
            return new Plane[]
            {
                new Plane(Vector3.Cross(up, toLeft), pos),
                new Plane(Vector3.Cross(toRight, up), pos),
                new Plane(Vector3.Cross(toBottom, right), pos),
                new Plane(Vector3.Cross(right, toTop), pos),
                new Plane(forward, pos + forward * NearClip),
                new Plane(-forward, pos + forward * camera.farClipPlane)
            };
        }

        // True when the box is inside or crosses every plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float reach = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) + reach < 0f) return false;
            }
            return true;
        }
    }
}
