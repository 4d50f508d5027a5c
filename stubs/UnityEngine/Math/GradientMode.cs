// Stand-in for UnityEngine.GradientMode: how a Gradient blends between its keys; not the real engine.
namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }
}
