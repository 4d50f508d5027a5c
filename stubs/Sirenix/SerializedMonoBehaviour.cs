// Stand-in for Odin Serializer (Sirenix.OdinInspector.SerializedMonoBehaviour): a plain MonoBehaviour base; not the real library.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
    }
}
