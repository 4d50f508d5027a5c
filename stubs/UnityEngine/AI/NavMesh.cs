// Stand-in for UnityEngine.AI.NavMesh and NavMeshHit: the navmesh is the walkable triangles NavMeshSurface.BuildNavMesh baked; a point
// samples to the nearest point on them, and while nothing is baked every point counts as on it; a path (NavMeshAgent) runs straight
// where the line stays over the triangles and else through the edges two triangles share, and ends at the reachable point of them nearest to
// its destination; the agent radius only keeps sampled points, and a path end moved onto the navmesh, off its outer edges; no areas; not the real engine.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // One walkable triangle, its neighbours across the edges it shares and the middle of each such edge.
        sealed class Triangle
        {
            internal Vector3 a, b, c;
            internal readonly List<Triangle> neighbours = new List<Triangle>();
            internal readonly List<Vector3> portals = new List<Vector3>();
        }

        // The radius of the default agent type the surfaces bake for: a sampled point keeps this far from the navmesh's outer edges.
        const float AgentRadius = 0.5f;
        const float CellSize = 2f;
        const float StepLength = 0.25f;

        // What each surface baked, three corners a triangle; the triangles and a grid of them over x and z are made again after a change.
        static readonly List<List<Vector3>> baked = new List<List<Vector3>>();
        static List<Triangle> triangles;
        static Dictionary<(int, int), List<Triangle>> grid;
        static List<(Vector3 a, Vector3 b, Vector3 inward)> outline;
        static Dictionary<(int, int, int), Vector3> welded;

        internal static void Add(List<Vector3> corners)
        {
            baked.Add(corners);
            triangles = null;
        }

        internal static void Remove(List<Vector3> corners)
        {
            baked.Remove(corners);
            triangles = null;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            Vector3 position = sourcePosition;
            if (Triangles().Count > 0 && (Nearest(sourcePosition, out position) == null || Vector3.Distance(position = Inset(position), sourcePosition) > maxDistance))
                return false;
            hit.position = position;
            hit.normal = Vector3.up;
            hit.distance = Vector3.Distance(position, sourcePosition);
            hit.mask = 1;
            hit.hit = true;
            return true;
        }

        // The corners an agent at from walks to reach to, the last one the end of its path: to itself where it lies on the
        // navmesh, else the navmesh point nearest to it, or, when no triangle joins to that of to, the nearest point it can reach.
        internal static List<Vector3> Corners(Vector3 from, Vector3 to)
        {
            var corners = new List<Vector3> { to };
            if (Triangles().Count == 0 || Clear(from, to))
                return corners;
            Triangle start = Nearest(from, out _);
            Triangle end = Nearest(to, out Vector3 near);
            var cost = new Dictionary<Triangle, float> { [start] = 0f };
            var entry = new Dictionary<Triangle, Vector3> { [start] = from };
            var previous = new Dictionary<Triangle, Triangle>();
            var open = new List<Triangle> { start };
            while (open.Count > 0)
            {
                Triangle t = open[0];
                foreach (Triangle o in open)
                    if (cost[o] < cost[t])
                        t = o;
                open.Remove(t);
                if (t == end)
                    break;
                for (int i = 0; i < t.neighbours.Count; i++)
                {
                    Triangle n = t.neighbours[i];
                    float c = cost[t] + Vector3.Distance(entry[t], t.portals[i]);
                    if (cost.TryGetValue(n, out float old) && old <= c)
                        continue;
                    cost[n] = c;
                    entry[n] = t.portals[i];
                    previous[n] = t;
                    if (!open.Contains(n))
                        open.Add(n);
                }
            }
            Vector3 last = OnNavMesh(to) ? to : Inset(near);
            if (!cost.ContainsKey(end))
            {
                float best = float.PositiveInfinity;
                foreach (Triangle t in cost.Keys)
                {
                    Vector3 p = Closest(t, to);
                    if (Vector3.Distance(p, to) < best)
                    {
                        best = Vector3.Distance(p, to);
                        end = t;
                        last = Inset(p);
                    }
                }
            }
            var points = new List<Vector3> { last };
            for (Triangle t = end; t != start; t = previous[t])
                points.Insert(0, entry[t]);
            points.Insert(0, from);

            // Each corner is the farthest point of the path the last one sees in a straight line over the navmesh.
            corners.Clear();
            for (int i = 0; i < points.Count - 1;)
            {
                int j = i + 1;
                while (j + 1 < points.Count && Clear(points[i], points[j + 1]))
                    j++;
                corners.Add(points[j]);
                i = j;
            }
            return corners;
        }

        static List<Triangle> Triangles()
        {
            if (triangles != null)
                return triangles;
            triangles = new List<Triangle>();
            grid = new Dictionary<(int, int), List<Triangle>>();
            outline = new List<(Vector3, Vector3, Vector3)>();
            welded = new Dictionary<(int, int, int), Vector3>();
            var edges = new Dictionary<((int, int, int), (int, int, int)), List<Triangle>>();
            foreach (List<Vector3> corners in baked)
            {
                for (int i = 0; i + 2 < corners.Count; i += 3)
                {
                    var t = new Triangle { a = corners[i], b = corners[i + 1], c = corners[i + 2] };
                    triangles.Add(t);
                    Vector3 min = Vector3.Min(t.a, Vector3.Min(t.b, t.c)), max = Vector3.Max(t.a, Vector3.Max(t.b, t.c));
                    for (int x = Cell(min.x); x <= Cell(max.x); x++)
                        for (int z = Cell(min.z); z <= Cell(max.z); z++)
                        {
                            if (!grid.TryGetValue((x, z), out var cell))
                                grid[(x, z)] = cell = new List<Triangle>();
                            cell.Add(t);
                        }
                    foreach (var (p, q) in new[] { (t.a, t.b), (t.b, t.c), (t.c, t.a) })
                    {
                        var (kp, kq) = (Key(p), Key(q));
                        var key = kp.CompareTo(kq) < 0 ? (kp, kq) : (kq, kp);
                        if (!edges.TryGetValue(key, out var shared))
                            edges[key] = shared = new List<Triangle>();
                        foreach (Triangle other in shared)
                        {
                            t.neighbours.Add(other);
                            t.portals.Add((p + q) / 2f);
                            other.neighbours.Add(t);
                            other.portals.Add((p + q) / 2f);
                        }
                        shared.Add(t);
                    }
                }
            }
            foreach (var pair in edges)
            {
                if (pair.Value.Count != 1)
                    continue;
                Triangle t = pair.Value[0];
                Vector3 a = Point(pair.Key.Item1), b = Point(pair.Key.Item2), centre = (t.a + t.b + t.c) / 3f;
                Vector3 inward = new Vector3(a.z - b.z, 0f, b.x - a.x).normalized;
                if (Vector3.Dot(centre - a, inward) < 0f)
                    inward = -inward;
                outline.Add((a, b, inward));
            }
            return triangles;
        }

        static int Cell(float v)
        {
            return Mathf.FloorToInt(v / CellSize);
        }

        // A corner's key in centimetres; a corner within a millimetre of one already keyed (across a rounding boundary) takes its key,
        // so tiles that meet share their edges.
        static (int, int, int) Key(Vector3 p)
        {
            var key = (Mathf.RoundToInt(p.x * 100f), Mathf.RoundToInt(p.y * 100f), Mathf.RoundToInt(p.z * 100f));
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                    for (int z = -1; z <= 1; z++)
                    {
                        var near = (key.Item1 + x, key.Item2 + y, key.Item3 + z);
                        if (welded.TryGetValue(near, out Vector3 q) && Vector3.Distance(p, q) < 0.001f)
                            return near;
                    }
            welded.TryAdd(key, p);
            return key;
        }

        static Vector3 Point((int, int, int) key)
        {
            return new Vector3(key.Item1 / 100f, key.Item2 / 100f, key.Item3 / 100f);
        }

        // The point moved away from the outer edges it lies closer to than the agent radius, as the bake erodes the navmesh
        // by it; where the navmesh is too narrow for that the point stays.
        static Vector3 Inset(Vector3 p)
        {
            Vector3 q = p;
            foreach (var (a, b, inward) in outline)
            {
                Vector3 ab = new Vector3(b.x - a.x, 0f, b.z - a.z);
                float along = Vector3.Dot(new Vector3(q.x - a.x, 0f, q.z - a.z), ab) / ab.sqrMagnitude;
                float inside = Vector3.Dot(new Vector3(q.x - a.x, 0f, q.z - a.z), inward);
                if (along >= 0f && along <= 1f && inside > -0.01f && inside < AgentRadius)
                    q += inward * (AgentRadius - inside);
            }
            return OnNavMesh(q) ? q : p;
        }

        // Whether the line from one point to the other stays over the triangles, looked at from above.
        static bool Clear(Vector3 from, Vector3 to)
        {
            int steps = Mathf.CeilToInt(Vector2.Distance(new Vector2(from.x, from.z), new Vector2(to.x, to.z)) / StepLength);
            for (int i = 0; i <= steps; i++)
            {
                if (!OnNavMesh(steps == 0 ? from : Vector3.Lerp(from, to, (float)i / steps)))
                    return false;
            }
            return true;
        }

        // Whether a triangle lies under the point, looked at from above.
        static bool OnNavMesh(Vector3 p)
        {
            return grid.TryGetValue((Cell(p.x), Cell(p.z)), out var cell) && cell.Exists(t => Over(t, p, out _));
        }

        // Whether p lies over the triangle, looked at from above, and the height of the triangle there.
        static bool Over(Triangle t, Vector3 p, out float height)
        {
            height = 0f;
            float area = Cross(t.a, t.b, t.c);
            if (Mathf.Abs(area) < 1e-6f)
                return false;
            float wa = Cross(p, t.b, t.c) / area, wb = Cross(p, t.c, t.a) / area, wc = 1f - wa - wb;
            const float e = -1e-4f;
            if (wa < e || wb < e || wc < e)
                return false;
            height = wa * t.a.y + wb * t.b.y + wc * t.c.y;
            return true;
        }

        static float Cross(Vector3 o, Vector3 u, Vector3 v)
        {
            return (u.x - o.x) * (v.z - o.z) - (u.z - o.z) * (v.x - o.x);
        }

        // The triangle with the point nearest to p, and that point.
        static Triangle Nearest(Vector3 p, out Vector3 nearest)
        {
            Triangle found = null;
            nearest = p;
            float best = float.PositiveInfinity;
            foreach (Triangle t in Triangles())
            {
                Vector3 q = Closest(t, p);
                float d = (q - p).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    found = t;
                    nearest = q;
                }
            }
            return found;
        }

        static Vector3 Closest(Triangle t, Vector3 p)
        {
            if (Over(t, p, out float height))
                return new Vector3(p.x, height, p.z);
            Vector3 best = Closest(t.a, t.b, p);
            foreach (Vector3 q in new[] { Closest(t.b, t.c, p), Closest(t.c, t.a, p) })
                if ((q - p).sqrMagnitude < (best - p).sqrMagnitude)
                    best = q;
            return best;
        }

        static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-8f));
        }
    }
}
