/*
 * Runs the dog at run speed to where its buddy stood on entry, then returns to
 * DogStateMoveAroundPlayer when the agent arrives.
 */
using static SimpleStateMachine;
using UnityEngine;

public class DogStateCheckPing : State
{
    private Dog dog;
    private int sniffs;

    public override void OnStateEnter()
    {
        dog = (Dog)stateMachine.obj;
        dog.navMeshAgent.stoppingDistance = 1f;
        dog.navMeshAgent.speed = GameValues.Instance.dogRunSpeed;
        // The destination is fixed here, so later buddy movement is not followed.
        dog.moveTo = dog.currentBuddy.transform.position;
        dog.navMeshAgent.SetDestination(dog.moveTo);
    }

    public override void OnStateUpdate()
    {
        if (dog.AgentArrived)
        {
            StartState(new DogStateMoveAroundPlayer());
        }
    }
}
