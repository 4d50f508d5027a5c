/*
 * A state behaviour with no overrides, so its state runs no extra code.
 */
using UnityEngine;

public class RoombaStateGrabbed : StateMachineBehaviour
{
}
