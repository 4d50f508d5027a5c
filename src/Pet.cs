/*
 * A networked pet character that owns energy, activity flags and a state machine. The state
 * machine starts in DogStateMoveAroundPlayer and only the owning client updates it. Update
 * switches the nav agent on or off to match pause, eating and resting, then ticks energy and the
 * states. The resting, eating and drinking flags are synced through Photon serialization.
 * Instantiation data gives the PhotonView of its ModulePets home base. UpdateTarget and
 * ClosestPlayer choose targets by straight-line distance.
 */
using static SimpleStateMachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Photon.Pun;
using Photon.Realtime;
using Sirenix.OdinInspector;

public class Pet : Character, IPunObservable, IPunInstantiateMagicCallback
{
    [Title("Pet")]
    public int currentEnergy;
    public bool isResting;
    public bool isEating;
    public bool isDrinking;

    public static List<Pet> pets = new List<Pet>();
    public Module homeBase;

    protected Machine stateMachine;
    public NavMeshAgent navMeshAgent;

    public Vector3 moveTo;

    public Transform target;

    public float actionDelay;

    public GameObject fx;

    /// <summary>
    /// timer accumulates frame time for the roughly once-a-second energy tick in ManageEnergy.
    /// </summary>
    private float timer;

    /// <summary>
    /// An action needs an expired delay, at least the minimum energy, and no resting or eating. The
    /// drinking state also sets isEating, so it blocks actions too.
    /// </summary>
    public bool canMakeAction
    { get { return (actionDelay <= 0 && currentEnergy >= (int)GameValues.Instance.petMinEnergyForAction && !isResting && !isEating); } }

    /// <summary>
    /// homeBase must be a ModulePets, because the cast throws otherwise.
    /// </summary>
    public Transform bed
    {
        get
        {
            return ((ModulePets)homeBase).bedCenter;
        }
    }
    public Transform bedFront
    {
        get
        {
            return ((ModulePets)homeBase).bedFront;
        }
    }

    /// <summary>
    /// Arrival means no path is still being computed and the remaining distance is within
    /// stoppingDistance. It also needs either no path or zero velocity. With a stoppingDistance of
    /// 1.15 and 1.0 left, a stopped agent counts as arrived.
    /// </summary>
    public bool AgentArrived {
        get
        {
            return
                !navMeshAgent.pathPending &&
                navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance &&
                (!navMeshAgent.hasPath || navMeshAgent.velocity.sqrMagnitude == 0f);
        }
    }

    public int CurrentEnergy
    {
        get
        {
            return currentEnergy;
        }
        set
        {
            // Values are clamped to [0, MaxEnergy], but code that writes currentEnergy directly
            // bypasses this.
            currentEnergy = Mathf.Clamp(value, 0, MaxEnergy);
        }
    }

    public int MaxEnergy
    {
        get
        {
            return (int)GameValues.Instance.petMaxEnergy;
        }
    }

    public float turnSpeed = 9;

    public override void Start()
    {
        base.Start();

        navMeshAgent = GetComponent<NavMeshAgent>();
        // Rotation is turned off here because LateUpdate steers the facing itself.
        navMeshAgent.updateRotation = false;
        stateMachine = new Machine();
        // obj must be set before Start so the first state's OnStateEnter can cast it to the pet.
        stateMachine.obj = this;
        stateMachine.Start(new DogStateMoveAroundPlayer());
        currentEnergy = MaxEnergy;
    }

    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    public void LateUpdate()
    {
        if (navMeshAgent.velocity.sqrMagnitude > Mathf.Epsilon)
        {
            // RotateTowards limits the turn to turnSpeed radians per second, so 9 gives at most
            // about 0.15 radians at 60 fps.
            Vector3 turnVector = Vector3.RotateTowards(
                transform.forward,
                navMeshAgent.velocity.normalized,
                turnSpeed * Time.deltaTime,
                0);
            transform.rotation = Quaternion.LookRotation(turnVector);
        }
        else
        {
            // When the agent is still, leftover physics spin is cancelled.
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
    }

    public override void Update()
    {
        if (outlineHighlight)
            highlighter.Hover(currHighlightColor);

        // While paused, the agent is disabled and nothing else runs, including energy and states.
        if (Singleton<LoopManager>.Instance.GamePaused)
        {
            navMeshAgent.enabled = false;
            return;
        }

        // Eating and resting freeze the agent. States that need movement re-enable it themselves.
        if (isEating || isResting)
        {
            navMeshAgent.enabled = false;
        }
        else
        {
            navMeshAgent.enabled = true;
        }

        if (photonView.IsMine)
            charAnimator.SetFloat("Speed", navMeshAgent.velocity.magnitude);

        // actionDelay counts down on every client, unlike energy, which ticks only on the owner.
        if (actionDelay > 0)
            actionDelay -= Time.deltaTime;

        if (photonView.IsMine)
        {
            ManageEnergy();
            stateMachine.Update();
        }
    }

    public PlayerCharacter ClosestPlayer(List<PlayerCharacter> players)
    {
        // Sorts the caller's list in place, nearest first. An empty list makes the index throw.
        players.Sort(delegate (PlayerCharacter v1, PlayerCharacter v2) {
            return (Vector3.Distance(transform.position, v1.transform.position).CompareTo(Vector3.Distance(transform.position, v2.transform.position)));
        });
        return players[0];
    }

    /// <summary>
    /// Each tick applies one change, checked in order: drinking, eating, resting, then drain. With
    /// 10 energy and a drain of 2 it falls to 8. At or below the minimum for actions, the machine
    /// switches to PetStateBase on every tick.
    /// </summary>
    public void ManageEnergy()
    {
        if (timer > 1)
        {
            timer = 0;

            if (isDrinking)
            {
                currentEnergy = Mathf.Clamp(currentEnergy + (int)GameValues.Instance.petDrinkRecoverPerSecond, 0, MaxEnergy);
            }
            else if (isEating)
            {
                currentEnergy = Mathf.Clamp(currentEnergy + (int)GameValues.Instance.petFoodRecoverPerSecond, 0, MaxEnergy);
            }
            else if (isResting)
            {
                currentEnergy = Mathf.Clamp(currentEnergy + (int)GameValues.Instance.petRecoverPerSecond, 0, MaxEnergy);
            }
            else
            {
                currentEnergy = Mathf.Max(currentEnergy - (int)GameValues.Instance.petEnergySpentPerSecond, 0);
            }

            if (currentEnergy <= (int)GameValues.Instance.petMinEnergyForAction) {
                stateMachine.StartState(new PetStateBase());
            }
        }
        else timer += Time.deltaTime;
    }

    public void UpdateTarget()
    {
        Vector3 petPos = transform.position;

        ShipRoom room = GetCurrentRoom();
        List<ShipRoom> rooms = room.ReachableRooms();

        List<Transform> foundEnemies = new List<Transform>();
        List<Transform> foundEnemiesInRoom = new List<Transform>();

        foreach (EnemyAI enemy in Singleton<SpawnManager>.Instance.Enemies)
        {
            // Enemies in the pet's own room are preferred, and enemies in reachable rooms are the
            // fallback. Stunned or inactive enemies are ignored.
            if(enemy != null && enemy.gameObject.activeInHierarchy && enemy.lastRoom == room && !enemy.Vulnerable.isStunned)
            {
                foundEnemiesInRoom.Add(enemy.transform);
            }

            // Like the check above, this skips a null enemy.
            if (enemy != null && rooms.Contains(enemy.lastRoom) && enemy.gameObject.activeInHierarchy && !enemy.Vulnerable.isStunned)
                foundEnemies.Add(enemy.transform);
        }

        Transform finalTarget = null;

        if (foundEnemiesInRoom.Count > 0)
        {
            foundEnemiesInRoom.Sort(delegate (Transform v1, Transform v2) {
                return (Vector3.Distance(petPos, v1.position).CompareTo(Vector3.Distance(petPos, v2.position)));
            });
            finalTarget = foundEnemiesInRoom[0];
        }
        else if (foundEnemies.Count > 0)
        {
            foundEnemies.Sort(delegate (Transform v1, Transform v2) {
                return (Vector3.Distance(petPos, v1.position).CompareTo(Vector3.Distance(petPos, v2.position)));
            });
            finalTarget = foundEnemies[0];
        }

        // target becomes null when no enemy qualifies.
        target = finalTarget;
    }

    void IPunInstantiateMagicCallback.OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // Element 0 of the instantiation data is taken as the PhotonView ID of the home
        // ModulePets.
        object[] data = photonView.InstantiationData;

        if (data.Length > 0)
        {
            PhotonView targetViewId = PhotonView.Find((int)data[0]);
            ModulePets pets = targetViewId.GetComponent<ModulePets>();
            homeBase = pets;
        }
    }
    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The read order must match the write order: resting, eating, drinking.
        if (stream.IsWriting)
        {
            stream.SendNext(isResting);
            stream.SendNext(isEating);
            stream.SendNext(isDrinking);
        }
        else
        {
            isResting = (bool)stream.ReceiveNext();
            isEating = (bool)stream.ReceiveNext();
            isDrinking = (bool)stream.ReceiveNext();
        }
    }
}
