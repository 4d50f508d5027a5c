// Stand-in for UnityEngine.AI.NavMeshAgent: moves its transform at its speed each frame along the corners of its path (NavMesh.Corners:
// straight to the destination, or around what the baked navmesh leaves out); not the real engine.
using System.Collections.Generic;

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
        private readonly List<Vector3> m_Corners = new List<Vector3>();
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
            m_Corners.Clear();
            m_Corners.AddRange(NavMesh.Corners(transform.position, target));
            m_RemainingDistance = Remaining(PathLength());
            NavMeshAgentDriver.Ensure();
            return true;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            m_Corners.Clear();
            m_Velocity = Vector3.zero;
            m_RemainingDistance = 0f;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        // The ray is not traced over the navmesh: nothing blocks it, it reaches the target.
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit)
        {
            hit = new NavMeshHit();
            hit.position = targetPosition;
            hit.distance = Vector3.Distance(transform.position, targetPosition);
            hit.hit = false;
            return false;
        }

        // How far the agent still has to walk along its corners.
        private float PathLength()
        {
            float length = 0f;
            Vector3 from = transform.position;
            foreach (Vector3 corner in m_Corners)
            {
                length += Vector3.Distance(from, corner);
                from = corner;
            }
            return length;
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

            float distance = PathLength();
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
                    transform.position = m_Corners[m_Corners.Count - 1];
                    m_RemainingDistance = 0f;
                    m_HasPath = false;
                }
                return;
            }

            // The step passes the corners it reaches; the last step lands on the path's end itself, as Unity's agent reaches it.
            Vector3 dir = Vector3.zero;
            for (float left = travel; ; m_Corners.RemoveAt(0))
            {
                Vector3 offset = m_Corners[0] - transform.position;
                float d = offset.magnitude;
                if (d > 0f)
                    dir = offset / d;
                if (left < d || m_Corners.Count == 1)
                {
                    transform.position = left >= d ? m_Corners[0] : transform.position + dir * left;
                    break;
                }
                transform.position = m_Corners[0];
                left -= d;
            }
            m_Velocity = dir * (travel / deltaTime);
            m_RemainingDistance = Remaining(distance - travel);

            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (m_UpdateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
