/*
 * Per-axis Vector3 helpers: damped Euler-angle smoothing and component-wise multiplication.
 */
using UnityEngine;

namespace EZCameraShake
{
    public class CameraUtilities
    {
        public static Vector3 SmoothDampEuler(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime)
        {
            Vector3 result = default(Vector3);
            // SmoothDampAngle wraps at 360, so an x moving from 350 to 10 travels 20 degrees, not
            // 340; callers must keep the same velocity vector between frames.
            result.x = Mathf.SmoothDampAngle(current.x, target.x, ref velocity.x, smoothTime);
            result.y = Mathf.SmoothDampAngle(current.y, target.y, ref velocity.y, smoothTime);
            result.z = Mathf.SmoothDampAngle(current.z, target.z, ref velocity.z, smoothTime);
            return result;
        }

        public static Vector3 MultiplyVectors(Vector3 v, Vector3 w)
        {
            // v is a struct copy, so the caller's vector is unchanged; (1,2,3) by (2,0,-1) gives
            // (2,0,-3).
            v.x *= w.x;
            v.y *= w.y;
            v.z *= w.z;
            return v;
        }
    }
}
