/*
 * Animator state that sends the Floomba to targetHorta. Within 1.5 m of it on arrival, the robot
 * asks every client by RPC to hand the stored item to it. Any missing target or item, or arriving
 * too far away, clears Harvesting.
 */
using Photon.Pun;
using UnityEngine;

public class FloombaStateHarvestFruit : StateMachineBehaviour
{
    Floomba floomba;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        floomba = animator.GetComponent<Floomba>();
        if (floomba.targetHorta != null)
        {
            floomba.navMeshAgent.SetDestination(floomba.targetHorta.transform.position);
        }
        else
        {
            // With no target there is nothing to walk to, so the state is left at once.
            animator.SetBool("Harvesting", false);
        }
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (floomba.targetHorta != null && floomba.targetHorta.StoredItem != null)
        {
            if (floomba.AgentArrived)
            {
                float dist = Vector3.Distance(floomba.transform.position, floomba.targetHorta.transform.position);
                // Arrival can stop short of the horta, so distance is checked again before
                // picking.
                if (dist < 1.5f)
                {
                    floomba.transform.forward = floomba.targetHorta.transform.position - floomba.transform.position;
                    // Sends the Floomba's view ID so each client can attach the item to this
                    // robot.
                    floomba.targetHorta.photonView.RPC("PickItem", RpcTarget.All, floomba.photonView.ViewID);
                    floomba.charAnimator.SetBool("isGrabbing", true);
                }
                else
                {
                    animator.SetBool("Harvesting", false);
                }
            }
        }
        else
        {
            animator.SetBool("Harvesting", false);
        }
    }
}
