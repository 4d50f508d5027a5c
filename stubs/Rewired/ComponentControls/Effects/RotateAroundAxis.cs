// Stand-in for Rewired (Rewired.ComponentControls.Effects): the rotation effect component, plain; not the real library.
using UnityEngine;

namespace Rewired.ComponentControls.Effects
{
    public class RotateAroundAxis : MonoBehaviour
    {
        public float fastRotationSpeed;
    }
}
