// Stand-in for UnityEngine physics (Physics, RaycastHit, QueryTriggerInteraction): each physics step moves the
// bodies (velocity, drag, gravity until they rest on a solid collider no loose body moves, walls stop them), finds the overlapping collider pairs and
// sends their trigger and collision messages; rays hit collider shapes; overlaps and sphere casts by distance;
// no other collision response; not the real engine.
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

        // The nearest collider shape the ray enters within the distance.
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hitInfo;
            return Raycast(ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (var hit in RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (!found || hit.distance < hitInfo.distance)
                    hitInfo = hit;
                found = true;
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Candidates(layerMask, queryTriggerInteraction))
            {
                RaycastHit hit;
                if (ColliderShape.RayMeetsBounds(ray, collider.bounds, maxDistance) && collider.Raycast(ray, out hit, maxDistance))
                    hits.Add(hit);
            }
            return hits.ToArray();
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

        // Physics step

        class Contact
        {
            public Collider first, second;
            public Rigidbody firstBody, secondBody;
            public bool trigger;
        }

        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        internal static void ResetContacts()
        {
            contacts.Clear();
        }

        // One physics step, after FixedUpdate: the active, enabled colliders whose shapes overlap, one of
        // them with a Rigidbody and not both under the same one, are a pair. A pair with a trigger gets
        // OnTriggerEnter on its first step, OnTriggerStay on each step and OnTriggerExit when it ends (also
        // when a side is disabled or destroyed); two solid colliders, one of them with a non-kinematic
        // Rigidbody, get OnCollision* likewise.
        internal static void Simulate()
        {
            Rigidbody.all.RemoveAll(body => body.isDestroyed || body.go == null || body.go.dormant);
            var owners = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
            foreach (Rigidbody body in Rigidbody.all)
                Own(body.go.transformRef, body, owners);
            Move(owners);

            // The enabled colliders of the active hierarchy, placed again when a transform up their
            // hierarchy has changed; those of bodies and the others apart.
            Collider.all.RemoveAll(collider => collider.isDestroyed || collider.go == null || collider.go.dormant);
            var moving = new List<Collider>();
            var movingBodies = new List<Rigidbody>();
            var others = new List<Collider>();
            foreach (Collider collider in Collider.all)
            {
                if (!collider.enabled)
                    continue;
                int latest = 0;
                Transform t = collider.go.transformRef;
                for (; t != null && t.go.selfActive; t = t.parentRef)
                {
                    if (t.changed > latest)
                        latest = t.changed;
                }
                if (t != null)
                    continue;
                if (latest > collider.frameAt)
                {
                    var frame = new ColliderFrame(Vector3.zero, Quaternion.identity, Vector3.one);
                    for (t = collider.go.transformRef; t != null; t = t.parentRef)
                        frame = frame.Under(t);
                    collider.frame = frame;
                    collider.reach = collider.Reach(frame);
                    collider.frameAt = Transform.changes;
                }
                Rigidbody body;
                if (owners.TryGetValue(collider, out body))
                {
                    moving.Add(collider);
                    movingBodies.Add(body);
                }
                else
                    others.Add(collider);
            }

            var now = new Dictionary<long, Contact>();
            var shapes = new ColliderShape[moving.Count];
            for (int i = 0; i < moving.Count; i++)
                shapes[i] = moving[i].Shape(moving[i].frame);
            for (int i = 0; i < moving.Count; i++)
            {
                for (int j = i + 1; j < moving.Count; j++)
                {
                    if (!ReferenceEquals(movingBodies[i], movingBodies[j]))
                        Touch(moving[i], movingBodies[i], shapes[i], moving[j], movingBodies[j], shapes[j], now);
                }
            }
            // The others' shapes are placed once a body comes near.
            Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
            foreach (ColliderShape shape in shapes)
            {
                min = Vector3.Min(min, shape.min);
                max = Vector3.Max(max, shape.max);
            }
            foreach (Collider other in others)
            {
                Vector3 p = other.frame.position;
                float r = other.reach;
                if (p.x + r < min.x || p.x - r > max.x || p.z + r < min.z || p.z - r > max.z || p.y + r < min.y || p.y - r > max.y)
                    continue;
                bool placed = false;
                ColliderShape shape = default;
                for (int i = 0; i < moving.Count; i++)
                {
                    if (!shapes[i].Near(p, r))
                        continue;
                    if (!placed)
                    {
                        shape = other.Shape(other.frame);
                        placed = true;
                    }
                    Touch(moving[i], movingBodies[i], shapes[i], other, null, shape, now);
                }
            }

            var previous = contacts;
            contacts = now;
            foreach (var pair in now)
            {
                Contact before;
                if (!previous.TryGetValue(pair.Key, out before) || before.trigger != pair.Value.trigger)
                    Send(pair.Value, "Enter");
                Send(pair.Value, "Stay");
            }
            foreach (var pair in previous)
            {
                Contact after;
                if (!now.TryGetValue(pair.Key, out after) || after.trigger != pair.Value.trigger)
                    Send(pair.Value, "Exit");
            }
        }

        // A pair when the shapes overlap: with a trigger, or two solid colliders one of which has a
        // non-kinematic body.
        static void Touch(Collider a, Rigidbody aBody, in ColliderShape aShape, Collider b, Rigidbody bBody, in ColliderShape bShape, Dictionary<long, Contact> now)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            if (!trigger && (aBody is null || aBody.isKinematic) && (bBody is null || bBody.isKinematic))
                return;
            if (!ColliderShape.Overlap(aShape, bShape))
                return;
            if (a.GetInstanceID() > b.GetInstanceID())
            {
                now[((long)b.GetInstanceID() << 32) | (uint)a.GetInstanceID()] = new Contact { first = b, second = a, firstBody = bBody, secondBody = aBody, trigger = trigger };
                return;
            }
            now[((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID()] = new Contact { first = a, second = b, firstBody = aBody, secondBody = bBody, trigger = trigger };
        }

        // A non-kinematic body moves by its velocity, slowed by its drag; under gravity it falls while none
        // of its solid colliders touched, in the last step, a solid one that no non-kinematic body moves (the
        // floor, furniture, modules; not another loose item, which it falls past); a wall stops it (Blocked). A
        // body an enabled NavMeshAgent walks stays where the agent puts it. There is no other collision response.
        static void Move(Dictionary<Collider, Rigidbody> owners)
        {
            var supported = new HashSet<Rigidbody>();
            foreach (Contact contact in contacts.Values)
            {
                if (contact.trigger)
                    continue;
                if (contact.firstBody is object && (contact.secondBody is null || contact.secondBody.isKinematic))
                    supported.Add(contact.firstBody);
                if (contact.secondBody is object && (contact.firstBody is null || contact.firstBody.isKinematic))
                    supported.Add(contact.secondBody);
            }
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody body in Rigidbody.all)
            {
                if (body.isDestroyed || body.isKinematic || !body.go.activeInHierarchy)
                    continue;
                AI.NavMeshAgent agent = body.GetComponent<AI.NavMeshAgent>();
                if (agent != null && agent.enabled)
                    continue;
                Vector3 v = body.velocity;
                if (supported.Contains(body))
                    v.y = Mathf.Max(0f, v.y);
                else if (body.useGravity)
                    v += gravity * dt;
                v *= Mathf.Clamp01(1f - body.drag * dt);
                RigidbodyConstraints frozen = body.constraints;
                if ((frozen & RigidbodyConstraints.FreezePositionX) != 0)
                    v.x = 0f;
                if ((frozen & RigidbodyConstraints.FreezePositionY) != 0)
                    v.y = 0f;
                if ((frozen & RigidbodyConstraints.FreezePositionZ) != 0)
                    v.z = 0f;
                if (v.x != 0f || v.z != 0f)
                    v = Blocked(body, v, dt, owners);
                body.velocity = v;
                if (v.sqrMagnitude > 0f)
                    body.transform.position += v * dt;
            }
        }

        // How far over a body's position the top of a solid collider may lie for the body to slide over it as floor.
        const float StepHeight = 0.3f;

        // The velocity without its x or z part where that step would take one of the body's solid colliders deeper
        // into a solid collider with no Rigidbody that rises above a step over the body (a wall, a door, a module):
        // such a collider stops the body, as Unity's walls do; the floor it rests on does not.
        static Vector3 Blocked(Rigidbody body, Vector3 v, float dt, Dictionary<Collider, Rigidbody> owners)
        {
            var own = new List<ColliderShape>();
            Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
            foreach (var pair in owners)
            {
                Collider c = pair.Key;
                if (!ReferenceEquals(pair.Value, body) || c.isTrigger || !c.enabled || !c.gameObject.activeInHierarchy)
                    continue;
                ColliderShape shape = c.Shape();
                own.Add(shape);
                min = Vector3.Min(min, shape.min);
                max = Vector3.Max(max, shape.max);
            }
            Vector3 step = new Vector3(v.x, 0f, v.z) * dt;
            min -= Abs(step);
            max += Abs(step);
            float floor = body.transform.position.y + StepHeight;
            foreach (Collider other in Collider.all)
            {
                if (other.isTrigger || !other.enabled || other.frameAt < 0 || other.isDestroyed || other.go == null || other.go.dormant || owners.ContainsKey(other))
                    continue;
                Vector3 p = other.frame.position;
                float r = other.reach;
                if (p.x + r < min.x || p.x - r > max.x || p.z + r < min.z || p.z - r > max.z || p.y + r < min.y || p.y - r > max.y)
                    continue;
                if (!other.gameObject.activeInHierarchy)
                    continue;
                ColliderShape wall = other.Shape(other.frame);
                if (wall.max.y <= floor)
                    continue;
                foreach (ColliderShape shape in own)
                {
                    if (v.x != 0f && Deeper(shape, wall, new Vector3(step.x, 0f, 0f)))
                        v.x = 0f;
                    if (v.z != 0f && Deeper(shape, wall, new Vector3(0f, 0f, step.z)))
                        v.z = 0f;
                }
            }
            return v;
        }

        // Whether the shape moved by the step overlaps the wall and comes nearer to its centre.
        static bool Deeper(in ColliderShape shape, in ColliderShape wall, Vector3 step)
        {
            return (shape.center + step - wall.center).sqrMagnitude < (shape.center - wall.center).sqrMagnitude
                && ColliderShape.Overlap(shape.Moved(step), wall);
        }

        static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        // The colliders under the body, down to where another body begins.
        static void Own(Transform t, Rigidbody body, Dictionary<Collider, Rigidbody> owners)
        {
            foreach (Component c in t.go.components)
            {
                if (c is Rigidbody && c != body)
                    return;
            }
            foreach (Component c in t.go.components)
            {
                if (c is Collider)
                    owners[(Collider)c] = body;
            }
            foreach (Transform child in t.children)
                Own(child, body, owners);
        }

        static void Send(Contact contact, string phase)
        {
            string message = (contact.trigger ? "OnTrigger" : "OnCollision") + phase;
            Notify(contact.first, contact.firstBody, contact.second, contact.secondBody, message, contact.trigger);
            Notify(contact.second, contact.secondBody, contact.first, contact.firstBody, message, contact.trigger);
        }

        // To the collider's GameObject and to its Rigidbody's where that is another one.
        static void Notify(Collider self, Rigidbody body, Collider other, Rigidbody otherBody, string message, bool trigger)
        {
            if (self == null)
                return;
            object value = trigger ? (object)other : new Collision(other, Velocity(body) - Velocity(otherBody));
            EngineLoop.Deliver(self.gameObject, message, value);
            if (body != null && body.gameObject != self.gameObject)
                EngineLoop.Deliver(body.gameObject, message, value);
        }

        static Vector3 Velocity(Rigidbody body)
        {
            return body != null ? body.velocity : Vector3.zero;
        }
    }
}
