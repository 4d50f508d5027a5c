/*
 * Runs one networked alien: on a 0.3 second throttle, Update turns components on or off to match
 * whether the enemy is inactive, moves its entry into the `enemies` list of the room it is now in,
 * and, on the owning client only, sets a fear level from nearby players holding a running spray, a
 * full bucket or a broom. Target choice is deferred: UpdateTarget only raises a flag, and the next
 * throttled tick calls UpdateTargetNow, which uses FindModuleToTarget and AbortAction to pick the
 * best module in the nearest reachable room that has one. The room manager's area-changed callback
 * drives EscapeRoom, and Die and LostInSpace unregister the enemy and destroy it over Photon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using HighlightingSystem;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class EnemyAI : MonoBehaviourPun
{
    public GameObject enemyMesh;
    [SerializeField] Color defaultOutlineColor;
    [SerializeField][EventRef][FoldoutGroup("Audio")] string deathSFX;
    [SerializeField][EventRef][FoldoutGroup("Audio")] string plagueSFX;

    ShipRoom currentRoom;
    public Animator animator;

    /// <summary>
    /// Starts true, so the first throttled tick of Update picks a target without anyone calling
    /// UpdateTarget.
    /// </summary>
    bool updateTargetSoon = true;

    bool isHidden;
    private NavMeshAgent agent;
    Module targetModule;

    Vector3 targetModulePosition;

    Vulnerable vulnerable;
    CreateDirtBelow dirtComponent;
    Highlighter highlighter;

    protected float cleanTimer;
    /// <summary>
    /// Fear level: 0 calm, 1 from a nearby full bucket or broom, 2 from an active spray. It is set
    /// only from 0, and goes back to 0 on any owner tick with no such player in range.
    /// </summary>
    public int scared;

    public bool inVisibleRoom;

    public GameObject spitObj;

    public UnityAction<EnemyAI> OnAlienDestroyed;
    public ShipRoom lastRoom;
    
    public bool taunted;
    public ModuleLamp tauntedBy;
    public bool inactive;
    public float keepActiveTimer;
    public float alienBuffSpeed;
    /// <summary>
    /// Collects frame time until it passes 0.3 s, then the main block of Update runs and resets it
    /// to 0.
    /// </summary>
    float updateTimer;
    public float flyingTurnSpeed;

    /// <summary>
    /// Sets currentRoom to the room holding the enemy now, which may be null, but changes lastRoom
    /// only when a room is found. Outside every room, callers get the last room the enemy was seen
    /// in.
    /// </summary>
    ShipRoom LastKnownRoom()
    {
        currentRoom = RoomManager.Instance.GetRoomThatContains(transform.position);
        if (currentRoom != null) lastRoom = currentRoom;
        return lastRoom;
    }

    public bool IsHidden => isHidden;

    public NavMeshAgent Agent
    {
        get => agent;
        set => agent = value;
    }

    public Vulnerable Vulnerable
    {
        get => vulnerable;
        set => vulnerable = value;
    }

    public Module TargetModule
    {
        get => targetModule;
        set => targetModule = value;
    }

    public bool hasTarget => TargetModule != null;
    public GameObject EnemyMesh
    {
        get => enemyMesh;
        set => enemyMesh = value;
    }

    public Vector3 TargetModulePosition
    {
        get => targetModulePosition;
        set => targetModulePosition = value;
    }

    /// <summary>
    /// Base speed scaled by the buff as a fraction, e.g. a base of 2 with alienBuffSpeed 0.5 gives
    /// 2 × 1.5 = 3.
    /// </summary>
    public float alienMoveSpeed
    {
        get { return (GameValues.Instance.alienMoveSpeed * (1 + alienBuffSpeed)); }
    }
    
    public float alienFleeSpeed
        {
            get { return (GameValues.Instance.alienFleeSpeed * (1 + alienBuffSpeed)); }
        }

    protected void Awake()
    {
        dirtComponent = GetComponent<CreateDirtBelow>();
        vulnerable = GetComponent<Vulnerable>();
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponentInChildren<Animator>();
        highlighter = GetComponent<Highlighter>();
        LastKnownRoom();
    }
    
    protected virtual void Start()
    {
        highlighter.constantColor = defaultOutlineColor;
        // Paired with the unsubscribe in OnDestroy so the manager keeps no delegate to a destroyed
        // enemy.
        RoomManager.Instance.areaChangedCallback += EscapeRoom;
    }

    /// <summary>
    /// Owner only and only when not stunned: if the room just opened is this enemy's last room,
    /// there is a 49 in 100 chance (Range(0,100) yields 0..99, and only 51..99 pass). The enemy is
    /// reactivated, and its target position moves to a random point in the room across the first
    /// open door. If no door is open, the old position stays, but the EscapeRoom trigger still
    /// fires.
    /// </summary>
    void EscapeRoom()
    {
        if (photonView.IsMine)
        {
            if (!vulnerable.isStunned)
            {
                if (RoomManager.Instance.lastOpened == lastRoom && Random.Range(0, 100) > 50)
                {
                    gameObject.SetActive(true);
                    bool foundDoor = false;
                    foreach (var door in lastRoom.spaceshipDoors)
                    {
                        // Ends the door scan once the inner loop has found a room on the far side.
                        if (foundDoor) break;
                        if (door.IsOpened)
                            foreach (var room in door.ConnectedRooms)
                            {
                                if (room != lastRoom)
                                {
                                    targetModulePosition = room.GetRandomPosInsideRoom();
                                    foundDoor = true;
                                    break;
                                }
                            }
                    }
                    animator.SetTrigger("EscapeRoom");
                }
            }
        }
    }

    protected virtual void Update()
    {
        if (keepActiveTimer > 0) keepActiveTimer -= Time.deltaTime;
        // Pins the animated child to the root so animation can't drift the mesh away from the
        // agent.
        if (animator.transform.localPosition != Vector3.zero) animator.transform.localPosition = Vector3.zero;

        // When the agent isn't rotating the enemy itself, the body turns toward the movement
        // direction by at most flyingTurnSpeed radians per second. Otherwise any leftover
        // rigidbody spin is cleared.
        if (!Agent.updateRotation && Agent.velocity.sqrMagnitude > Mathf.Epsilon)
        {
            Vector3 rotationTarget = Vector3.RotateTowards(transform.forward, Agent.velocity.normalized,
                flyingTurnSpeed * Time.deltaTime, 0.0f);
            transform.rotation = Quaternion.LookRotation(rotationTarget);
        }
        else
        {
            Rigidbody myRigidBody = GetComponent<Rigidbody>();
            if (myRigidBody && myRigidBody.angularVelocity != Vector3.zero)
            {
                myRigidBody.angularVelocity = Vector3.zero;
            }
        }

        if (updateTimer > 0.3f)
        {
            // Puts back the scale stored by GrabObjectEnemy, undoing any change made while the
            // enemy was held.
            transform.localScale = GetComponent<GrabObjectEnemy>().originalScale;
            Rigidbody rb = GetComponent<Rigidbody>();
            // An inactive enemy turns off its agent, collisions and animator, then deactivates its
            // GameObject. After that, Update no longer runs until something calls SetActive(true),
            // as EscapeRoom does.
            if (inactive)
            {
                if (agent.enabled) agent.enabled = false;
                if (rb && rb.detectCollisions) rb.detectCollisions = false;
                if (animator.enabled) animator.enabled = false;
                gameObject.SetActive(false);
                return;
            }

            // The agent comes back only when the enemy is not stunned, so a stun keeps it from
            // pathing.
            if (!vulnerable.isStunned)
                if (!agent.enabled)
                    agent.enabled = true;

            if (rb && !rb.detectCollisions)
                rb.detectCollisions = true;


            if (!animator.enabled)
                animator.enabled = true;


            // The enemy leaves the old room's list before the room is looked up again and is then
            // added to the resolved room, so its registration follows it when it changes rooms.
            if (lastRoom != null) lastRoom.enemies.Remove(this);
            var lastDiscoveredRoom = lastRoom;
            LastKnownRoom();
            
            // Entering an inactive room keeps the previous room as lastRoom. If the enemy's room
            // is still inactive after this, the next line marks the enemy inactive, and the
            // following tick shuts it down.
            if (lastRoom != null && lastDiscoveredRoom != lastRoom && lastRoom.inactive)
                lastRoom = lastDiscoveredRoom;

            if (lastRoom != null) lastRoom.enemies.Add(this);
            if (lastRoom != null && lastRoom.inactive) inactive = true;

            if (photonView.IsMine)
            {
                // True when any player is close enough to frighten the enemy in this tick.
                bool multipleInRoom = false;
                foreach (PlayerCharacter player in MultiplayerManager.instance.playerCharacters)
                {
                    float myDist = Single.MaxValue;
                    float reactDist = 0;
                    // Spray: distance runs from a point one unit in front of the spray to the
                    // enemy, with a threshold of 10, and gives fear level 2. Full bucket or broom:
                    // distance from the player, with a threshold of 3, and gives level 1.
                    if (player.isGrabbing)
                    {
                        if (player.grabbing is Spray && player.grabbing.isBeingUsed)
                        {
                            reactDist = 10;
                            myDist = Vector3.Distance(player.grabbing.transform.position + player.grabbing.transform.forward, transform.position);
                            if (myDist < reactDist)
                            {
                                multipleInRoom = true;

                                // Only a calm, untaunted enemy becomes scared. Losing its target
                                // lets it flee instead of finishing the task.
                                if (scared == 0)
                                {
                                    if(!taunted)
                                    {
                                        scared = 2;
                                        targetModule = null;
                                        animator.SetTrigger("Scared");
                                    }
                                }

                                // The first player in range ends the scan, so the other players
                                // are not checked this tick.
                                break;
                            }
                        }
                        else if ((player.grabbing is Bucket && (player.grabbing as Bucket).isFull) ||
                                 player.grabbing is Broom)
                        {
                            reactDist = 3;
                            myDist = Vector3.Distance(player.transform.position, transform.position);
                            if (myDist < reactDist)
                            {
                                multipleInRoom = true;

                                if (scared == 0)
                                {
                                    if(!taunted)
                                    {
                                        scared = 1;
                                        targetModule = null;
                                        // No Scared animation while flying, but the fear level and
                                        // the lost target still apply.
                                        if (!animator.GetBool("Flying"))
                                        {
                                            animator.SetTrigger("Scared");
                                        }
                                    }
                                }

                                break;
                            }
                        }
                    }
                }

                if (!multipleInRoom) scared = 0;
            }

            // Done last so the target is chosen from the room just resolved above.
            if (updateTargetSoon)
            {
                UpdateTargetNow();
                updateTargetSoon = false;
            }

            updateTimer = 0;
        }
        else updateTimer += Time.deltaTime;
    }

    public void CheckStun()
    {
        if (vulnerable.isStunned)
        {
            animator.SetTrigger("Stun");
        }
    }

    private void CheckHighlight()
    {
        // The outline shows only inside a room without active fog of war, and only while the enemy
        // is not stunned.
        if (currentRoom == null || (currentRoom != null && currentRoom.fogofWar.fogofWarActive) ||
            vulnerable.isStunned)
        {
            highlighter.ConstantOff();
        }
        else
        {
            highlighter.ConstantOn();
        }
    }

    public Transform GetNearestPlayerTransform()
    {
        PlayerCharacter player = null;
        if (MultiplayerManager.instance.playerCharacters.Count > 0)
        {
            // Sorts every player by straight-line distance and takes the first.
            var orderedPlayers = MultiplayerManager.instance.playerCharacters.OrderBy(character => Vector3.Distance(
                transform.position, character.transform.position)).ToList();
            player = orderedPlayers[0];
        }

        return player.transform;
    }

    /// <summary>
    /// Points away from sourcePosition, swung by a random yaw within ±FleeAngleVariation degrees
    /// and scaled by fleeDistance. E.g. enemy at the origin, source at (1,0,0), zero variation,
    /// distance 3 gives (-3,0,0). The point then snaps to the NavMesh within 10 units on area mask
    /// 1, and if that sampling fails, the raw point is returned.
    /// </summary>
    public Vector3 GetFleePosition(Vector3 sourcePosition, float fleeDistance = 1.0f)
    {
        Vector3 fleeVector = transform.position -
                             (Quaternion.Euler(0.0f,
                                  Random.Range(-GameValues.Instance.FleeAngleVariation,
                                      GameValues.Instance.FleeAngleVariation),
                                  0.0f) *
                              (sourcePosition - transform.position).normalized) * fleeDistance;
        if (NavMesh.SamplePosition(fleeVector, out var navHit, 10, 1))
        {
            fleeVector = navHit.position;
        }

        return fleeVector;
    }

    public ShipRoom GetCurrentRoom()
    {
        return LastKnownRoom();
    }

    public virtual void Die()
    {
        if (lastRoom) lastRoom.enemies.Remove(this);
        agent.isStopped = true;
        AudioManager.PlayOneShot(deathSFX, transform.position);
        GetComponent<AlienDiesFX>().StartAnimation();
        SpawnManager.Instance.Enemies.Remove(this);
        PhotonNetwork.Destroy(photonView);
    }
    
    /// <summary>
    /// Counts as a kill only when the enemy was stunned. isOnNavMesh is checked first because a
    /// stop call on an agent off the NavMesh raises an error in Unity.
    /// </summary>
    protected virtual void LostInSpace()
    {
        Debug.Log("");
        if (vulnerable.isStunned) LoopManager.Instance.hasKilled = true;
        if (agent.isOnNavMesh) agent.isStopped = true;
        GetComponent<AlienDiesFX>().StartAnimation();
        LoopManager.Instance.AddTensionLevel(GameValues.Instance.alienEliminatedTension);
        SpawnManager.Instance.Enemies.Remove(this);
        PhotonNetwork.Destroy(photonView);
    }

    public virtual void OnDestroy()
    {
        // Guards against the manager already being gone when objects are torn down.
        if (RoomManager.Instance)
        {
            if (RoomManager.Instance.areaChangedCallback != null)
                RoomManager.Instance.areaChangedCallback -= EscapeRoom;
        }
    }

    public virtual void WasHit()
    {
        // Only a moving agent is paused, so an agent stopped for another reason isn't restarted by
        // AfterHit 0.1 s later.
        if (!agent.isStopped)
        {
            agent.isStopped = true;
            Invoke(nameof(AfterHit), .1f);
        }
    }

    public virtual void AfterHit()
    {
        agent.isStopped = false;
    }

    /// <summary>
    /// True when the module can't be targeted: null, disabled, being deconstructed, in use, dirty,
    /// any door (open or not), or unable to become dirty. The null test comes before any member
    /// access, so the short-circuit stops the later lines from dereferencing null.
    /// </summary>
    public bool AbortAction(Module module = null)
    {
        if (module == null)
        {
            module = TargetModule;
        }

        bool shouldAbortAction = false;
        shouldAbortAction = shouldAbortAction || (module != null && module is ModuleDoor && ((ModuleDoor)module).IsOpened);
        shouldAbortAction = shouldAbortAction || module == null || module.enabled == false;
        shouldAbortAction = shouldAbortAction || module.IsDeconstructing;
        shouldAbortAction = shouldAbortAction || module.WhoIsUsing != null;
        shouldAbortAction = shouldAbortAction || module.IsDirty;
        shouldAbortAction = shouldAbortAction || module is ModuleDoor;
        shouldAbortAction = shouldAbortAction || module.canBecomeDirty == false;
        return shouldAbortAction;
    }

    public bool CanTargetModule(Module module = null)
    {
        return !AbortAction(module);
    }

    #region Clean

    [PunRPC]
    public void CleanRPC(bool clean)
    {
        Clean(clean);
    }

    /// <summary>
    /// Sets cleanTimer to 5 s. With stun, it spawns the water-hit effect at the enemy and stuns it
    /// unless hidden. Running coroutines stop if the current target is no longer valid.
    /// </summary>
    protected void Clean(bool stun = true)
    {
        cleanTimer = 5f;

        if (stun)
        {
            GameObject explosion = (GameObject)Instantiate(Resources.Load("FX_WaterHit"), Vector3.zero,
                Quaternion.identity);
            explosion.transform.position = transform.position;
        }

        if (isHidden == false && vulnerable != null && stun)
            vulnerable.Stun();
        if (!CanTargetModule())
        {
            StopAllCoroutines();
        }
    }

    #endregion

    /// <summary>
    /// Stores a snapshot of the target's position. If neither search finds a module, TargetModule
    /// ends null and the old position is kept.
    /// </summary>
    public void UpdateTargetNow()
    {
        TargetModule = FindModuleToTarget();
        if (TargetModule == null)
        {
            TargetModule = FindModuleToTarget(true);
        }

        if (TargetModule != null)
        {
            TargetModulePosition = TargetModule.transform.position;
        }
    }

    public void UpdateTarget()
    {
        updateTargetSoon = true;
    }

    /// <summary>
    /// Reachable rooms are sorted nearest first by distance from lastRoom, so lastRoom must be set.
    /// Candidates come only from the first room that has any; Faucet and Shop modules are excluded.
    /// The lowest Priority wins: e.g. if the nearest room has nothing and the next has modules of
    /// priority 3 and 1, the priority 1 module is returned.
    /// </summary>
    public Module FindModuleToTarget(bool searchInConnectedRooms = false)
    {
        var moduleOptions = new List<Module>();
        var reachableRooms = lastRoom.ReachableRooms();
        var distancePerRoom = lastRoom.DistanceFromOtherRooms();
        reachableRooms.Sort((x, y) => (distancePerRoom[x].CompareTo(distancePerRoom[y])));

        foreach (var room in reachableRooms)
        {
            foreach (var module in ModuleManager.Instance.Modules)
            {
                if (module.currentRoom == room && !module.ObjectId.Equals("Faucet") && !module.ObjectId.Equals("Shop") &&
                    CanTargetModule(module))
                {
                    moduleOptions.Add(module);
                }
            }

            if (moduleOptions.Count > 0)
            {
                break;
            }
        }


        if (moduleOptions.Count > 0)
        {
            moduleOptions.Sort((x, y) => (x.Priority().CompareTo(y.Priority())));
            return moduleOptions[0];
        }

        return null;
    }
}
