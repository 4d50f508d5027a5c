/*
 * Hosts a cleaning robot. On initialise the owning client spawns the robot through Photon, and a
 * coroutine then adds recharge energy each second while the station is powered. Trigger callbacks
 * track which robot is docked, and only that docked robot is recharged.
 */
using FMODUnity;
using Photon.Pun;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

public class ModuleFlobotics : Module
{
    [Title("Flobotics")]
    public GameObject floombaPrefab;

    private Floomba floomba;

    public override void OnInitialize()
    {
        SpawnFloomba();
        StartCoroutine(RechargeFloomba());
    }

    private IEnumerator RechargeFloomba()
    {
        while (true)
        {
            // One tick per second, with the recharge rate cast to int. Nothing is added while no
            // robot is docked or the power is off.
            if (floomba != null && isPowered)
            {
                floomba.CurrentEnergy += (int)GameValues.Instance.roombaRechargePerSecond;
            }

            yield return new WaitForSeconds(1);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        Floomba floomba = other.GetComponent<Floomba>();

        if (floomba != null)
        {
            floomba.IsRecharging = true;
            // OnTriggerStay fires every physics step, so the docked robot is reassigned
            // continually. OnTriggerExit clears it only for the same robot.
            this.floomba = floomba;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Floomba floomba = other.GetComponent<Floomba>();

        if (floomba != null && floomba == this.floomba)
        {
            floomba.IsRecharging = false;
            this.floomba = null;
        }
    }

    private void SpawnFloomba()
    {
        if (photonView.IsMine)
        {
            // The station's ViewID goes to the spawned robot as instantiation data. The spawn
            // sound plays on every client.
            object[] instantiationData = { photonView.ViewID };
            PhotonNetwork.InstantiateSceneObject(floombaPrefab.name, this.storeTransform.position, this.storeTransform.rotation, 0, instantiationData);
        }

        RuntimeManager.PlayOneShot("event:/06_Items/04_Cleaner_Robot/Drone_Spawn", transform.position);
    }
}
