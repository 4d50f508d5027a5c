// Stand-in for Rewired (Rewired.UI.ControlMapper): the remapping screen component, plain; not the real library.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
    }
}
