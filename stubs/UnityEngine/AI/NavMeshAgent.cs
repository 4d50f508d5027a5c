// Stand-in for UnityEngine.AI.NavMeshAgent: moves its transform straight toward the destination at its speed each frame; no navmesh; not the real engine.
namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_Acceleration = 8f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private float m_BaseOffset;
        [SerializeField] private bool m_UpdateRotation = true;

        private Vector3 m_Destination;
        private Vector3 m_Velocity;
        private float m_RemainingDistance;
        private bool m_HasPath;
        private bool m_IsStopped;

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float angularSpeed
        {
            get { return m_AngularSpeed; }
            set { m_AngularSpeed = value; }
        }

        public float acceleration
        {
            get { return m_Acceleration; }
            set { m_Acceleration = value; }
        }

        public float stoppingDistance
        {
            get { return m_StoppingDistance; }
            set { m_StoppingDistance = value; }
        }

        public float baseOffset
        {
            get { return m_BaseOffset; }
            set { m_BaseOffset = value; }
        }

        public bool updateRotation
        {
            get { return m_UpdateRotation; }
            set { m_UpdateRotation = value; }
        }

        public Vector3 destination
        {
            get { return m_HasPath ? m_Destination : transform.position; }
            set { SetDestination(value); }
        }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float remainingDistance
        {
            get { return m_RemainingDistance; }
        }

        public bool hasPath
        {
            get { return m_HasPath; }
        }

        // Paths are straight lines, found at once.
        public bool pathPending
        {
            get { return false; }
        }

        public bool isStopped
        {
            get { return m_IsStopped; }
            set { m_IsStopped = value; }
        }

        public bool isOnNavMesh
        {
            get { return true; }
        }

        // As in Unity, only an active, enabled agent takes a destination.
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
                return false;
            m_Destination = target;
            m_HasPath = true;
            m_RemainingDistance = Remaining(Vector3.Distance(transform.position, target));
            NavMeshAgentDriver.Ensure();
            return true;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            m_Velocity = Vector3.zero;
            m_RemainingDistance = 0f;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        // Nothing blocks a straight line when there is no navmesh: the ray reaches the target.
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit)
        {
            hit = new NavMeshHit();
            hit.position = targetPosition;
            hit.distance = Vector3.Distance(transform.position, targetPosition);
            hit.hit = false;
            return false;
        }

        private const float ArriveTolerance = 1e-3f;

        // Float noise must not leave an agent a hair beyond its stopping distance.
        private float Remaining(float distance)
        {
            return distance > m_StoppingDistance && distance - m_StoppingDistance <= ArriveTolerance ? m_StoppingDistance : distance;
        }

        // One frame of movement, called by the driver.
        internal void Step(float deltaTime)
        {
            if (!isActiveAndEnabled)
            {
                // A disabled agent drops its path, as in Unity.
                if (!enabled && m_HasPath)
                    ResetPath();
                return;
            }
            if (!m_HasPath)
                return;

            Vector3 offset = m_Destination - transform.position;
            float distance = offset.magnitude;
            if (m_IsStopped || deltaTime <= 0f)
            {
                m_Velocity = Vector3.zero;
                m_RemainingDistance = Remaining(distance);
                return;
            }

            // Within the tolerance of its stopping distance the agent has arrived and stands still.
            float ahead = distance - m_StoppingDistance;
            float travel = Mathf.Min(m_Speed * deltaTime, ahead);
            if (ahead <= ArriveTolerance || travel <= 0f)
            {
                m_Velocity = Vector3.zero;
                m_RemainingDistance = Remaining(distance);
                if (distance <= ArriveTolerance)
                {
                    transform.position = m_Destination;
                    m_RemainingDistance = 0f;
                    m_HasPath = false;
                }
                return;
            }

            Vector3 dir = offset / distance;
            // The last step lands on the destination itself, as Unity's agent reaches its path end.
            transform.position = travel >= distance ? m_Destination : transform.position + dir * travel;
            m_Velocity = dir * (travel / deltaTime);
            m_RemainingDistance = Remaining(distance - travel);

            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (m_UpdateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
