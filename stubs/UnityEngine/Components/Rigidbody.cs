// Stand-in for UnityEngine.Rigidbody: keeps its state; forces change velocity, MovePosition/MoveRotation set the transform; the physics step (Physics) moves it; not the real engine.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyConstraints m_Constraints;
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;
        private bool m_DetectCollisions = true;
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private bool m_Sleeping;

        // Every Rigidbody made, for the physics step.
        internal static readonly System.Collections.Generic.List<Rigidbody> all = new System.Collections.Generic.List<Rigidbody>();

        public Rigidbody()
        {
            all.Add(this);
        }

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = value; }
        }

        public float drag
        {
            get { return m_Drag; }
            set { m_Drag = value; }
        }

        public float angularDrag
        {
            get { return m_AngularDrag; }
            set { m_AngularDrag = value; }
        }

        public bool useGravity
        {
            get { return m_UseGravity; }
            set { m_UseGravity = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public bool detectCollisions
        {
            get { return m_DetectCollisions; }
            set { m_DetectCollisions = value; }
        }

        public RigidbodyConstraints constraints
        {
            get { return m_Constraints; }
            set { m_Constraints = value; }
        }

        public CollisionDetectionMode collisionDetectionMode
        {
            get { return m_CollisionDetection; }
            set { m_CollisionDetection = value; }
        }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; }
        }

        /// <summary>
        /// Sets the transform at once in this stub; Unity applies the move during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        /// <summary>
        /// Sets the rotation at once here; Unity applies it during the next physics step.
        /// </summary>
        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        /// <summary>
        /// Changes velocity at once in this stub, with Force and Acceleration scaled by one fixed
        /// step, whereas Unity gathers the force and applies it in the next physics step. A mass of
        /// zero or less counts as 1, so with mass 2 and a fixed step of 0.02 a Force of (10,0,0)
        /// adds (0.1,0,0).
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic)
                return;
            float m = m_Mass > 0f ? m_Mass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    m_Velocity += force / m * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    m_Velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    m_Velocity += force / m;
                    break;
                case ForceMode.VelocityChange:
                    m_Velocity += force;
                    break;
            }
            m_Sleeping = false;
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddForce(new Vector3(x, y, z), mode);
        }

        // Torque changes the angular velocity the way force changes velocity (unit inertia).
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic)
                return;
            float m = m_Mass > 0f ? m_Mass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    m_AngularVelocity += torque / m * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    m_AngularVelocity += torque * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    m_AngularVelocity += torque / m;
                    break;
                case ForceMode.VelocityChange:
                    m_AngularVelocity += torque;
                    break;
            }
        }

        // Pushes away from the centre, weaker with distance, nothing beyond the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 offset = transform.position - from;
            float distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
                return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = distance > 0f ? offset / distance : Vector3.up;
            AddForce(dir * (explosionForce * falloff), mode);
        }

        /// <summary>
        /// Does nothing in this stub; Unity recalculates the inertia tensor from the body's
        /// colliders.
        /// </summary>
        public void ResetInertiaTensor()
        {
        }

        public void Sleep()
        {
            m_Sleeping = true;
        }

        public void WakeUp()
        {
            m_Sleeping = false;
        }

        public bool IsSleeping()
        {
            return m_Sleeping;
        }
    }
}
