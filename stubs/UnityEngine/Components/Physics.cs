// Stand-in for UnityEngine physics queries (Physics, RaycastHit, QueryTriggerInteraction): overlaps and sphere casts by distance, rays hit nothing; not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        public int triangleIndex { get; set; }
        public Collider collider { get; set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        // The active, enabled colliders whose transform position lies within the radius.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (var collider in Candidates(layerMask, queryTriggerInteraction))
            {
                if ((collider.transform.position - position).sqrMagnitude <= radius * radius)
                    result.Add(collider);
            }
            return result.ToArray();
        }

        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var result = new List<Collider>();
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy)
                    continue;
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                if (collider.isTrigger && !HitsTriggers(queryTriggerInteraction))
                    continue;
                result.Add(collider);
            }
            return result;
        }

        private static bool HitsTriggers(QueryTriggerInteraction query)
        {
            return query == QueryTriggerInteraction.Collide ||
                   (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        // No collision geometry is simulated, so rays hit nothing.
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return new RaycastHit[0];
        }

        // A sphere swept along the ray: the colliders whose position lies within the radius of the swept
        // segment, measured as OverlapSphere measures.
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Candidates(layerMask, queryTriggerInteraction))
            {
                Vector3 position = collider.transform.position;
                float along = Mathf.Clamp(Vector3.Dot(position - ray.origin, ray.direction), 0f, maxDistance);
                if ((position - (ray.origin + ray.direction * along)).sqrMagnitude <= radius * radius)
                    hits.Add(new RaycastHit { collider = collider, point = position, distance = along, normal = -ray.direction });
            }
            return hits.ToArray();
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastAll(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
        }
    }
}
