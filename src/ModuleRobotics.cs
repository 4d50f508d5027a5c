/*
 * Docks and recharges this module's roomba. A coroutine started in OnEnable adds energy once a
 * second while the roomba is near and the module is powered, and the trigger callbacks set
 * roombaIsNear, the roomba's recharging flag and the charging animation. Construction spawns the
 * roomba as a networked scene object when none is known, or else reactivates it and moves it to
 * the dock; deconstruction hides it at the dock.
 */
using Photon.Pun;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

public class ModuleRobotics : Module
{
    [SerializeField, Title("Robotics", horizontalLine: true), ObjectFromFolderPopup("", "prefab")]
    private GameObject roombaPrefab;
    [HideInInspector]
    public Roomba roomba;
    public bool roombaIsNear;

    public override void OnInitialize()
    {

    }

    public void OnEnable()
    {
        StartCoroutine(RechargeRoomba());
    }

    IEnumerator RechargeRoomba()
    {
        // The loop has no exit of its own; it ends only when Unity stops the coroutine.
        while(true)
        {
            if (roomba != null && roombaIsNear && isPowered)
            {
                // The gain is truncated to int, e.g. a rate of 5 with 0.5 efficiency adds 2 per
                // second.
                roomba.CurrentEnergy += (int)(GameValues.Instance.roombaRechargePerSecond * currEfficiency);
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Only this module's roomba inside the trigger counts as docked. The attach sound plays only when the state
    /// changes from not near to near.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        Roomba roomba = other.GetComponent<Roomba>();

        if (roomba != null && roomba == this.roomba)
        {
            if(!roombaIsNear)
            {
                AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/03_Cleaner_Robot/drone_attaching", transform.position);
            }    

            roomba.IsRecharging = true;
            roombaIsNear = true;

            animator.SetBool("isCharging", true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Any roomba other than this module's is ignored; the detach sound plays on each exit of
        // this roomba.
        Roomba roomba = other.GetComponent<Roomba>();
        if (roomba != null)
        {
            if (roomba == this.roomba)
            {
                roomba.IsRecharging = false;
                roombaIsNear = false;

                animator.SetBool("isCharging", false);

                AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/03_Cleaner_Robot/drone_dettaching", transform.position);
            }
        }
    }

    private void SpawnRoomba()
    {
        if(photonView.IsMine)
        {
            // Passes this module's view ID to the spawned roomba as instantiation data.
            object[] instantiationData = new object[1];
            instantiationData[0] = photonView.ViewID;

            GameObject roombaObj = PhotonNetwork.InstantiateSceneObject(roombaPrefab.name, storeTransform.position, storeTransform.rotation, 0, instantiationData);
            // Sent to all clients via the server so every copy of the roomba uses the module's
            // texture index.
            roombaObj.GetComponent<Roomba>().photonView.RPC("SetTextureIndex", RpcTarget.AllViaServer, textureIndex);
        }

        // Plays on every client that calls this, not only the owner.
        AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/03_Cleaner_Robot/drone_spawn", transform.position);
    }

    public override void OnConstruct()
    {
        if(roomba == null)
        {
            SpawnRoomba();
        }
        else
        {
            roomba.gameObject.SetActive(true);
            roomba.transform.position = storeTransform.position;
        }
    }

    public override void OnDeconstruct()
    {
        if(roomba != null)
        {
            roomba.gameObject.SetActive(false);
            roomba.transform.position = storeTransform.position;
        }
    }
}
