/*
 * Holds the state of a gardening robot, read by the Floomba state behaviours: energy, home base,
 * the horta it is working on and its NavMeshAgent. Start fills energy to the maximum and starts a
 * coroutine that drains it once per second. Update draws any held item toward the grab trigger. On
 * Photon instantiation, the first instantiation data entry is taken as the view ID of the
 * ModuleFlobotics used as home base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using HighlightingSystem;
using RotaryHeart.Lib.SerializableDictionary;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class Floomba : Character, IPunInstantiateMagicCallback
{
    public int currentEnergy;
    public bool isRecharging;

  

    public Module homeBase;
    public ModuleHorta targetHorta;

    private Animator aiFSM;
    public NavMeshAgent navMeshAgent;
    public Vector3 moveTo;

    /// <summary>
    /// Arrived means no path is still being computed, the agent is within stopping distance, and it
    /// either has no path or has stopped moving.
    /// </summary>
    public bool AgentArrived
    {
        get
        {
            return !navMeshAgent.pathPending && navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance
                                             && (!navMeshAgent.hasPath || navMeshAgent.velocity.sqrMagnitude == 0f);
        }
    }

    public int CurrentEnergy
    {
        get => currentEnergy;
        // The setter clamps to 0..MaxEnergy, but SpendEnergy writes the field directly with only a
        // floor of 0.
        set { currentEnergy = Mathf.Clamp(value, 0, MaxEnergy); }
    }

    public int MaxEnergy
    {
        // The configured maximum is cast to int, dropping any fraction.
        get { return (int)GameValues.Instance.roombaMaxEnergy; }
    }

    public bool IsRecharging
    {
        get => isRecharging;
        set => isRecharging = value;
    }

    public override void Start()
    {
        base.Start();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiFSM = GetComponent<Animator>();
        currentEnergy = MaxEnergy;
        StartCoroutine(SpendEnergy());
    }

    void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    public override void Update()
    {
        if (grabTrigger != null)
        {
            // Each frame closes half the remaining gap, so the item catches up quickly without
            // snapping.
            if (isGrabbing)
                grabbing.transform.position =
                    Vector3.Lerp(grabbing.transform.position, grabTrigger.transform.position, 0.5f);
        }
    }

    IEnumerator SpendEnergy()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            // E.g. 10 energy at 3 per second goes 7, 4, 1, then stays at 0.
            currentEnergy = Mathf.Max(currentEnergy - (int)GameValues.Instance.roombaEnergySpentPerSecond, 0);
        }
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] instantiationData = photonView.InstantiationData;
        // Without instantiation data, homeBase keeps its serialized value.
        if (instantiationData.Length > 0)
        {
            PhotonView photonView = PhotonView.Find((int)instantiationData[0]);
            ModuleFlobotics moduleFlobotics = photonView.GetComponent<ModuleFlobotics>();
            homeBase = moduleFlobotics;
        }
    }
}
