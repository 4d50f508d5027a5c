// Stand-in for UnityEngine.ParticleSystem and its modules: settings and play state kept, no particles simulated; not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        Edge = 12,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14
    }

    public enum ParticleSystemMeshShapeType
    {
        Vertex = 0,
        Edge = 1,
        Triangle = 2
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 velocity { get; set; }
        public Component colliderComponent { get; set; }
    }

    public static class ParticlePhysicsExtensions
    {
        // Collisions are the engine's to find; none are reported here.
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [System.Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = constant;
                m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            /// <summary>
            /// Curve and TwoCurves can be selected, but no curves are stored, so such a value still
            /// carries only the two constants. In Unity these modes read AnimationCurve data.
            /// </summary>
            public ParticleSystemCurveMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public float constant
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float constantMin
            {
                get { return m_ConstantMin; }
                set { m_ConstantMin = value; }
            }

            public float constantMax
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [System.Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Color m_ColorMin;
            [SerializeField] private Color m_ColorMax;
            [SerializeField] private Gradient m_Gradient;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = color;
                m_ColorMax = color;
                m_Gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_ColorMin = Color.white;
                m_ColorMax = Color.white;
                m_Gradient = gradient;
            }

            /// <summary>
            /// Only one gradient is stored, so TwoGradients has no second gradient to use. Unity
            /// keeps a separate gradientMin and gradientMax for that mode.
            /// </summary>
            public ParticleSystemGradientMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public Color color
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Color colorMin
            {
                get { return m_ColorMin; }
                set { m_ColorMin = value; }
            }

            public Color colorMax
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Gradient gradient
            {
                get { return m_Gradient; }
                set { m_Gradient = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        // The modules are views onto this system's settings, so a copy of a module still writes here.
        [System.Serializable]
        private class Settings
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotationZ = 0f;
            public MinMaxGradient startColor = new MinMaxGradient(new Gradient()) { mode = ParticleSystemGradientMode.Color };

            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;

            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public MeshRenderer shapeMeshRenderer;
            public ParticleSystemMeshShapeType meshShapeType = ParticleSystemMeshShapeType.Vertex;
            public bool useMeshColors = true;

            public bool sheetEnabled;
            public int numTilesX = 1;
            public int numTilesY = 1;
            public MinMaxCurve frameOverTime = 0f;

            public bool limitVelocityEnabled;
            public MinMaxCurve limit = 1f;
            public float dampen;

            public bool sizeOverLifetimeEnabled;

            public readonly List<Component> triggerColliders = new List<Component>();
        }

        public struct MainModule
        {
            private readonly Settings s;

            internal MainModule(ParticleSystem ps)
            {
                s = ps.Data;
            }

            public float duration
            {
                get { return s.duration; }
                set { s.duration = value; }
            }

            public bool loop
            {
                get { return s.loop; }
                set { s.loop = value; }
            }

            public bool playOnAwake
            {
                get { return s.playOnAwake; }
                set { s.playOnAwake = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return s.startLifetime; }
                set { s.startLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return s.startSpeed; }
                set { s.startSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return s.startSize; }
                set { s.startSize = value; }
            }

            public MinMaxCurve startRotationZ
            {
                get { return s.startRotationZ; }
                set { s.startRotationZ = value; }
            }

            public MinMaxGradient startColor
            {
                get { return s.startColor; }
                set { s.startColor = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly Settings s;

            internal EmissionModule(ParticleSystem ps)
            {
                s = ps.Data;
            }

            public bool enabled
            {
                get { return s.emissionEnabled; }
                set { s.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return s.rateOverTime; }
                set { s.rateOverTime = value; }
            }
        }

        public struct ShapeModule
        {
            private readonly Settings s;

            internal ShapeModule(ParticleSystem ps)
            {
                s = ps.Data;
            }

            public bool enabled
            {
                get { return s.shapeEnabled; }
                set { s.shapeEnabled = value; }
            }

            public ParticleSystemShapeType shapeType
            {
                get { return s.shapeType; }
                set { s.shapeType = value; }
            }

            public MeshRenderer meshRenderer
            {
                get { return s.shapeMeshRenderer; }
                set { s.shapeMeshRenderer = value; }
            }

            public ParticleSystemMeshShapeType meshShapeType
            {
                get { return s.meshShapeType; }
                set { s.meshShapeType = value; }
            }

            public bool useMeshColors
            {
                get { return s.useMeshColors; }
                set { s.useMeshColors = value; }
            }
        }

        public struct TextureSheetAnimationModule
        {
            private readonly Settings s;

            internal TextureSheetAnimationModule(ParticleSystem ps)
            {
                s = ps.Data;
            }

            public bool enabled
            {
                get { return s.sheetEnabled; }
                set { s.sheetEnabled = value; }
            }

            public int numTilesX
            {
                get { return s.numTilesX; }
                set { s.numTilesX = value; }
            }

            public int numTilesY
            {
                get { return s.numTilesY; }
                set { s.numTilesY = value; }
            }

            public MinMaxCurve frameOverTime
            {
                get { return s.frameOverTime; }
                set { s.frameOverTime = value; }
            }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            private readonly Settings s;

            internal LimitVelocityOverLifetimeModule(ParticleSystem ps)
            {
                s = ps.Data;
            }

            public bool enabled
            {
                get { return s.limitVelocityEnabled; }
                set { s.limitVelocityEnabled = value; }
            }

            public MinMaxCurve limit
            {
                get { return s.limit; }
                set { s.limit = value; }
            }

            public float dampen
            {
                get { return s.dampen; }
                set { s.dampen = value; }
            }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly Settings s;

            internal SizeOverLifetimeModule(ParticleSystem ps)
            {
                s = ps.Data;
            }

            public bool enabled
            {
                get { return s.sizeOverLifetimeEnabled; }
                set { s.sizeOverLifetimeEnabled = value; }
            }
        }

        public struct TriggerModule
        {
            private readonly Settings s;

            internal TriggerModule(ParticleSystem ps)
            {
                s = ps.Data;
            }

            public void SetCollider(int index, Component collider)
            {
                while (s.triggerColliders.Count <= index)
                    s.triggerColliders.Add(null);
                s.triggerColliders[index] = collider;
            }

            public Component GetCollider(int index)
            {
                return index < s.triggerColliders.Count ? s.triggerColliders[index] : null;
            }
        }

        [SerializeField] private Settings m_Data;
        private bool m_Playing;
        private bool m_Paused;

        private Settings Data
        {
            get
            {
                if (m_Data == null)
                    m_Data = new Settings();
                return m_Data;
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public TextureSheetAnimationModule textureSheetAnimation
        {
            get { return new TextureSheetAnimationModule(this); }
        }

        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime
        {
            get { return new LimitVelocityOverLifetimeModule(this); }
        }

        public SizeOverLifetimeModule sizeOverLifetime
        {
            get { return new SizeOverLifetimeModule(this); }
        }

        public TriggerModule trigger
        {
            get { return new TriggerModule(this); }
        }

        public bool isPlaying
        {
            get { return m_Playing && !m_Paused; }
        }

        /// <summary>
        /// This takes no withChildren argument and changes only this system's flags. Unity's Play
        /// also starts child particle systems by default.
        /// </summary>
        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause()
        {
            m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        /// <summary>
        /// The body is empty because no particles are kept. Unity removes all live particles here.
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// The body is empty, so no particle ever exists. Unity emits count particles at once, even
        /// when the system is not playing.
        /// </summary>
        public void Emit(int count)
        {
        }
    }
}
