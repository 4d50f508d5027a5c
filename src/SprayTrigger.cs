/*
 * A trigger volume that keeps spray.inReach listing the root objects of constructables and of
 * player characters other than the holder that touch it, removing them on exit. Spray.GetClosest
 * chooses from this list.
 */
using UnityEngine;

public class SprayTrigger : MonoBehaviour
{
    public Spray spray;

    private void OnTriggerStay(Collider collider)
    {
        // Nothing is added while the spray is not held.
        if (!spray.whoIsGrabbing) return;

        var character = collider.GetComponentInParent<PlayerCharacter>();
        if (character) {
            // OnTriggerStay fires on every physics step for each touching collider, so the
            // Contains checks keep duplicates out.
            if (spray.whoIsGrabbing.GetComponent<PlayerCharacter>() != character && !spray.inReach.Contains(character.gameObject)) {
                spray.inReach.Add(character.gameObject);
            }
        }
        else {
            var constructable = collider.GetComponentInParent<Constructable>();
            if (constructable && !spray.inReach.Contains(constructable.gameObject))
            {
                spray.inReach.Add(constructable.gameObject);

            }
        }
    }

    private void OnTriggerExit(Collider collider) {
        var character = collider.GetComponentInParent<PlayerCharacter>();
        if (character) {
            if (spray.inReach.Contains(character.gameObject)) {
                spray.inReach.Remove(character.gameObject);

            }
        }
        // Exit checks constructables even after a character match, since the two branches are not
        // exclusive here.
        var constructable = collider.GetComponentInParent<Constructable>();
        if (constructable && spray.inReach.Contains(constructable.gameObject)) {
            spray.inReach.Remove(constructable.gameObject);
        }
    }
}
