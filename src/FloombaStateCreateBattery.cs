/*
 * An empty state behaviour; its Animator state runs no code.
 */
using UnityEngine;

public class FloombaStateCreateBattery : StateMachineBehaviour
{
}
