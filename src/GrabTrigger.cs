using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Tracks what the owning character can interact with: loose grab objects, one module trigger, one
/// other player and one dog. Only grab objects are kept in a list; the others are held as single
/// references on the character.
/// </summary>
public class GrabTrigger : MonoBehaviour
{
    private Character player;
    public ActivationTrigger activationTrigger;
    public GrabObject grabObject;
    private List<GameObject> InReach = new List<GameObject>();
    private bool alreadyDeselected;

    void Awake ()
    {
        player = GetComponentInParent<Character>();
    }

    private void Update()
    {
        // While dead, asleep or passed out, all selections are cleared once, guarded by
        // alreadyDeselected so the character callbacks are not repeated every frame.
        if (player.dead || player.isSleeping || player.isPassedOut)
        {
            // Resets the detected objects and selections on death or sleeping
            if (!alreadyDeselected)
            {
                InReach.Clear();
                DeselectPreviousObject();
                DeselectPreviousConstructable();
                DeselectCharacterInReach();
                alreadyDeselected = true;
            }
            return;
        }
        else if (alreadyDeselected)
        {
            alreadyDeselected = false;
        }

        // Deselect any player being held by another player or is already dead
        Character characterInReach = player.characterInReach;
        if (characterInReach != null)
        {
            // A character already grabbing, dead, asleep or busy with a module cannot be picked,
            // so the selection is dropped as soon as that happens.
            if (characterInReach.grabbing || characterInReach.dead || characterInReach.isSleeping || characterInReach.IsInteractingWithModule)
            {
                DeselectCharacterInReach();
            }
        }

        // Remove any null result.
        InReach.RemoveAll(o => o == null);

        // Deselect any grab item being grabbed or is stored by the player
        if (grabObject != null)
        {
            // The current pick is dropped once the player is holding it or it has been disabled,
            // so it is never highlighted while in hand.
            if (grabObject == player.grabbing || !grabObject.isActiveAndEnabled) // when still held
            {
                InReach.Remove(grabObject.gameObject);
                DeselectPreviousObject();
            }
        }

        // Remove any objects that are being grabbed or being stored
        for (int i = 0; i < InReach.Count; i++)
        {
            GrabObject item = InReach[i].GetComponent<GrabObject>();
            if (item != null)
            {
                if (item.isBeingGrabbed || item.IsBeingStored)
                {
                    // RemoveAt without stepping i back skips the next entry this frame; that entry
                    // is checked again on the next frame.
                    InReach.RemoveAt(i);
                }
            }
        }

        // Detect constructable availability
        if (activationTrigger != null)
        {
            // A module that was disabled loses its selection even while the player is interacting
            // with it.
            if (!activationTrigger.constructable.isActiveAndEnabled)
                DeselectPreviousConstructable();
            else if (!player.IsInteractingWithModule && !IsInFront(activationTrigger.transform.position))
                DeselectPreviousConstructable();
        }

        // IsInFront always returns true, so in practice this only removes destroyed objects.
        InReach.RemoveAll(obj => obj == null || !IsInFront(obj.transform.position)); // Remove if null or behind player

        // Lastly check objects to grab in range 
        if (InReach.Count > 0)
        {
            var playerPos = player.transform.position;
            // Only items whose GrabObject reports CanBeGrabbed compete; the pick is the first
            // entry after the sort.
            List<GameObject> foundGrabObjects = InReach.FindAll(obj => obj.GetComponentInParent<GrabObject>() != null && obj.GetComponentInParent<GrabObject>().CanBeGrabbed);

            // Priority mode puts the lowest grabPriority value first; Closest mode puts the
            // smallest squared distance first. Squared distance keeps the same order without a
            // square root.
            if (GrabObject.grabMode == GrabObject.GrabMode.Priority)
                foundGrabObjects.Sort((x, y) => x.GetComponent<GrabObject>().grabPriority.CompareTo(y.GetComponent<GrabObject>().grabPriority));
            else if (GrabObject.grabMode == GrabObject.GrabMode.Closest)
                foundGrabObjects.Sort((x, y) => Vector3.SqrMagnitude(x.transform.position - playerPos).CompareTo(Vector3.SqrMagnitude(y.transform.position - playerPos)));

            GrabObject newGrabObject = foundGrabObjects.Count > 0 ? foundGrabObjects[0].GetComponentInParent<GrabObject>() : null;
            // Updates highlight for owner
            if (newGrabObject != null && grabObject != newGrabObject)
            {
                DeselectPreviousObject();
                grabObject = newGrabObject;
                player.ObjectInReach(grabObject);
            }
        }
        else
        {
            DeselectPreviousObject();
        }
    }

    private void DeselectPreviousObject()
    {
        if (grabObject != null)
        {
            // Passing false tells the character to remove the highlight from the old pick.
            player.ObjectInReach(grabObject, false);
        }
            
        grabObject = null;
    }

    // Deselect hovered constructable item
    private void DeselectPreviousConstructable ()
    {
        if (activationTrigger != null)
        {
            player.ModuleInReach(activationTrigger.constructable, false);
        }
        activationTrigger = null;
    }

    // Deselect hovered character player
    private void DeselectCharacterInReach ()
    {
        player.characterInReach = null;
    }

    // Find items to pickup around the player
    private void OnTriggerStay(Collider collider)
    {
        // stops as soon as death or started to sleep, also passed out for object grab detection
        if (player.dead || player.isSleeping || player.isPassedOut) return; 
            
        // A collider on a child of a rigidbody resolves to the rigidbody's object, so one item
        // with several colliders is listed once.
        GameObject obj = collider.attachedRigidbody ? collider.attachedRigidbody.gameObject : collider.gameObject;
        GrabObject foundGrabObject = obj.GetComponentInParent<GrabObject>();

        // Grab Object
        if (!InReach.Contains(obj) && foundGrabObject != null && !collider.isTrigger && IsInFront(obj.transform.position) && !foundGrabObject.isBeingGrabbed && !foundGrabObject.IsBeingStored)
        {
            // Add object to the reach list, it gets sorted in Update
            InReach.Add(obj);
        }

        // Module
        else if (obj.CompareTag("Module"))
        {       
            // Fix for module behind GO when player in trigger zone for the first time
            if (player.moduleInReach != null && !player.moduleInReach.IsProcessing || player.moduleInReach == null)
            {
                ActivationTrigger trigger = obj.GetComponent<ActivationTrigger>();
                if (trigger != null) // if this object has activte trigger, assign activation trigger to variable sccessfully
                {
                    if (!trigger.constructable.IsDirty && IsInFront(trigger.transform.position))
                    {
                        activationTrigger = trigger;
                        player.ModuleInReach(trigger.constructable);
                    }                    
                }
            }
        }

        // Another player
        else if (obj.CompareTag("Player"))
        {           
            Character p = obj.GetComponent<Character>();
            if (p != null)  // candidate for grabbing a player
            {
                if (!p.grabbing && !p.dead && !p.isSleeping && !p.IsInteractingWithModule)
                {
                    player.characterInReach = p;
                }
            }
        }

        // For accurate detection of dog player to interact with
        else if (obj.CompareTag("Dog"))
        {
            Dog dog = obj.GetComponent<Dog>();
            if (dog != null)
            {
                player.dogInReach = dog;
            }
        }
    }

    private void OnTriggerExit(Collider collider) 
    {
        // Resolves the object the same way as OnTriggerStay so that the removal matches the entry
        // that was added.
        GameObject obj = collider.attachedRigidbody ? collider.attachedRigidbody.gameObject : collider.gameObject; 

        if (InReach.Contains(obj))
        {
            InReach.Remove(obj);
        }

        // Module
        if (activationTrigger != null && activationTrigger.gameObject == obj && !player.IsInteractingWithModule)
        {
            DeselectPreviousConstructable();
        }

        // Character
        if (player.characterInReach != null && player.characterInReach.gameObject == obj)
        {
            DeselectCharacterInReach();
        }

        // For ungrabbing dogs
        if (player.dogInReach != null && player.dogInReach.gameObject == obj)
        {
            player.dogInReach = null;
        }
    }

    /// <summary>
    /// Call this when resetting the rope
    /// </summary>
    public void Reset()
    {
        DeselectPreviousObject();
        DeselectPreviousConstructable();
        DeselectCharacterInReach();
        this.InReach.Clear();
    }

    #region Draw The Vector Lines of Trigger Zone
    /// <summary>
    /// Intentionally empty.
    /// </summary>
    private void OnDrawGizmos ()
    {
    }
    #endregion

    // Check that the collider is in front and not behind player
    // Nulled out as the action of moving objects the player had previously just walked past needs to be treated like any other loot
    private bool IsInFront(Vector3 position)
    {
        // Return true always. Objects cannot be outside of the trigger so should always be selectable.
        return true;
    }
}
