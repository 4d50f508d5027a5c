/*
 * Runs a pet dog that reacts to petting, whimpers when tired, and once a second, on the owning
 * client only, picks its next behaviour by starting a new state on the inherited stateMachine. The
 * order of choices is: chase a target, settle when near a home base that holds an item, eat fruit
 * on the floor, then drink from a full bucket. A fruit or bucket it picks is left in foodNearby or
 * bucketNearby when its state starts. Area-change callbacks from RoomManager can switch it to
 * exploring, and UpdateBuddy or GoToBuddy choose which player it stays near.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Photon.Pun;
using Rewired.Demos;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

public class Dog : Pet
{
    /// <summary>
    /// Set by UpdateBuddy or GoToBuddy. Weep checks whether this player is holding a Fruit.
    /// </summary>
    public PlayerCharacter currentBuddy;
    public Fruit foodNearby;
    public Bucket bucketNearby;
    /// <summary>
    /// Counts up by frame time until it reaches 1 second, and is reset only on the owning client.
    /// On other clients it stays at or above 1, so no decision pass runs there.
    /// </summary>
    private float updateTimer;
    public override void Start()
    {
        base.Start();
        // Explore runs each time the room manager reports an area change.
        RoomManager.Instance.areaChangedCallback += Explore;
        AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/05_Dog/dog_spawn", transform.position);
        // The Weep loop never ends on its own, so it runs for as long as this component does.
        StartCoroutine(Weep());
    }

    [PunRPC]
    public void WhosTheGoodBoy(Vector3 position)
    {
        // Turns the outline off so the dog is not highlighted while it is being petted.
        outlineHighlight = false;
        Highlight(false);
        charAnimator.SetBool("Pet", true);
        transform.LookAt(position);
        // LookAt can tilt the dog toward a point above or below it. Rebuilding the rotation from
        // the yaw alone keeps it upright.
        Vector3 mRotationValue = new Vector3(0, transform.rotation.eulerAngles.y, 0);
        transform.rotation = Quaternion.Euler(mRotationValue);
        // After 3.5 seconds waitForUnpet clears the petting pose and returns the dog to following
        // players.
        StartCoroutine(waitForUnpet());
    }
    
    private IEnumerator Weep(){
        while (true)
        {
            // Example: currentEnergy 20 with MaxEnergy 100 gives 0.2, which is below 0.3. If the
            // buddy also holds a Fruit, the dog whimpers. The casts keep the ratio fractional even
            // if both values are integers.
            if (isResting || (currentBuddy?.grabbing is Fruit && (float)currentEnergy/ (float)MaxEnergy < 0.3f))
            {
                if (!isDrinking && !isEating)
                {
                    AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/05_Dog/dog_weeping", transform.position);
                    // Together with the 1-second wait below, whimpers are spaced 1.5 to 4 seconds
                    // apart.
                    yield return new WaitForSeconds(Random.Range(0.5f,3f));
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Clears the pet, rest and eat flags and re-enables the agent, then always starts
    /// DogStateMoveAroundPlayer, whatever the dog was doing before.
    /// </summary>
    private IEnumerator waitForUnpet()
    {
        yield return new WaitForSeconds(3.5f);
        AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/05_Dog/dog_attention", transform.position);
        charAnimator.SetBool("Pet", false);
        charAnimator.SetBool("Rest", false);
        charAnimator.SetBool("Eat", false);
        isEating = false;
        isResting = false;
        navMeshAgent.enabled = true;
        stateMachine.StartState(new DogStateMoveAroundPlayer());
    }

    public override void Update()
    {
        base.Update();
        // While the game is paused the timer does not advance, so no decision pass can fire.
        if(LoopManager.Instance.GamePaused) return;

        if (updateTimer < 1f)
        {
            updateTimer += Time.deltaTime;
        }
        else if(photonView.IsMine)
        {
            updateTimer = 0f;
            UpdateTarget();
            // Chasing a target takes priority over every other behaviour. Eating also blocks all
            // of the choices below.
            if (target != null && canMakeAction)
            {
                stateMachine.StartState(new DogStateMoveToTarget());
            }
            else if(!isEating)
            {
                // Within 6 units of a home base that stores an item, the dog settles there and
                // does not look for food.
                if (Vector3.Distance(homeBase.transform.position, transform.position) < 6f && homeBase.hasStoredItem)
                {
                    stateMachine.StartState(new PetStateBase());
                }
                else
                {
                    // The sweep has a radius of 4 and a length of 0.1, so it gathers nearly
                    // everything within about 4 units. The mask 1 << 11 limits it to layer 11. The
                    // same hits are reused for both the fruit and the bucket search.
                    RaycastHit[] hits = Physics.SphereCastAll(transform.position, 4, transform.forward, 0.1f, 1 << 11);
                    // Fruit is searched for below 80% energy, and the first hit that carries a
                    // Fruit wins.
                    if ((float)currentEnergy / GameValues.Instance.petMaxEnergy < 0.8f)
                    {
                        foreach (RaycastHit t in hits)
                        {
                            var fruit = t.transform.GetComponent<Fruit>();
                            if (t.transform == null || fruit == null)
                            {
                                continue;
                            }
                            foodNearby = fruit;
                            stateMachine.StartState(new DogStateEatFoodOnTheFloor());
                            break;
                        }
                    }
                    // Buckets are considered only below 50% energy and when no fruit is held in
                    // foodNearby. A bucket must be full and not being stored. Example: 40 of 100
                    // energy gives 0.4, which allows both searches, and fruit is checked first.
                    if(foodNearby == null && (float)currentEnergy / GameValues.Instance.petMaxEnergy < 0.5f){
                        foreach (var t in hits)
                        {
                            var bucket = t.transform.GetComponent<Bucket>();
                            if (t.transform == null || bucket == null || !bucket.isFull || bucket.IsBeingStored)
                            {
                                continue;
                            }
                            bucketNearby = bucket;
                            stateMachine.StartState(new DogStateDrinkingWater());
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the owner reacts to an area change, and only when the last opened room differs from the
    /// dog's current room and the dog can act.
    /// </summary>
    private void Explore()
    {
        if (photonView.IsMine)
        {
            if (RoomManager.Instance.lastOpened != GetCurrentRoom())
            {
                if (canMakeAction)
                {
                    stateMachine.StartState(new DogStateExplore());
                }
            }
        }
    }

    /// <summary>
    /// Prefers players who stand in another room that has aliens inside. Players outside any room
    /// are skipped. If no player qualifies, the closest of all players is chosen instead.
    /// </summary>
    public void UpdateBuddy()
    {
        ShipRoom petCurrentRoom = GetCurrentRoom();
        List<PlayerCharacter> validCharacters = new List<PlayerCharacter>();
        foreach (var character in MultiplayerManager.instance.playerCharacters)
        {
            ShipRoom characterRoom = RoomManager.Instance.GetRoomThatContains(character.transform.position);
            if (characterRoom != petCurrentRoom && characterRoom && characterRoom.HasAnyAliensInside())
            {
                validCharacters.Add(character);
            }
        }

        if (validCharacters.Count == 0)
        {
            currentBuddy = ClosestPlayer(MultiplayerManager.instance.playerCharacters);
        }
        else
        {
            currentBuddy = ClosestPlayer(validCharacters);
        }
    }

    /// <summary>
    /// Ignored when the dog cannot act. Otherwise the buddy is replaced before DogStateCheckPing
    /// starts.
    /// </summary>
    public void GoToBuddy(PlayerCharacter player)
    {
        if (canMakeAction)
        {
            currentBuddy = player;        
            this.stateMachine.StartState(new DogStateCheckPing());
        }
    }
}
