/*
 * Lists the states a camera shake can be in, including inactive.
 */
namespace EZCameraShake
{
    public enum CameraShakeState
    {
        FadingIn,
        FadingOut,
        Sustained,
        Inactive
    }
}
