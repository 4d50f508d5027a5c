/*
 * Moves a pet between eating at its home base and resting in its bed, using the machine's Pet
 * object, its NavMeshAgent and animator bools. Stored food takes priority over resting. Every way
 * out resets the pet's flags and hands over to DogStateMoveAroundPlayer.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using static SimpleStateMachine;

public class PetStateBase : State
{
    Pet pet;

    /// <summary>
    /// Seconds until the bed destination is set again; resetting it to 1 makes this happen about
    /// once per second.
    /// </summary>
    float timer;

    public PetStateBase()
    {

    }

    public override void OnStateEnter()
    {
        // The machine's obj must be a Pet, or this cast throws.
        pet = (Pet)stateMachine.obj;

        pet.navMeshAgent.enabled = true;
        pet.navMeshAgent.stoppingDistance = 0f;

        timer = 1;
    }

    public override void OnStateUpdate()
    {
        timer -= Time.deltaTime;

        // The bed is set as the destination again only after the agent reports arrival and the pet
        // is not lying down.
        if (timer <= 0 && pet.navMeshAgent.enabled && pet.AgentArrived && !pet.isResting)
        {
            pet.navMeshAgent.SetDestination(pet.bed.position);
            timer = 1;
        }

        if (pet.homeBase.hasStoredItem)
        {
            if (pet.isResting)
            {
                pet.navMeshAgent.enabled = true;
            }

            pet.isResting = false;

            pet.charAnimator.SetBool("Rest", false);

            if (pet.navMeshAgent.enabled)
            {
                pet.navMeshAgent.SetDestination(pet.homeBase.storeTransform.position);
            }

            if (Vector3.Distance(pet.transform.position, pet.homeBase.storeTransform.position) <= 0.7f)
            {
                // The Eat bool guards the start of a meal, so the RPC and the sound fire once per
                // meal rather than every frame in range.
                if (!pet.charAnimator.GetBool("Eat"))
                {
                    pet.isEating = true;
                    pet.charAnimator.SetBool("Eat", true);
                    pet.homeBase.photonView.RPC("StartProcessing", RpcTarget.All);
                    AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/05_Dog/dog_eating", pet.transform.position);
                }

                if (!pet.homeBase.IsProcessing)
                {
                    TimeToLeave();
                }
            }
        }
        else
        {
            if (pet.isEating)
            {
                pet.navMeshAgent.enabled = true;
            }
            pet.isEating = false;
            pet.charAnimator.SetBool("Eat", false);

            if (pet.navMeshAgent.enabled)
            {
                pet.navMeshAgent.SetDestination(pet.bed.position);

                if (pet.AgentArrived)
                {
                    if (!pet.charAnimator.GetBool("Rest"))
                    {
                        pet.isResting = true;
                        pet.charAnimator.SetBool("Rest", true);
                        pet.transform.LookAt(pet.bedFront);
                        // Keeping only the yaw from LookAt stops the pet tilting toward a bedFront
                        // that is higher or lower than it.
                        Vector3 rotation = new Vector3(0, pet.transform.rotation.eulerAngles.y, 0);
                        pet.transform.rotation = Quaternion.Euler(rotation);
                        pet.transform.position += new Vector3(0, 0.1f, 0);
                    }
                }
            }

            // With MaxEnergy 100, the pet leaves once CurrentEnergy reaches 50.
            if (pet.isResting && pet.CurrentEnergy >= pet.MaxEnergy * 0.5f)
            {
                TimeToLeave();
            }
        }
    }

    public override void OnStateExit()
    {
        TimeToLeave();
    }

    void TimeToLeave()
    {
        pet.charAnimator.SetBool("Rest", false);
        pet.charAnimator.SetBool("Eat", false);
        pet.isEating = false;
        pet.isResting = false;
        pet.navMeshAgent.enabled = true;
        // When this runs from OnStateExit, the request is ignored, because the machine's
        // changingState is still true during the exit.
        StartState(new DogStateMoveAroundPlayer());
    }
}
