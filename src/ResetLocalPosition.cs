/*
 * Every frame, forces this object's local position and rotation to the set values, overriding any
 * other movement.
 */
using UnityEngine;

public class ResetLocalPosition : MonoBehaviour
{
    public Vector3 localPosition = new(0.293f, -0.07f, 0.647f);
    public Vector3 localRotation = new(-4.547f, 183.422f, -86.633f);

    private void Update()
    {
        transform.localPosition = localPosition;
        transform.localEulerAngles = localRotation;
    }
}
