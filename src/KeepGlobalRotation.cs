/*
 * Resets the object's world rotation to identity every frame, cancelling any parent rotation.
 */
using UnityEngine;

public class KeepGlobalRotation : MonoBehaviour
{
    void Update()
    {
        transform.rotation = Quaternion.identity;
    }
}
