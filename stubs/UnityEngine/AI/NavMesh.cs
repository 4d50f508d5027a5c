// Stand-in for UnityEngine.AI.NavMesh and NavMeshHit: with no baked navmesh, every point counts as on it; not the real engine.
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

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            hit.position = sourcePosition;
            hit.normal = Vector3.up;
            hit.distance = 0f;
            hit.mask = 1;
            hit.hit = true;
            return true;
        }
    }
}
