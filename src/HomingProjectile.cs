using UnityEngine;

/// <summary>
/// Steers the parent object toward a Vulnerable in this trigger.
/// </summary>
public class HomingProjectile : MonoBehaviour
{
    [HideInInspector]
    public float lerp; //The effect of the homing behavior. Range: 0 to not change flight. 1 to turn directly upon target.

    private void OnTriggerStay(Collider other)
    {
        // A lerp of 0 or below disables homing.
        if (lerp <= 0f)
        {
            return;
        }

        Vulnerable vulnerable = other.GetComponent<Vulnerable>();

        if (vulnerable != null)
        {
            // Homing is skipped when something on physics layer 12 lies on the straight line to
            // the target.
            int layerMask = 1 << 12;
            Ray ray = new Ray(transform.parent.position, (other.transform.position - transform.parent.position).normalized);
            float distance = Vector3.Distance(other.transform.position, transform.parent.position);

            if (Physics.Raycast(ray, distance, layerMask))
            {
                return;
            }

            Vector3 lookForward = other.transform.position - transform.parent.position; //Change this vector to interpolate between current and to-be rotation
            //Geometry must be rotated differently from the GameObject that holds this script, thus we rotate the parent

            Quaternion rotationNow = transform.parent.rotation; //Current Rotation
            Quaternion targetRotation = Quaternion.LookRotation(lookForward, Vector3.up); //Target Rotation

            // Applied every physics step while the target stays inside, so the turn builds up over
            // time.
            transform.parent.rotation = Quaternion.Lerp(rotationNow, targetRotation, lerp);
        }
    }
}
