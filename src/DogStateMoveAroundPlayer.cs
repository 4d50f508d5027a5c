/*
 * Keeps the dog near its buddy, and runs only on the owning client. It picks a random point around
 * the buddy, and picks again when the buddy gets too far from that point. It switches to
 * DogStateIdle on arrival, or when progress stalls. It runs when far from the buddy and walks
 * otherwise.
 */
using static SimpleStateMachine;
using UnityEngine;

public class DogStateMoveAroundPlayer : State
{
    private Dog dog;
    private Vector3 moveTo;
    private float lastDistance;
    private float timer;

    public override void OnStateEnter()
    {
        dog = (Dog)stateMachine.obj;

        if (!dog.photonView.IsMine)
            return;

        dog.UpdateBuddy();
        SetDestination();
    }

    private void SetDestination()
    {
        // With no buddy or no energy, no destination is set and the dog keeps its current path.
        if (dog.currentBuddy != null && dog.CurrentEnergy > 0)
        {
            float min = GameValues.Instance.dogMinDistanceFromPlayer;
            float max = GameValues.Instance.dogMaxDistanceFromPlayer;
            // Each axis gets its own magnitude in [min, max) and its own random sign. With min 2
            // and max 4, an offset might be (-3, 0, 2.5), so the point can be up to about max·√2
            // from the buddy.
            float x = Random.Range(min, max) * (Random.Range(0, 2) > 0 ? 1 : -1);
            float z = Random.Range(min, max) * (Random.Range(0, 2) > 0 ? 1 : -1);
            moveTo = dog.currentBuddy.transform.position + new Vector3(x, 0, z);
            dog.moveTo = moveTo;
            dog.navMeshAgent.SetDestination(dog.moveTo);
            dog.navMeshAgent.stoppingDistance = .2f;
        }
    }

    public override void OnStateUpdate()
    {
        if (!dog.photonView.IsMine)
            return;

        if (dog.currentBuddy == null)
        {
            dog.UpdateBuddy();
        }

        if(Vector3.Distance(dog.moveTo, dog.currentBuddy.transform.position) >= GameValues.Instance.dogMaxDistanceFromPlayer)
            SetDestination();

        dog.navMeshAgent.enabled = true;

        if (timer >= .3f)
        {
            timer = 0f;

            float currentDistance = Vector3.Distance(dog.moveTo, dog.transform.position);

            // Progress is checked every 0.3 s. If lastDistance was 5.0 and it is now 4.95, the
            // change of 0.05 is below 0.12, so the dog counts as stuck and goes idle.
            if (Mathf.Abs(currentDistance - lastDistance) < .12f)
            {
                dog.navMeshAgent.ResetPath();
                dog.navMeshAgent.velocity = Vector3.zero;
                StartState(new DogStateIdle());
                return;
            }

            lastDistance = currentDistance;
        }
        else timer += Time.deltaTime;

        if (dog.currentBuddy && Vector3.Distance(dog.transform.position, dog.currentBuddy.transform.position) >= GameValues.Instance.dogMaxDistanceFromPlayer)
        {
            dog.navMeshAgent.speed = GameValues.Instance.dogRunSpeed;
        }
        else dog.navMeshAgent.speed = GameValues.Instance.dogWalkSpeed;

        if (dog.AgentArrived)
            StartState(new DogStateIdle());
    }
}
