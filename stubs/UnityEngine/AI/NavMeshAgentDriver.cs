// Stand-in helper for UnityEngine.AI: a hidden object that moves every NavMeshAgent once a frame; not part of Unity's API.
namespace UnityEngine.AI
{
    internal sealed class NavMeshAgentDriver : MonoBehaviour
    {
        private static NavMeshAgentDriver instance;

        internal static void Ensure()
        {
            if (instance != null)
                return;
            var go = new GameObject("NavMeshAgentDriver");
            instance = go.AddComponent<NavMeshAgentDriver>();
            DontDestroyOnLoad(go);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (var agent in FindObjectsOfType<NavMeshAgent>())
                agent.Step(dt);
        }
    }
}
