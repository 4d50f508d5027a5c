/*
 * When a non-trigger collider with a Rigidbody enters this trigger, the body floats without
 * gravity, drag or constraints for LostInSpaceTime seconds, then comes back upright and still.
 */
using System.Collections;
using UnityEngine;

public class SpaceDrift : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        // Trigger colliders are ignored, so only solid colliders start a drift.
        if (other.isTrigger)
        {
            return;
        }

        Rigidbody rb = other.GetComponent<Rigidbody>();

        if (rb != null)
        {
            StartCoroutine( Kill(rb) );
        }
    }

    IEnumerator Kill(Rigidbody rb)
    {
        rb.SendMessage("Adrift", SendMessageOptions.DontRequireReceiver);

        float originalDrag = rb.drag;
        float originalAngularDrag = rb.angularDrag;
        RigidbodyConstraints originalConstraints = rb.constraints;
        
        rb.useGravity = false;
        rb.drag = 0;
        rb.angularDrag = 0;
        rb.constraints = RigidbodyConstraints.None;
        
        yield return new WaitForSeconds( GameValues.Instance.LostInSpaceTime );
        
        // Unity reports a destroyed Rigidbody as null; if gravity was turned back on during the
        // wait, the body is left as it is.
        if (rb != null && !rb.useGravity)
        {
            rb.drag = originalDrag;
            rb.angularDrag = originalAngularDrag;
            rb.constraints = originalConstraints;

            // Keeps only this object's yaw, so the body comes back level.
            rb.transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.useGravity = true;
            
            rb.SendMessage("LostInSpace", SendMessageOptions.DontRequireReceiver);
        }
    }
}
