/*
 * Runs a powered ship door that players open and close by holding an interaction, and that holds
 * eggs in slots on its two sides. Each frame, Update derives activation from dirt and the
 * connected rooms' cores, tints the emission strips to match, and runs three countdowns in a
 * chain: keepOpenTimer starts previewTimer, and previewTimer's expiry closes the door. holdTimer
 * limits how long one player's interaction lasts. slotToEgg is shared egg state: Awake must seed a
 * key for every slot before any egg query runs, because the lookups use the indexer. Closing and
 * finishing an interaction make the master client broadcast CleanRPC to all clients.
 */
using Photon.Pun;
using Rewired.UI.ControlMapper;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class ModuleDoor : Module , IPunObservable
{
    [Title("SPACESHIP DOOR", null, TitleAlignments.Left, true, true)]
    [SerializeField]
    private Animator doorAnimator;
    public Transform playerInteractPositionPositive;
    public Transform playerInteractPositionNegative;
    public Transform[] eggPositionPos;
    public Transform[] eggPositionNeg;
    [SerializeField]
    private float openTimePerStage = 2f;
    public int maxEggs = 3;
    /// <summary>
    /// Cached union of both side arrays, positive side first. The getter builds it only when it is
    /// null or empty.
    /// </summary>
    private List<Transform> _allEggSlots;

    private ShipRoom[] connectedRooms;
    private Transform currentplayerInteractPosition;
    /// <summary>
    /// Maps each slot Transform to its Egg, or to null when the slot is empty. The indexer lookups
    /// below depend on every slot already having a key.
    /// </summary>
    public Dictionary<Transform, Egg> slotToEgg = new Dictionary<Transform, Egg>();

    private NavMeshAgent agent;

    /// <summary>
    /// keepOpenTimer counts down to the start of the close preview. previewTimer counts down to the
    /// actual close and uses -1 to mean "not running".
    /// </summary>
    private float keepOpenTimer;
    private float previewTimer;
    public bool isActivated;

    public List<Renderer> emissionRenderers;

    private float holdTimer;

    private bool wasActivated;

    public List<Transform> allEggSlots
    {
        get
        {
            // Example: with two positive slots and one negative slot, the list is [pos0, pos1,
            // neg0].
            if(_allEggSlots == null || _allEggSlots.Count == 0)
            { 
                _allEggSlots = new List<Transform>();
                foreach (Transform eggSlot in eggPositionPos)
                {
                    _allEggSlots.Add(eggSlot);
                }
                foreach (Transform eggSlot in eggPositionNeg)
                {
                    _allEggSlots.Add(eggSlot);
                }
            }
            return _allEggSlots;
        }
    }

    /// <summary>
    /// Returns as soon as it finds the first occupied slot. An unseeded slot key would throw here
    /// instead of reading as empty.
    /// </summary>
    public bool hasAnyEgg { get {
            foreach (Transform item in allEggSlots)
            {
                if(slotToEgg[item] != null)
                {
                    return true;
                }
            }
            return false;
        } }

    /// <summary>
    /// Builds a new list on every call, so callers can change slotToEgg while they iterate over the
    /// result.
    /// </summary>
    public List<Egg> eggs
    {
        get
        {
            List<Egg> eggs = new List<Egg>();

            foreach (Transform item in allEggSlots)
            {
                Egg e = slotToEgg[item];
                if (e != null)
                {
                    eggs.Add(e);
                }

            }

            return eggs;
        }

    }

    public ShipRoom[] ConnectedRooms { get => connectedRooms; set => connectedRooms = value; }
    /// <summary>
    /// The door counts as open while the "Opened" flag is set, and also while the close preview is
    /// still counting down (CloseTimer &gt; 0).
    /// </summary>
    public bool IsOpened => doorAnimator != null && (doorAnimator.GetBool("Opened") || doorAnimator.GetFloat("CloseTimer") > 0);

    /// <summary>
    /// Instantiation data holds one room object name per entry. Each named room becomes a connected
    /// room and registers this door in its door list.
    /// </summary>
    void Awake()
    {
        if (photonView.InstantiationData != null)
        {
            List<ShipRoom> rooms = new List<ShipRoom>();
                for (int i = 0; i < photonView.InstantiationData.Length; i++)
            {
                ShipRoom r = GameObject.Find((string)photonView.InstantiationData[i]).GetComponent<ShipRoom>();
                rooms.Add(r);
                r.spaceshipDoors.Add(this);
                r.spaceshipDoors.Add(this);

            }
            ConnectedRooms = rooms.ToArray();
        }
        // Seeds every slot key with null, so that later indexer reads report the slot as empty
        // instead of throwing.
        foreach (var item in allEggSlots)
        {
            slotToEgg[item] = null;
        }
        base.Awake();
    }

    public override int Priority()
    {
        return 3;
    }

    void Update()
    {
        base.Update();
        if (!Singleton<LoopManager>.Instance.GamePaused)
        {

            // Compares against last frame's value, so each branch below runs only once per change
            // of activation.
            isActivated = CheckActivation();
            if (isActivated && !wasActivated)
            {
                // Just turned on:
                previewTimer = -1;

                wasActivated = true;
            }
            else if (!isActivated && wasActivated)
            {
                // Just turned off
                if(IsOpened)
                {
                    ResetOpenTimer();
                }

                wasActivated = false;
            }

            // Emission
            foreach (var emissionRend in emissionRenderers)
            {
                if (!emissionRend.material.IsKeywordEnabled("_EmissionColor"))
                {
                    emissionRend.material.EnableKeyword("_EmissionColor");
                }
                emissionRend.material.SetColor("_EmissionColor", isActivated ? GameValues.Instance.lightStripOnColor : GameValues.Instance.lightStripOffCurrentColor);
            }

            // The dirt balloon shows only while the door is dirty and at least one connected room
            // has a player inside. Otherwise it is hidden if it is currently showing.
            if (isDirty)
            {
                if (connectedRooms.Any(room => room.HasAnyPlayerInside()))
                {
                    ShowDirtBalloon(true);
                }
                else if (tooltipBalloon.isShowing)
                {
                    ShowDirtBalloon(false);
                }
            }
            else if (tooltipBalloon.isShowing)
            {
                ShowDirtBalloon(false);
            }

            // Example: previewTimer starts at the preview duration, falls each frame, and the
            // first frame it drops below 0 closes the door. After that it stays negative, so it
            // closes only once.
            if (previewTimer >= 0)
            {
                previewTimer -= Time.deltaTime;
                if (previewTimer < 0)
                {
                    CloseDoorManual();
                }
            }
            // Sent every frame. The animator reads a value of 0 or less as "no close preview
            // running".
            doorAnimator.SetFloat("CloseTimer", previewTimer);

            // While someone is using the door, the hold window runs down. When it expires, an open
            // door gets a fresh keep-open countdown and the interaction is cancelled.
            if (whoIsUsing != null)
            {
                holdTimer -= Time.deltaTime;
                if (holdTimer < 0)
                {
                    if (doorAnimator.GetBool("Opened"))
                    {
                        ResetOpenTimer();
                    }
                    CancelProcessing();
                    holdTimer = 0;
                }
            }
            else if (holdTimer > 0 && doorAnimator.GetBool("Opened"))
            {
                CloseDoorManual();
                CancelInvoke();
            }

            // The keep-open countdown is frozen while the door is activated. On reaching zero it
            // hands over to the close preview.
            if (keepOpenTimer > 0 && !isActivated)
            {
                keepOpenTimer -= Time.deltaTime;
                if (keepOpenTimer <= 0)
                {
                    StartCloseTimer();
                }
            }

            if(tooltipBalloon)
                tooltipBalloon.transform.rotation = Quaternion.LookRotation(CameraManager.Instance.virtualCamera.transform.forward, Vector3.up);
        }
    }


    /// <summary>
    /// Picks an empty slot on one side. With random true the choice is uniform over the empty
    /// slots; otherwise it returns the first empty slot in array order. It returns null when that
    /// side is full.
    /// </summary>
    public Transform GetEmptyEggSlotPosition(bool positive, bool random = true)
    {
        Transform[] eggSlots;
        List<Transform> validSlots = new List<Transform>();

        if (positive)
        {
            eggSlots = eggPositionPos;
        }
        else
        {
            eggSlots = eggPositionNeg;
        }

        foreach (Transform eggSlot in eggSlots)
        {
            if (slotToEgg[eggSlot] == null)
            {
                if (random)
                {
                    validSlots.Add(eggSlot);
                }
                else
                {

                    return eggSlot;
                }
            }
        }
        // The int overload of Random.Range excludes its max, so every index from 0 to Count-1 can
        // be chosen.
        if (random && validSlots.Count > 0)
        {
            return validSlots[UnityEngine.Random.Range(0, validSlots.Count)];
        }
        return null;
    }

    public override void OnStartQuarantine()
    {
        // clean all eggs
        foreach (Egg egg in eggs)
        {
            egg.Clean(true);
        }
    }

    public bool CanSpawnAnEgg()
    {
        if(InQuarantine)
        {
            return false;
        }
        // Example: with maxEggs 3, two occupied slots allow a spawn and three do not. Quarantine
        // blocks spawning regardless of the count.
        int eggCount = allEggSlots.FindAll(slot => slotToEgg[slot] != null).Count; 
        if (eggCount < maxEggs)
        {
            return true;
        }
        return false;
    }

    public bool CanSpawnOnSide(bool positive)
    {
        Transform[] oppositeTransform;
        if (positive)
        {
            oppositeTransform = eggPositionNeg;
        }
        else
        {
            oppositeTransform = eggPositionPos;
        }

        // Any egg on the opposite side forbids this side, so eggs from this check collect on one
        // side at a time.
        foreach (Transform item in oppositeTransform)
        {
            if (slotToEgg[item] != null)
            {
                return false;
            }
        }
        return CanSpawnAnEgg();
    }

    public override void OnClean(bool clean)
    {
        base.OnClean(clean);
        if (clean)
        {
            // Wake up rooms
            foreach (var room in connectedRooms)
            {
                if (room.inactive)
                {
                    room.SetInactive(false);
                }
            }
            foreach (var item in allEggSlots)
            {
                slotToEgg[item] = null;
            }
            // The tension boost happens only while the "Progression" music parameter is still 0.
            // Setting it to 1 stops later cleans from repeating the boost.
            if(AudioManager.GetMusicParameter("Progression") == 0)
            {
                Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.initialTension);
                AudioManager.SetMusicParameter("Progression", 1);
            }
        }
    }

    void StartPlayerAnimation()
    {
        // A positive local x means the user stands on the positive side, so the player is snapped
        // to the matching interaction point.
        if(transform.InverseTransformPoint(whoIsUsing.transform.position).x > 0)
        {
            currentplayerInteractPosition = playerInteractPositionPositive;
        }
        else
        {
            currentplayerInteractPosition = playerInteractPositionNegative;
        }
        
        // The NavMeshAgent is turned off so the tweens can move the transform without the agent
        // taking over. EndPlayerAnimation turns it back on.
        agent = whoIsUsing.GetComponent<NavMeshAgent>();
        if (agent)
        {
            agent.enabled = false;
        }
        whoIsUsing.charAnimator.SetBool("isOpening", true);
        AudioManager.PlayOneShot("event:/06_Items/02_Spaceship_Structural_Items/01_Hatch/door_clunk_close_lever", transform.position);
        // Moves the player to the interaction point's x and z but keeps the player's own height,
        // and turns them to face it, both over 0.2 seconds.
        LeanTween.move(whoIsUsing.gameObject, new Vector3(currentplayerInteractPosition.position.x, whoIsUsing.transform.position.y, currentplayerInteractPosition.position.z), 0.2f);
        LeanTween.rotate(whoIsUsing.gameObject, currentplayerInteractPosition.eulerAngles, 0.2f);
    }

    /// <summary>
    /// Requires whoIsUsing to be set. It resets the processing timer, restores the agent, re-offers
    /// this module to the player, then clears the user.
    /// </summary>
    void EndPlayerAnimation()
    {
        timer = 0;
        blockPlayerInput = true;
        whoIsUsing.charAnimator.SetBool("isOpening", false);
        if (agent != null)
        {
            agent.enabled = true;
        }
        blockPlayerInput = false;
        whoIsUsing.ModuleInReach(this, true);
        whoIsUsing = null;
    }

    [PunRPC]
    void InitializeEntranceDoor()
    {
        // Find the spaceship entrance and insert this door
        SpaceshipNode entranceNode = Spaceship.Instance.generator.roomNodes.Find(obj => obj.isSpaceshipEntrance);
        ShipRoom spaceshipEntranceRoom = entranceNode.transform.GetComponent<ShipRoom>();
        ConnectedRooms = new ShipRoom[] { spaceshipEntranceRoom };
        spaceshipEntranceRoom.isSpaceshipEntrance = true;
        spaceshipEntranceRoom.entranceDoor = this;
        Singleton<RoomManager>.Instance.entranceRoom = spaceshipEntranceRoom;

        // Set door parent to spaceship
        transform.SetParent(Spaceship.Instance.transform);
    }

    /// <summary>
    /// Dirt always deactivates the door. Otherwise one connected room whose core exists and is off
    /// is enough to deactivate it. Null rooms, rooms without a core, and a null connectedRooms
    /// array do not block activation.
    /// </summary>
    bool CheckActivation()
    {
        if(isDirty)
        {
            return false;
        }

        if (connectedRooms != null)
        {
            foreach (var room in connectedRooms)
            {
                if (room != null && room.roomCore != null)
                {
                    if (!room.roomCore.isOn)
                        return false;
                }

            }
        }
        return true;
    }

    void StartCloseTimer()
    {
        previewTimer = GameValues.Instance.DoorClosePreviewDuration;
    }

    void ResetOpenTimer()
    {
        // A single-player game uses its own keep-open duration; any other player count uses the
        // multiplayer one.
        keepOpenTimer = MultiplayerManager.instance.playerCount == 1 ? GameValues.Instance.DoorClosingTimeSingleplayer : GameValues.Instance.DoorClosingTimeMultiplayer;
    }

    void CloseDoorManual()
    {
        AudioManager.PlayOneShot("event:/06_Items/02_Spaceship_Structural_Items/01_Hatch/door_close", transform.position);
        doorAnimator.SetBool("Opened", false);
        // Only the master client broadcasts CleanRPC(true), so each close triggers one network
        // clean for all clients.
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("CleanRPC", RpcTarget.All, true);
        }
    }

    /// <summary>
    /// Coroutine that waits the given seconds, then plays the sound event at the door's position.
    /// </summary>
    IEnumerator DelayedPlay(string evnt, float delay)
    {
        yield return new WaitForSeconds(delay);
        AudioManager.PlayOneShot(evnt, transform.position);
    }

    #region IPun Callback and Events:
    public override void OnStartProcessing()
    {
        // Open door: the hold window becomes the close hold time. If no close preview is running,
        // the door closes at once. Any running preview is cancelled either way.
        if (doorAnimator.GetBool("Opened"))
        {
            holdTimer = GameValues.Instance.DoorHoldTimeToClose;
            if (previewTimer <= 0)
            {
                CloseDoorManual();
            }
            previewTimer = -1;
        }
        else
        {
            // Closed door: it opens immediately and the hold window becomes the open hold time.
            holdTimer = GameValues.Instance.DoorHoldTimeToOpen;
            doorAnimator.SetBool("Opened", true);
            AudioManager.PlayOneShot("event:/06_Items/02_Spaceship_Structural_Items/01_Hatch/door_open", transform.position);
        }
        blockPlayerInput = true;
        // The base processing timer is set one second longer than the hold window.
        timer = holdTimer + 1f;
        StartPlayerAnimation();
    }
    public override void OnCancelProcessing(GrabObject input)
    {
        if (whoIsUsing != null)
        {
            EndPlayerAnimation();
        }
        // Same keep-open duration choice as ResetOpenTimer. It runs after the player animation
        // ends, whether or not anyone was using the door.
        keepOpenTimer = MultiplayerManager.instance.playerCount == 1 ? GameValues.Instance.DoorClosingTimeSingleplayer : GameValues.Instance.DoorClosingTimeMultiplayer;
    }
    public override void OnFinishedProcessing(Character whoWasUsing)
    {
        EndPlayerAnimation();
        keepOpenTimer = MultiplayerManager.instance.playerCount == 1 ? GameValues.Instance.DoorClosingTimeSingleplayer : GameValues.Instance.DoorClosingTimeMultiplayer;
        // Only the master client sends the clean RPC to all clients, matching CloseDoorManual.
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("CleanRPC", RpcTarget.All, true);
        }
    }

    #endregion
}
