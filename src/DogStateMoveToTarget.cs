/*
 * Chases pet.target at run speed and stops 3 units away, where it switches to DogStateActionBark.
 * If the target is gone, it restores walk speed and returns to DogStateMoveAroundPlayer.
 */
using static SimpleStateMachine;
using UnityEngine;

public class DogStateMoveToTarget : State
{
    private Pet pet;

    public override void OnStateEnter()
    {
        pet = (Pet)stateMachine.obj;
        pet.navMeshAgent.stoppingDistance = 3f;
        pet.navMeshAgent.speed = GameValues.Instance.dogRunSpeed;
    }

    public override void OnStateUpdate()
    {
        if (pet.target != null)
        {
            // The path is recomputed only when the target's position has changed since the last
            // request.
            if (pet.moveTo != pet.target.position)
            {
                pet.moveTo = pet.target.position;
                pet.navMeshAgent.SetDestination(pet.moveTo);
            }

            if (pet.AgentArrived)
            {
                StartState(new DogStateActionBark());
                pet.navMeshAgent.speed = GameValues.Instance.dogWalkSpeed;
            }
        }
        else
        {
            pet.navMeshAgent.speed = GameValues.Instance.dogWalkSpeed;
            StartState(new DogStateMoveAroundPlayer());
        }
    }
}
