/*
 * Drives a grabbable cleaning robot whose behaviour runs in an Animator used as a state machine
 * (aiFSM), whose states read and write this component's public fields. While enabled, two
 * coroutines run: one drains energy once a second and sets the NoBattery parameter, the other
 * keeps asking PaintDirtManager to apply Roomba dirt at the robot's position. Only the Photon
 * owner moves, drains energy or drives the state machine. Grabbing stops and disables the
 * NavMeshAgent, and releasing restores it.
 */
using System.Collections;
using Photon.Pun;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Photon.Realtime;

public class Roomba : GrabObject, IPunInstantiateMagicCallback
{
    /// <summary>
    /// Raw energy. CurrentEnergy clamps writes to 0..MaxEnergy, but Start and SpendEnergy write
    /// this field directly.
    /// </summary>
    public int currentEnergy = 0;
    public bool isRecharging = false;
    public Module homeBase;

    /// <summary>
    /// Targets are filled by RoombaStateSearch, consumed front-first by RoombaStateMove and cleared
    /// by RoombaStateBase.
    /// </summary>
    public System.Collections.Generic.List<Vector3> cleaningPositions = new System.Collections.Generic.List<Vector3>();
    private Animator aiFSM = null;
    public NavMeshAgent navMeshAgent;

    /// <summary>
    /// Destination last given to the agent. RoombaStateMove compares it with cleaningPositions[0]
    /// to tell whether a new path must be requested.
    /// </summary>
    public Vector3 moveTo;

    public float turnSpeed = 5f;

    [TitleAttribute("Roomba")]
    public override int grabPriority {get => 8;}

    [HideInInspector] public float originalSpeed;
    [HideInInspector] public float originalAcceleration;
    private bool disabled;
    private Rigidbody _rigidbody;
    public Rigidbody ThisRigidbody
    {
        get
        {
            if (_rigidbody == null) { _rigidbody = GetComponent<Rigidbody>(); }
            return _rigidbody;
        }
    }
    public bool AgentArrived
    {
        get
        {
            return (navMeshAgent.isActiveAndEnabled && // is initialized and enabled
            !navMeshAgent.pathPending && // path has been calculated
            navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance && // remaining distance is close enough
            (!navMeshAgent.hasPath || navMeshAgent.velocity.sqrMagnitude == 0f)); // no path or velocity is zero
        }
    }
    public int CurrentEnergy
    {
        get => currentEnergy;
        set
        {
            // Example: with MaxEnergy 100, setting 150 stores 100 and setting -5 stores 0.
            currentEnergy = Mathf.Clamp(value, 0, MaxEnergy);
        }
    }
    public int MaxEnergy
    {
        get => (int)GameValues.Instance.roombaMaxEnergy;
    }
    public bool IsRecharging
    {
        get => isRecharging;
        set => isRecharging = value;
    }
    public Animator roombaAnimator;

    [PunRPC]
    public void SetTextureIndex(int index)
    {
        RandomMaterial rndMaterials = GetComponentInChildren<RandomMaterial>();
        if(rndMaterials != null) { rndMaterials.Initialise(index); }
    }
    public override void Start()
    {
        base.Start();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiFSM = GetComponent<Animator>();

        // Rotation is done by hand in LateUpdate, so the agent only moves the position.
        navMeshAgent.updateRotation = false;
        
        originalSpeed = navMeshAgent.speed;
        originalAcceleration = navMeshAgent.acceleration;

        aiFSM.SetBool("NoBattery", true);

        // The cast applies to roombaRechargePerSecond before the doubling. For example, a max of
        // 100 and a recharge of 10 give a starting energy of 80.
        currentEnergy = MaxEnergy - (int)GameValues.Instance.roombaRechargePerSecond*2;
    }
    public void LateUpdate()
    {
        if (photonView.IsMine)
        {
            // Manual Rotation
            if (navMeshAgent != null && navMeshAgent.velocity.sqrMagnitude > Mathf.Epsilon)
            {
                // Turns the facing toward the agent's velocity by at most turnSpeed*deltaTime
                // radians, for example 5 * 0.016 ≈ 0.08 radians per frame at 60 fps.
                Vector3 targetDir = Vector3.RotateTowards(transform.forward, navMeshAgent.velocity.normalized, turnSpeed * Time.deltaTime, 0.0f);
                transform.rotation = Quaternion.LookRotation(targetDir);
            }
            else if(ThisRigidbody != null)
            {
                ThisRigidbody.angularVelocity = Vector3.zero;
            }
        }
    }

    private float checkPauseTimer;
    public override void Update()
    {
        // Polls the pause flag about every 0.3 seconds instead of every frame. Disabling the
        // Animator halts all state behaviours, and the disabled flag makes the resume happen only
        // once.
        if (checkPauseTimer > 0.3f)
        {
            checkPauseTimer = 0.0f;
            if (photonView.IsMine)
            {
                if (Singleton<LoopManager>.Instance.GamePaused)
                {
                    aiFSM.enabled = false;
                    disabled = true;
                }
                else if (disabled)
                {
                    aiFSM.enabled = true;
                    disabled = false;
                }
            }
        }
        else { checkPauseTimer += Time.deltaTime; }
        base.Update();
    }
    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
        StartCoroutine(Cleaning());
        StartCoroutine(SpendEnergy());
    }
    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    /// <summary>
    /// Runs on every client. It clears the base's near flag and recharging, which requires homeBase
    /// to be a ModuleRobotics, and then the owner stops the agent.
    /// </summary>
    protected override void OnGrab()
    {
        ((ModuleRobotics)homeBase).roombaIsNear = false;
        isRecharging = false;
        if (photonView.IsMine)
        {
            aiFSM.SetTrigger("Grabbed");
            // The agent is stopped and its path dropped before it is disabled. The isOnNavMesh
            // check keeps these calls off an agent that is not placed on a mesh.
            if (navMeshAgent && navMeshAgent.enabled && navMeshAgent.isOnNavMesh)
            {
                navMeshAgent.isStopped = true;
                navMeshAgent.ResetPath();
                navMeshAgent.enabled = false;
            }
            roombaAnimator.SetInteger("Stages",0);
        }
    }
    protected override void OnUngrab()
    {
        if (photonView.IsMine)
        {
            // Kinematic again so physics does not fight the re-enabled agent.
            GetComponent<Rigidbody>().isKinematic = true;
            navMeshAgent.enabled = true;
            navMeshAgent.isStopped = false;
            // Clears any unconsumed Grabbed trigger so it cannot fire after Ungrabbed.
            aiFSM.ResetTrigger("Grabbed");
            aiFSM.SetTrigger("Ungrabbed");
        }
    }
    IEnumerator SpendEnergy()
    {
        {
            while (true)
            {
                // Non-owners keep polling, so the loop takes over if ownership moves to this
                // client.
                if (!photonView.IsMine)
                {
                    yield return new WaitForSeconds(0.1f);
                    continue;
                }
                if (Singleton<LoopManager>.Instance.GamePaused)
                {
                    yield return new WaitForSeconds(0.1f);
                    continue;
                }
                yield return new WaitForSeconds(1.0f);
                if (isBeingGrabbed || !photonView.IsMine) { continue; }

                // The drain is skipped while recharging and floored at 0. For example, 3 energy
                // with 5 spent per second becomes 0.
                if(!isRecharging) { currentEnergy = Mathf.Max(currentEnergy - (int)GameValues.Instance.roombaEnergySpentPerSecond, 0); }
                // An unpowered base counts as empty even when energy is left. Otherwise, with
                // MaxEnergy 100, energy of 30 or less is low.
                if (currentEnergy <= 0 || !homeBase.isPowered)
                {
                    NoBattery();
                }
                else if (currentEnergy <= MaxEnergy * 0.3f)
                {
                    LowBattery();
                }
                else
                {
                    FullBattery();
                }
            }
        }
    }
    public void FullBattery()
    {
        aiFSM.SetBool("NoBattery",false);
        tooltipBalloon.HideBalloon("NoEnergy");
    }
    void LowBattery()
    {
        aiFSM.SetBool("NoBattery", false);
        tooltipBalloon.HideBalloon("NoEnergy");
    }
    void NoBattery()
    {
        aiFSM.SetBool("NoBattery", true);
        tooltipBalloon.ShowBalloon("NoEnergy");
        AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/03_Cleaner_Robot/drone_ooe", transform.position);
    }
    IEnumerator Cleaning()
    {
        // Runs only for the owner and never while the robot is held or stored. The RPC goes
        // through the server to all clients with the position and yaw.
        if (photonView.IsMine)
        {
            if (!isBeingGrabbed && !IsBeingStored)
            {
                if (photonView.IsMine)
                {
                    float zRotation = gameObject.transform.localEulerAngles.y;
                    PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllViaServer, DirtType.Roomba, gameObject.transform.position, zRotation);
                }
            }
        }
        // Waits 0.1 s plus any pause, then starts a fresh copy of itself and ends, so each cycle
        // makes one cleaning pass.
        yield return new WaitForSeconds(0.1f);
        while (Singleton<LoopManager>.Instance.GamePaused)
        {
            yield return new WaitForSeconds(0.1f);
        }
        StartCoroutine(Cleaning());
    }
    void IPunInstantiateMagicCallback.OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // The first instantiation value is the PhotonView ID of the home base. The link is set
        // both ways, so that view must carry ModuleRobotics.
        object[] instantiationData = photonView.InstantiationData;
        if (instantiationData.Length > 0)
        {
            PhotonView homeBase = PhotonView.Find((int)instantiationData[0]);
            ModuleRobotics roomHolder = homeBase.GetComponent<ModuleRobotics>();
            this.homeBase = roomHolder;
            roomHolder.roomba = this;
        }
    }

}
