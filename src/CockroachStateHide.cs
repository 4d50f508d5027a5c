/*
 * Infests a target module. The owner faces the module, and once the hide time has passed it calls
 * Evolve if the stored item's id contains Battery, clears and cleans the module over RPC, and
 * fires ToggleHide. Particles and sound run on every client.
 */
using Photon.Pun;
using System;
using UnityEngine;

public class CockroachStateHide : StateMachineBehaviour
{
    Cockroach enemy;
    float timer;
    float hideTime;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.GetComponentInParent<Cockroach>();
        enemy.hidingParticles.gameObject.SetActive(true);
        timer = 0;
        AudioManager.PlayOneShot("event:/05_Enemies/basic_enemy_infested_object", enemy.transform.position);

        if (!enemy.photonView.IsMine)
        {
            return;
        }

        // Only the owner reads hideTime, because only the owner runs the update.
        hideTime = GameValues.Instance.HideAnimationTimer;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!enemy || !enemy.photonView.IsMine) // If enemy has been destroyed stop the update!
        {
            return;
        }

        timer += Time.deltaTime;

        if (!enemy.CanTargetModule())
        {
            // If the module can't be targeted but is an opened door, CrossDoor makes the move
            // state path into the room beyond the door instead of resetting.
            if (enemy.hasTarget && enemy.TargetModule is ModuleDoor door)
            {
                if (door.IsOpened)
                {
                    animator.SetBool("CrossDoor", true);
                    animator.SetTrigger("Move");
                    return;
                }
            }
            animator.SetTrigger("Reset");
            return;
        }

        enemy.transform.LookAt(enemy.TargetModule.transform);

        // These RPCs go through the server to all clients, so every copy of the module loses its
        // items and is cleaned.
        if (timer >= hideTime)
        {
            // Check if the module has a battery
            if (enemy.TargetModule.StoredItem != null && enemy.TargetModule.StoredItem.ObjectId.Contains("Battery"))
                enemy.Evolve();

            // Destroy whats inside
            enemy.TargetModule.photonView.RPC("DestroyStoredItems", RpcTarget.AllViaServer);

            // Clean module
            enemy.TargetModule.photonView.RPC("CleanRPC", RpcTarget.AllViaServer, false, true);

            LoopManager.Instance.timesEnergyCoreWasAttacked++;

            enemy.TargetModule = null;

            animator.SetTrigger("ToggleHide");
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy.hidingParticles.gameObject.SetActive(false);
    }
}
