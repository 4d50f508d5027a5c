/*
 * Walks the dog to nearby food, pulls it in front of the dog, and eats one charge every two
 * seconds. It aborts if the food is gone, grabbed, or stored by something other than a ModulePets.
 * When the charges run out, FinishEating(true) sends a Destroy RPC for the food. FinishEating
 * stops the sound loop and the Eat coroutine, clears the eating flag, re-enables the agent and
 * starts DogStateMoveAroundPlayer. OnStateExit also calls it.
 */
using System.Collections;
using Photon.Pun;
using static SimpleStateMachine;
using UnityEngine;

public class DogStateEatFoodOnTheFloor : State
{
    private Dog dog;
    private float timer;
    private float eatTimer;
    private int loopSfx;
    private Coroutine eat;

    public override void OnStateEnter()
    {
        dog = (Dog)stateMachine.obj;
        dog.navMeshAgent.enabled = true;
        dog.navMeshAgent.stoppingDistance = 1.15f;
        timer = 1f;
    }

    public override void OnStateUpdate()
    {
        timer -= Time.deltaTime;

        // Once a second, after arrival, the destination is refreshed to follow food that moved.
        if (timer <= 0f && dog.navMeshAgent.enabled && dog.foodNearby) { if (dog.AgentArrived)
        { dog.navMeshAgent.SetDestination(dog.foodNearby.transform.position); timer = 1f; } }

        if (dog.foodNearby == null || dog.foodNearby.isBeingGrabbed || (dog.foodNearby.IsBeingStored && !(dog.foodNearby.whatIsStoring is ModulePets)))
        {
            FinishEating();
            return;
        }

        if (dog.isEating)
        {
            eatTimer += Time.deltaTime;

            // eatTimer grows only while eating, so one charge is eaten per two seconds of eating.
            if (eatTimer > 2f)
            {
                eatTimer = 0f;
                EatPiece();
            }
            return;
        }

        if (dog.isResting)
        {
            dog.navMeshAgent.enabled = true;
        }

        dog.isResting = false;
        dog.charAnimator.SetBool("Rest", false);
        // No null check here; a missing food has already returned above.
        if (dog.navMeshAgent.enabled == true) dog.navMeshAgent.SetDestination(dog.foodNearby.transform.position);

        if (dog.AgentArrived && !dog.charAnimator.GetBool("Eat"))
            eat = dog.StartCoroutine(Eat());
    }

    public IEnumerator Eat()
    {
        dog.navMeshAgent.isStopped = true;
        dog.transform.LookAt(dog.foodNearby.transform);
        Vector3 yOnly = new Vector3(0f, dog.transform.rotation.eulerAngles.y, 0f);
        dog.transform.rotation = Quaternion.Euler(yOnly);

        dog.foodNearby.photonView.RPC("RemovePhysics", RpcTarget.All, false);
        // Setting isEating first sends later updates into the eating branch, so Eat is not started
        // twice.
        dog.isEating = true;
        dog.charAnimator.SetBool("Paw", true);

        yield return new WaitForSeconds(0.2f);

        LeanTween.rotate(dog.foodNearby.gameObject, new Vector3(dog.foodNearby.transform.rotation.y, 0), 0.5f);
        // The food is placed 0.75 units in front of the dog at the dog's height.
        LeanTween.move(dog.foodNearby.gameObject, dog.transform.position + dog.transform.forward * 0.75f, 0.5f);

        yield return new WaitForSeconds(0.5f);

        dog.charAnimator.SetBool("Eat", true);

        loopSfx = AudioManager.PlayLoop("event:/06_Items/03_Minor_Items/05_Dog/dog_eating", dog.transform);
    }

    public void EatPiece()
    {
        dog.foodNearby.charges--;
        if (dog.foodNearby.charges <= 0)
        {
            FinishEating(true);
        }
        else
        {
            for (int i = 0; i < dog.foodNearby.chargesGO.Count; i++)
            {
                // Only the charge object at index charges-1 stays active: with three objects and
                // charges dropping from 3 to 2, index 1 is shown and indexes 0 and 2 are hidden.
                dog.foodNearby.chargesGO[i].SetActive(i == dog.foodNearby.charges - 1);
            }
        }
    }

    public override void OnStateExit()
    {
        FinishEating();
    }

    private void FinishEating(bool done = false)
    {
        AudioManager.StopLoop(loopSfx);
        if (eat != null) { dog.StopCoroutine(eat); }

        dog.charAnimator.SetBool("Eat", false);

        // Food is destroyed only when done is true, which happens when the charges are used up.
        if (done && (bool)dog.foodNearby) dog.foodNearby.photonView.RPC("Destroy", RpcTarget.AllViaServer);
        dog.isEating = false;

        dog.navMeshAgent.enabled = true;
        dog.navMeshAgent.isStopped = false;

        StartState(new DogStateMoveAroundPlayer());
    }
}
