// Stand-in for EZ Camera Shake (CameraShaker): sums the running shakes into the camera's local offset; not the real library.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;

        private static readonly Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        private static readonly Vector3 DefaultRotInfluence = new Vector3(1, 1, 1);

        private readonly List<CameraShakeInstance> shakes = new List<CameraShakeInstance>();
        private Vector3 appliedPosition;
        private Vector3 appliedRotation;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Unlike EZ Camera Shake, which sets the local position and rotation to its rest offsets
        /// plus the summed shake each frame, this stub adds only the change.
        /// </summary>
        private void LateUpdate()
        {
            Vector3 position = Vector3.zero;
            Vector3 rotation = Vector3.zero;
            for (int i = shakes.Count - 1; i >= 0; i--)
            {
                CameraShakeInstance shake = shakes[i];
                if (shake.CurrentState == CameraShakeState.Inactive && shake.DeleteOnInactive)
                {
                    shakes.RemoveAt(i);
                    continue;
                }
                Vector3 offset = shake.UpdateShake();
                position += CameraUtilities.MultiplyVectors(offset, shake.PositionInfluence);
                rotation += CameraUtilities.MultiplyVectors(offset, shake.RotationInfluence);
            }

            // Only this frame's change is applied, so whatever else moves the camera is kept.
            transform.localPosition += position - appliedPosition;
            transform.localEulerAngles += rotation - appliedRotation;
            appliedPosition = position;
            appliedRotation = rotation;
        }

        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime, Vector3 posInfluence, Vector3 rotInfluence)
        {
            CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime);
            shake.PositionInfluence = posInfluence;
            shake.RotationInfluence = rotInfluence;
            shakes.Add(shake);
            return shake;
        }

        // A sustained shake; it runs until StartFadeOut is called on it.
        public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime)
        {
            CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness);
            shake.PositionInfluence = DefaultPosInfluence;
            shake.RotationInfluence = DefaultRotInfluence;
            shake.StartFadeIn(fadeInTime);
            shakes.Add(shake);
            return shake;
        }
    }
}
