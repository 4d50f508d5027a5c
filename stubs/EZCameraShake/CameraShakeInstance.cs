// Stand-in for EZ Camera Shake (CameraShakeInstance): one shake with fade in/out; not the real library.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShakeInstance
    {
        public float Magnitude;
        public float Roughness;
        public Vector3 PositionInfluence;
        public Vector3 RotationInfluence;
        public bool DeleteOnInactive = true;

        private float scaleMagnitude = 1f;
        private float fadeInDuration;
        private float fadeOutDuration;
        private float fade;
        private bool sustain;
        // A one-shot fades out once it has faded in.
        private bool oneShot;
        private float tick;
        private readonly float seed;

        // A shake that fades in over fadeInTime and then out over fadeOutTime.
        public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            Magnitude = magnitude;
            Roughness = roughness;
            fadeInDuration = fadeInTime;
            fadeOutDuration = fadeOutTime;
            oneShot = true;
            sustain = fadeInTime > 0;
            fade = fadeInTime > 0 ? 0f : 1f;
            seed = Random.Range(-100f, 100f);
        }

        // A shake that lasts until it is faded out.
        public CameraShakeInstance(float magnitude, float roughness)
        {
            Magnitude = magnitude;
            Roughness = roughness;
            sustain = true;
            seed = Random.Range(-100f, 100f);
        }

        public float ScaleMagnitude
        {
            get { return scaleMagnitude; }
            set { scaleMagnitude = value; }
        }

        public CameraShakeState CurrentState
        {
            get
            {
                if (sustain && fade < 1f && fadeInDuration > 0)
                    return CameraShakeState.FadingIn;
                if (!sustain && fade > 0f)
                    return CameraShakeState.FadingOut;
                if (sustain || fade > 0f)
                    return CameraShakeState.Sustained;
                return CameraShakeState.Inactive;
            }
        }

        public void StartFadeOut(float fadeOutTime)
        {
            if (fadeOutTime <= 0)
                fade = 0f;
            fadeOutDuration = fadeOutTime;
            fadeInDuration = 0f;
            sustain = false;
        }

        public void StartFadeIn(float fadeInTime)
        {
            if (fadeInTime <= 0)
                fade = 1f;
            fadeInDuration = fadeInTime;
            fadeOutDuration = 0f;
            sustain = true;
            oneShot = false;
        }

        // Advances the shake by a frame and returns its offset, -1 to 1 per axis times the
        // magnitude and fade.
        public Vector3 UpdateShake()
        {
            float dt = Time.deltaTime;
            if (sustain && fadeInDuration > 0 && fade < 1f)
            {
                fade = Mathf.Min(1f, fade + dt / fadeInDuration);
            }
            else if (sustain && oneShot)
            {
                sustain = false;
            }
            else if (!sustain)
            {
                fade = fadeOutDuration > 0 ? Mathf.Max(0f, fade - dt / fadeOutDuration) : 0f;
            }

            tick += dt * Roughness * (sustain ? 1f : fade);
            Vector3 noise = new Vector3(Noise(tick, seed), Noise(tick, seed + 31f), Noise(tick, seed + 67f));
            return noise * Magnitude * scaleMagnitude * fade;
        }

        // Smooth noise in -1..1 from two sines.
        private static float Noise(float t, float offset)
        {
            return (Mathf.Sin(t * 1.7f + offset) + Mathf.Sin(t * 3.1f + offset * 1.3f) * 0.5f) / 1.5f;
        }
    }
}
