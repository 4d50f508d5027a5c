// Stand-in for UnityEngine.GL immediate-mode drawing: every call is a no-op; not the real engine.
namespace UnityEngine
{
    public sealed class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void MultiTexCoord(int unit, Vector3 v)
        {
        }

        public static void MultiTexCoord2(int unit, float x, float y)
        {
        }
    }
}
