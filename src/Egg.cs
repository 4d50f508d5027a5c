/*
 * Base class for networked eggs. Initialize splits the spawn time into three equal stages. The
 * master client then counts down unpaused time, advances the animator's Stages integer at each
 * step with a grow sound, and at the third stage sends the Hatch RPC, which each subclass
 * implements. FindDoor binds the egg to the nearest slot of the nearest door. Clean, also
 * reachable as CleanRPC, frees that slot, pops the egg with a water effect, destroys it and
 * reports through OnEggDestroyed with no enemy.
 */
using UnityEngine;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine.Events;
public abstract class Egg : MonoBehaviour
{
    public ShipRoom GetRoom()
    {
        // The room is looked up on first use and cached.
        if (room == null)
            room = Singleton<RoomManager>.Instance.GetRoomThatContains(transform.position, 2);

        return room;
    }
    public Cell GridPosition { get { return gridPosition; } }
    protected int animationStages = 3;
    [SerializeField] protected GameObject eggExplosionPrefab;
    [SerializeField] protected GameObject eggExplosionPainterPrefab;
    [SerializeField] [FMODUnity.EventRef] [FoldoutGroup("Audio", 1)] private string spawnSFX;
    private Animator eggAnimator;
    protected Transform thisTransform;
    protected Cell gridPosition;
    public ShipRoom room;
    public PhotonView photonView;
    public float spawnTimer;
    protected float animationTimerStep;
    protected int currentAnimationStage;
    protected int animationStepTemp;
    public ModuleDoor door;
    public Transform slotOnDoor;
    /// <summary>
    /// Called with the egg and the enemy it produced, or null when the egg is cleaned instead.
    /// </summary>
    public UnityAction<Egg, EnemyAI> OnEggDestroyed;
    protected GameObject fx;

    public void Awake()
    {
        thisTransform = GetComponent<Transform>();
        photonView = GetComponent<PhotonView>();

        // Every egg is shrunk to three quarters on Awake. EggCockroachFlying undoes this in
        // Initialize.
        transform.localScale *= 0.75f;

        eggAnimator = GetComponentInChildren<Animator>();
    }

    public virtual void Initialize(float spawnTimer, Cell gridPosition)
    {
        this.gridPosition = gridPosition;
        // For example, a spawnTimer of 6 gives 2-second stages. The countdown starts at one stage,
        // not the whole time.
        animationTimerStep = spawnTimer / animationStages;
        this.spawnTimer = animationTimerStep;
        currentAnimationStage = 0;
        // 99 never equals a stage, so the first step always plays its sound.
        animationStepTemp = 99;

        AudioManager.PlayOneShot(spawnSFX, thisTransform.position);
    }

    private void Update()
    {
        // Only the master client counts down. Clients learn of the hatch through the RPC.
        if (PhotonNetwork.IsMasterClient && !Singleton<LoopManager>.Instance.GamePaused)
        {
            spawnTimer -= Time.deltaTime;
            if (spawnTimer <= 0)
            {
                // The stage is raised before it is used, so reaching stage 1 plays the sound whose
                // name ends in 02.
                eggAnimator.SetInteger("Stages", ++currentAnimationStage);
                spawnTimer = animationTimerStep;

                if (animationStepTemp != currentAnimationStage)
                {
                    AudioManager.PlayOneShot("event:/05_Enemies/basic_enemy_egg_grow_0" + (currentAnimationStage + 1), transform.position);
                    animationStepTemp = currentAnimationStage;
                }

                // Hatches after the third step, which adds up to the full time passed to
                // Initialize.
                if (currentAnimationStage == animationStages)
                {
                    photonView.RPC("Hatch", RpcTarget.All);
                }
            }
        }
    }

    [PunRPC]
    protected abstract void Hatch();

    [PunRPC]
    public void FindDoor()
    {
        // Picks the closest ModuleDoor among all modules.
        float smallestDistance = float.MaxValue;
        foreach (var module in Singleton<ModuleManager>.Instance.Modules)
            if (module is ModuleDoor)
            {
                float distance = Vector3.Distance(transform.position, module.transform.position);
                if (distance < smallestDistance)
                {
                    smallestDistance = distance;
                    door = (ModuleDoor)module;
                }
            }

        smallestDistance = float.MaxValue;
        // Needs at least one ModuleDoor to have been found. The nearest slot on that door is then
        // chosen the same way.
        foreach (var slot in door.allEggSlots)
        {
            float distance = Vector3.Distance(transform.position, slot.position);
            if (distance < smallestDistance)
            {
                smallestDistance = distance;
                slotOnDoor = slot;
            }
        }

        // Records this egg in the door's slot so Clean can free it later.
        door.slotToEgg[slotOnDoor] = this;
    }

    [PunRPC]
    public void CleanRPC(bool clean)
    {
        // Removes any hatch effect before cleaning.
        if (fx)
        {
            Destroy(fx);
        }

        Clean(clean);
    }

    public void Clean(bool clean)
    {
        // With clean false, only OnClean runs.
        if (clean)
        {
            if (door != null)
            {
                door.slotToEgg[slotOnDoor] = null;
            }

            StopAllCoroutines();

            GameObject newBubble = Instantiate(Resources.Load<GameObject>("FX_WaterHit"), Vector3.zero, Quaternion.identity);
            newBubble.transform.position = transform.position;

            LeanTween.scale(gameObject, new Vector3(0, 0, 0), 0.35f);
            // Destroy waits the same 0.35 s as the shrink tween, so the shrink finishes first.
            Destroy(gameObject, 0.35f);

            if(OnEggDestroyed != null && OnEggDestroyed.GetInvocationList().Length > 0)
            {
                OnEggDestroyed.Invoke(this, null);
            }
        }

        OnClean(clean);
    }

    protected virtual void OnClean(bool clean)
    {
    }

    [PunRPC]
    public void SetRoom(string roomName)
    {
        // The room is found by GameObject name, so room names must be unique in the scene.
        room = GameObject.Find(roomName).GetComponent<ShipRoom>();
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, 2.3f);
    }
}
