/*
 * Return-to-base state of the roomba's Animator. On entry it clears the cleaning list, halves the
 * agent's speed and acceleration and heads for homeBase. Each frame, the owner re-paths when stuck
 * and fires Success once recharging is over or energy is full.
 */
using UnityEngine;

public class RoombaStateBase : StateMachineBehaviour
{
    Roomba roomba;
    float timer;
    float stuckTimer;
    float lastDistance;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        roomba = animator.GetComponent<Roomba>();

        if (roomba && !roomba.photonView.IsMine) { return; }

        roomba.cleaningPositions.Clear();
        roomba.navMeshAgent.speed = roomba.originalSpeed / 2;
        roomba.navMeshAgent.acceleration = roomba.originalAcceleration / 2;
        roomba.navMeshAgent.SetDestination(roomba.homeBase.transform.position);
        // Grace period before Success can fire, unless energy is already full.
        timer = 2;
    }

    //OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (roomba && !roomba.photonView.IsMine) { return; }

        if (stuckTimer >= 0.5f)
        {
            stuckTimer = 0f;
            // check if stuck
            float currentDistance = Vector3.Distance(roomba.homeBase.transform.position, roomba.transform.position);
            // Every 0.5 s, moving less than 0.12 since the last check while more than 0.1 from the
            // base counts as stuck, so the path is requested again.
            if (Mathf.Abs(currentDistance - lastDistance) < 0.12f && currentDistance > 0.1f)
            {
                roomba.navMeshAgent.ResetPath();
                roomba.navMeshAgent.velocity = Vector3.zero;
                roomba.navMeshAgent.SetDestination(roomba.homeBase.transform.position);
                return;
            }
            lastDistance = currentDistance;
        }
        else { stuckTimer += Time.deltaTime; }
        
        
        timer -= Time.deltaTime;
        // After the 2 s timer the state ends unless the robot is recharging. While recharging it
        // stays until CurrentEnergy reaches MaxEnergy.
        if(timer <= 0.0f && !roomba.IsRecharging)
        {
            animator.SetTrigger("Success");
        }
        else if (roomba.CurrentEnergy >= roomba.MaxEnergy)
        {
            animator.SetTrigger("Success");
        }
        if (roomba.isRecharging)
        {
            roomba.roombaAnimator.SetInteger("Stages",2);
        }
        else
        {
            roomba.roombaAnimator.SetInteger("Stages", 1);
        }
    }
}
