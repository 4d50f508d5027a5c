/*
 * Cleaning-move state. The owner walks the agent to cleaningPositions[0], marks that spot with a
 * Roomba dirt RPC on arrival, drops it and re-sorts the rest by nearness. It fires Success when
 * the list is empty, energy is gone or the robot seems stuck. A looping walk sound plays on every
 * client from entry to exit.
 */
using Photon.Pun;
using UnityEngine;

public class RoombaStateMove : StateMachineBehaviour
{
    private Roomba roomba;
    private int loopID;

    private float timer;
    private float lastDistance;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        roomba = animator.GetComponent<Roomba>();
        // The loop handle is kept so OnStateExit can stop the same sound.
        loopID = AudioManager.PlayLoop("event:/06_Items/03_Minor_Items/03_Cleaner_Robot/drone_walk", roomba.transform);
    }
    //OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(roomba && !roomba.photonView.IsMine) { return; }

        // Disable when done cleaning
        if (roomba.cleaningPositions.Count == 0)
        {
            animator.SetTrigger("Success");
            return;
        }

        // Check if stuck
        if (timer >= 0.5f)
        {
            timer = 0f;
            float currentDistance = Vector3.Distance(roomba.cleaningPositions[0], roomba.transform.position);
            // Every 0.5 s, a change of less than 0.12 in the distance to the current target is
            // treated as stuck and ends the state.
            if (Mathf.Abs(currentDistance - lastDistance) < 0.12f)
            {
                // Stuck
                roomba.navMeshAgent.ResetPath();
                roomba.navMeshAgent.velocity = Vector3.zero;
                animator.SetTrigger("Success");
                return;
            }
            lastDistance = currentDistance;
        }
        else { timer += Time.deltaTime; }


        if (roomba.cleaningPositions.Count > 0 && roomba.CurrentEnergy > 0)
        {
            // Restores full speed and acceleration, which RoombaStateBase halves.
            roomba.navMeshAgent.speed = roomba.originalSpeed;
            roomba.navMeshAgent.acceleration = roomba.originalAcceleration;
            
            // MOVE TO POSITION
            if (roomba.moveTo == roomba.cleaningPositions[0])
            {
                // MOVING TO POSITION
                if(roomba.AgentArrived)
                {
                    // ARRIVED AT POSITION
                    if (Vector3.Distance(roomba.transform.position, roomba.moveTo) > 0.2f)
                    {
                        // Sent only when the robot stopped more than 0.2 from the target. It goes
                        // AllBuffered, so late joiners also receive it.
                        PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllBuffered, DirtType.Roomba, roomba.moveTo);
                    }
                    NextPosition();
                }
            }
            else
            {
                // SET MOVE TO POSITION
                roomba.moveTo = roomba.cleaningPositions[0];
                // Requested once per target. Later frames see moveTo equal to the head of the list
                // and only wait for AgentArrived.
                roomba.navMeshAgent.SetDestination(roomba.moveTo);
                roomba.roombaAnimator.SetInteger("Stages", 1);
            }
        }
        else
        {
            animator.SetTrigger("Success");
            roomba.roombaAnimator.SetInteger("Stages", 0);
        }
    }
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AudioManager.StopLoop(loopID);
    }
    private void NextPosition()
    {
        roomba.cleaningPositions.RemoveAt(0);
        Vector3 roombaPos = roomba.transform.position;
        // Greedy nearest-first: targets 3, 1 and 2 away become ordered 1, 2, 3, measured from
        // where the robot stands now.
        roomba.cleaningPositions.Sort((v1, v2) => Vector3.Distance(roombaPos, v1).CompareTo(Vector3.Distance(roombaPos, v2)));
    }
}
