/*
 * Waits one second, then returns to DogStateMoveAroundPlayer. It leaves sooner if there is no
 * buddy, or if the buddy is at least the maximum distance from the dog's last destination.
 */
using static SimpleStateMachine;
using UnityEngine;

public class DogStateIdle : State
{
    private Dog dog;
    private float timer;

    public override void OnStateEnter()
    {
        dog = (Dog)stateMachine.obj;
    }

    public override void OnStateUpdate()
    {
        if (timer < 1f)
        {
            timer += Time.deltaTime;
        }
        else
        {
            timer = 0f;
            StartState(new DogStateMoveAroundPlayer());
            return;
        }

        if (!dog.currentBuddy || Vector3.Distance(dog.moveTo, dog.currentBuddy.transform.position) >= GameValues.Instance.dogMaxDistanceFromPlayer)
        {
            StartState(new DogStateMoveAroundPlayer());
        }
    }
}
