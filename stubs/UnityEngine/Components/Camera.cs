// Stand-in for UnityEngine.Camera: keeps its settings and projects points with plain perspective math; renders nothing; not the real engine.
using System;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private DepthTextureMode m_DepthTextureMode;
        private float m_Aspect = -1f;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                        return camera;
                }
                return null;
            }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        // Width over height of the screen unless set.
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / Mathf.Max(1, pixelHeight); }
            set { m_Aspect = value; }
        }

        public DepthTextureMode depthTextureMode
        {
            get { return m_DepthTextureMode; }
            set { m_DepthTextureMode = value; }
        }

        /// <summary>
        /// Always the full screen width here; Unity's result also depends on the camera's viewport
        /// rect and target texture.
        /// </summary>
        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        // Screen pixels from the bottom left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Perspective only; this stub has no orthographic mode, which Unity's Camera supports.
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right);
            float y = Vector3.Dot(d, t.up);
            float z = Vector3.Dot(d, t.forward);
            float halfV = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfH = halfV * aspect;
            float depth = Mathf.Abs(z) < 1e-6f ? 1e-6f : z;
            float sx = (x / (depth * halfH) * 0.5f + 0.5f) * pixelWidth;
            float sy = (y / (depth * halfV) * 0.5f + 0.5f) * pixelHeight;
            return new Vector3(sx, sy, z);
        }
    }
}
