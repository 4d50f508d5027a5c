/*
 * Forwards a room status to every Animator under this object as a trigger named after the status
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightingRoom : MonoBehaviour
{
    private List<Animator> animators = new List<Animator>();

    [SerializeField]
    private List<Transform> roomLights = new List<Transform>(); // Register and add the lighting transforms

    public List<Transform> RoomLights
    {
        get { return roomLights; }
        set { roomLights = value; }
    }

    private void Start()
    {
        // Animators are gathered once here, so a SetAnimatorStatus call made earlier finds an
        // empty list and does nothing, and animators added later are not reached.
        animators = new List<Animator>(GetComponentsInChildren<Animator>());
    }

    public void SetAnimatorStatus(RoomStatus status)
    {
        foreach (Animator animator in animators)
        {
            animator.SetTrigger(status.ToString());
        }
    }
}
