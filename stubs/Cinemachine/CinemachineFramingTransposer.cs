// Stand-in for Cinemachine (CinemachineFramingTransposer): body stage that keeps its settings; not the real library.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFramingTransposer : MonoBehaviour
    {
        public float m_CameraDistance = 10f;
    }
}
