/*
 * Powers a ship room: the core is on while it holds a stored item and off when it holds none.
 * Awake registers it as the core of the room named in its Photon instantiation data. Each frame
 * CheckForBattery compares isOn with hasStoredItem and calls TurnOn or TurnOff, which drive the
 * animator, the power wires, sound, effects and loop tension. Emission colour follows the state
 * through the setOnColor latch. During the first moments of the match the wires are forced off and
 * the emission is set white. Getting dirty expels stored items.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class ModuleEnergyCore : Module
{
    public bool isOn;
    public bool isInDanger;
    public List<PowerWire> powerWires = new List<PowerWire>();
    public GameObject powerOnFX;
    public GameObject powerOffFX;

    private int energyLevel;
    private bool firstPowerOn;

    private bool setOnColor;
    private bool forcedOff;

    private void Awake()
    {
        // InstantiationData[0] must be the name of a scene object carrying a ShipRoom. Find
        // returns the first object with that name. The room link is set before base.Awake runs.
        currentRoom = GameObject.Find(photonView.InstantiationData[0] as string).GetComponent<ShipRoom>();
        currentRoom.roomCore = this;
        transform.parent = currentRoom.transform;
        currentRoom.constructablesInRoom.Add(this);
        firstPowerOn = false;

        base.Awake();
    }

    public override ShipRoom[] GetCurrentRoom()
    {
        return new ShipRoom[] { currentRoom };
    }

    public override void OnInitialize()
    {
        // If the room has a "Generator and Outlets" child, the serialized wire list is replaced by
        // that child's wires plus the core's own child wires. Otherwise the serialized list stays.
        // Every wire gets a back-reference to this core.
        Transform aux = currentRoom.transform.Find("Generator and Outlets");

        if (aux)
        {
            powerWires = new List<PowerWire>(aux.GetComponentsInChildren<PowerWire>());
            powerWires.AddRange(GetComponentsInChildren<PowerWire>());
        }

        foreach (PowerWire wire in powerWires)
        {
            wire.core = this;
        }

        // isOn starts opposite to hasStoredItem, so the first CheckForBattery always fires TurnOn
        // or TurnOff, syncing the animator, wires and tension with the stored item.
        isOn = !hasStoredItem;
    }

    public override int Priority() => 1;

    protected override void Update()
    {
        base.Update();

        // While matchTime is below 2, forcedOff latches and the wires and emission are overwritten
        // every frame. The else branch runs once when the window ends.
        if (LoopManager.Instance.matchTime < 2)
        {
            forcedOff = true;
            foreach (Renderer renderer in renderers)
            {
                renderer.material.SetColor("_EmissionColor", new Color(1, 1, 1, 1));
            }

            foreach (PowerWire wire in powerWires)
            {
                wire.SetState(false);
            }
        }
        else if (forcedOff)
        {
            // Once the forced-off window ends, the wires and "on" color follow the current state again.
            forcedOff = false;
            // Clearing the latch makes the on colour be written again on the next frame if the
            // core is on.
            setOnColor = false;
            if (isOn)
            {
                foreach (PowerWire wire in powerWires)
                {
                    wire.SetState(true);
                }
            }
        }

        CheckForBattery();

        if (!isOn)
        {
            // Clearing the latch here makes the next turn-on write the on colour again.
            if (setOnColor)
            {
                setOnColor = false;
            }

            // The off colour is written every frame, but only when the room has a fog-of-war
            // component that is not active.
            if (currentRoom.fogofWar && !currentRoom.fogofWar.fogofWarActive)
            {
                foreach (Renderer renderer in renderers)
                {
                    renderer.material.SetColor("_EmissionColor", GameValues.Instance.lightStripOffCurrentColor);
                }
            }
        }
        else if (!setOnColor)
        {
            setOnColor = true;
            foreach (Renderer renderer in renderers)
            {
                renderer.material.SetColor("_EmissionColor", GameValues.Instance.lightStripOnColor);
            }
        }
    }

    private void CheckForBattery()
    {
        if (!isOn && hasStoredItem)
        {
            TurnOn();
        }
        else if (isOn && !hasStoredItem)
        {
            TurnOff();
        }
    }

    private void TurnOn()
    {
        isOn = true;
        animator.SetBool("isOn", true);

        foreach (PowerWire wire in powerWires)
        {
            wire.SetState(true);
        }

        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/energy_on", thisTransform.position);

        // The spawned effect is destroyed after 3 seconds.
        Destroy(Instantiate(powerOnFX, transform.position, transform.rotation), 3);

        LoopManager.Instance.AddTensionLevel(GameValues.Instance.roomHasBatteryTension);

        // The ActivateRooms achievement counts each core at most once, however often it is
        // switched back on.
        if (!firstPowerOn)
        {
            firstPowerOn = true;
            AchievementsManager.Instance.AddValueAchievement("ActivateRooms", 1);
        }
    }

    private void TurnOff()
    {
        isOn = false;
        animator.SetBool("isOn", false);

        foreach (PowerWire wire in powerWires)
        {
            wire.SetState(false);
        }

        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/energy_off", thisTransform.position);

        Destroy(Instantiate(powerOffFX, transform.position, transform.rotation), 3);

        LoopManager.Instance.AddTensionLevel(GameValues.Instance.roomLosesBatteryTension);
    }

    public override void OnClean(bool clean)
    {
        base.OnClean(clean);

        // Expelling the stored item leaves hasStoredItem false, so the next CheckForBattery turns
        // the core off.
        if (!clean)
        {
            LoopManager.Instance.AddTensionLevel(GameValues.Instance.powerCoreGetsDirtyTension);
            ExpurgeStoredItems();
        }
    }
}
