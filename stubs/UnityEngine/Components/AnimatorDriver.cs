// Stand-in helper for UnityEngine.Animator: a hidden object that runs every active animator's controller once a frame,
// after the scripts' Update as Unity evaluates animators; not part of Unity's API.
namespace UnityEngine
{
    [DefaultExecutionOrder(int.MaxValue)]
    internal sealed class AnimatorDriver : MonoBehaviour
    {
        private static AnimatorDriver instance;

        internal static void Ensure()
        {
            if (instance != null)
                return;
            var go = new GameObject("AnimatorDriver");
            instance = go.AddComponent<AnimatorDriver>();
            DontDestroyOnLoad(go);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (var animator in FindObjectsOfType<Animator>())
                animator.Tick(dt);
        }
    }
}
