/*
 * Sends the dog to random points in the last opened room and sniffs for one second at each
 * arrival. After three sniffs, or as soon as the current room has enemies, it returns to
 * DogStateMoveAroundPlayer.
 */
using System.Collections;
using static SimpleStateMachine;
using UnityEngine;

public class DogStateExplore : State
{
    private Dog dog;
    private int sniffs;
    private bool sniffing;

    public override void OnStateEnter()
    {
        dog = (Dog)stateMachine.obj;
        sniffs = 3;
        dog.navMeshAgent.stoppingDistance = 1f;
        dog.navMeshAgent.speed = GameValues.Instance.dogRunSpeed;
        dog.moveTo = Singleton<RoomManager>.Instance.lastOpened.GetRandomPosInsideRoom();

        // SetDestination needs the agent on the NavMesh, so otherwise the state falls back at
        // once.
        if (dog.navMeshAgent.isOnNavMesh)
            dog.navMeshAgent.SetDestination(dog.moveTo);
        else StartState(new DogStateMoveAroundPlayer());
    }

    public override void OnStateUpdate()
    {
        // sniffing stops a new Sniff coroutine from starting on each frame the agent stays
        // arrived.
        if (!sniffing && dog.AgentArrived)
        {
            dog.StartCoroutine(Sniff());
            sniffing = true;
        }

        if ((!sniffing && sniffs <= 0) || dog.GetCurrentRoom().enemies.Count > 0)
        {
            StartState(new DogStateMoveAroundPlayer());
        }
    }

    private IEnumerator Sniff()
    {
        yield return new WaitForSeconds(1f);
        sniffs--;
        dog.moveTo = Singleton<RoomManager>.Instance.lastOpened.GetRandomPosInsideRoom();
        dog.navMeshAgent.SetDestination(dog.moveTo);
        sniffing = false;
    }
}
