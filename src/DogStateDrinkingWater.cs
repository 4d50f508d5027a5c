/*
 * Walks the dog to a nearby bucket, pulls the bucket in front of it and drinks. After more than 15
 * seconds of drinking it sends the FillBucket RPC, lifts the bucket, restores its physics and
 * finishes. Drinking is aborted whenever the bucket is gone, grabbed, or stored by something other
 * than a ModulePets. FinishDrinking stops the sound loop and the Drink coroutine, clears the flags
 * and the bucket, re-enables the agent and starts DogStateMoveAroundPlayer. OnStateExit also calls
 * it.
 */
using System.Collections;
using Photon.Pun;
using static SimpleStateMachine;
using UnityEngine;

public class DogStateDrinkingWater : State
{
    private Dog dog;
    private float timer;
    private float drinkTimer;
    private int loopSfx;
    private Coroutine drink;

    public override void OnStateEnter()
    {
        dog = (Dog)stateMachine.obj;
        dog.navMeshAgent.enabled = true;
        dog.navMeshAgent.stoppingDistance = 1.15f;
        // Starting at 1 delays the first destination refresh by one second.
        timer = 1f;
    }

    public override void OnStateUpdate()
    {
        timer -= Time.deltaTime;

        // Once a second, if the agent has arrived, the destination is reissued so a bucket that
        // moved is followed.
        if (timer <= 0f && dog.navMeshAgent.enabled && dog.bucketNearby) { if (dog.AgentArrived)
        { dog.navMeshAgent.SetDestination(dog.bucketNearby.transform.position); timer = 1f; } }

        if (dog.bucketNearby == null || dog.bucketNearby.isBeingGrabbed || (dog.bucketNearby.IsBeingStored && !(dog.bucketNearby.whatIsStoring is ModulePets)))
        {
            FinishDrinking();
            return;
        }

        // drinkTimer only advances while drinking, and the rest of the update is skipped.
        if (dog.isDrinking)
        {
            drinkTimer += Time.deltaTime;

            if (drinkTimer > 15f)
            {
                drinkTimer = 0f;
                dog.bucketNearby.photonView.RPC("FillBucket", RpcTarget.AllViaServer, false, true);
                dog.StartCoroutine(EmptyBucket());
            }
            return;
        }

        if (dog.isResting)
        {
            dog.navMeshAgent.enabled = true;
        }

        dog.isResting = false;
        dog.charAnimator.SetBool("Rest", false);

        if (dog.navMeshAgent.enabled == true && dog.bucketNearby) dog.navMeshAgent.SetDestination(dog.bucketNearby.transform.position);

        // The Eat bool guards against a restart once the animation is on. Before that, Drink sets
        // isDrinking on its first step, so later frames return early above.
        if (dog.AgentArrived && !dog.charAnimator.GetBool("Eat"))
            drink = dog.StartCoroutine(Drink());
    }

    public IEnumerator Drink()
    {
        dog.navMeshAgent.isStopped = true;
        dog.transform.LookAt(dog.bucketNearby.transform);
        Vector3 yOnly = new Vector3(0f, dog.transform.rotation.eulerAngles.y, 0f);
        dog.transform.rotation = Quaternion.Euler(yOnly);
        dog.bucketNearby.photonView.RPC("RemovePhysics", RpcTarget.All, false);
        dog.isDrinking = true;
        // isEating is set as well, which makes Pet.Update disable the agent and makes
        // canMakeAction false.
        dog.isEating = true;
        dog.charAnimator.SetBool("Paw", true);

        yield return new WaitForSeconds(0.2f);

        LeanTween.rotate(dog.bucketNearby.gameObject, new Vector3(dog.bucketNearby.transform.rotation.y,0), 0.5f);
        // The bucket is placed 0.75 units ahead of the dog and 0.3 units lower.
        LeanTween.move(dog.bucketNearby.gameObject, dog.transform.position + (dog.transform.forward * 0.75f) - new Vector3(0f, 0.3f, 0f), 0.5f);

        yield return new WaitForSeconds(0.5f);

        dog.charAnimator.SetBool("Eat", true);

        loopSfx = AudioManager.PlayLoop("event:/06_Items/03_Minor_Items/05_Dog/dog_eating", dog.transform);
    }

    public IEnumerator EmptyBucket()
    {
        if (!(bool)dog?.bucketNearby) yield break;

        yield return new WaitForSeconds(0.5f);

        LeanTween.move(dog.bucketNearby.gameObject, dog.bucketNearby.transform.position + new Vector3(0f, 0.3f, 0f), 0.1f);
        dog.bucketNearby.photonView.RPC("AddPhysics", RpcTarget.All);

        yield return new WaitForSeconds(0.5f);

        FinishDrinking(true);
    }

    public override void OnStateExit()
    {
        FinishDrinking();
    }

    private void FinishDrinking(bool done = false)
    {
        AudioManager.StopLoop(loopSfx);
        if (drink != null) { dog.StopCoroutine(drink); }

        dog.charAnimator.SetBool("Eat", false);
        // Clearing bucketNearby stops the movement and refresh checks from using the old bucket.
        dog.bucketNearby = null;

        dog.isEating = false;
        dog.isDrinking = false;

        dog.navMeshAgent.enabled = true;
        dog.navMeshAgent.isStopped = false;

        StartState(new DogStateMoveAroundPlayer());
    }
}
