// Stand-in for Cinemachine (CinemachineVirtualCamera): keeps its targets; no camera driving; not the real library.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        [SerializeField] private Transform m_Follow;
        [SerializeField] private Transform m_LookAt;

        public Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        public Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        // The pipeline stages (body, aim...) are components on the camera's GameObject here.
        public T GetCinemachineComponent<T>() where T : MonoBehaviour
        {
            return GetComponent<T>();
        }
    }
}
