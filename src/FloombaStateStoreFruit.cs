/*
 * Animator state that carries a held fruit to the nearest active, powered table or refrigerator
 * that can take an item, measured from the home base rather than the robot. With no candidate, it
 * goes back to base. On arrival within 1.5 m, it stores the held item by RPC using the item's view
 * ID, and any failure clears StoringFruit.
 */
using Photon.Pun;
using UnityEngine;

public class FloombaStateStoreFruit : StateMachineBehaviour
{
    Floomba floomba;

    Module targetStoreModule;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Cleared on each entry so a module picked on an earlier entry isn't used again.
        targetStoreModule = null;
        floomba = animator.GetComponent<Floomba>();
        var modules = ModuleManager.Instance.Modules.FindAll((obj) => obj.isActiveAndEnabled && obj.isPowered && obj.canStoreItem && (obj is ModuleTable || obj is ModuleRefrigerator));
        if (modules.Count > 0)
        {
            var targetPosition = floomba.homeBase.transform.position;
            modules.Sort((x, y) => (Vector3.Distance(targetPosition, x.transform.position).CompareTo(Vector3.Distance(targetPosition, y.transform.position))));
            targetStoreModule = modules[0];
            floomba.navMeshAgent.SetDestination(targetStoreModule.transform.position);
        }
        else
        {
            animator.SetBool("BackToBase", true);
            animator.SetBool("StoringFruit", false);
        }
    }
    
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (floomba.isGrabbing && targetStoreModule != null)
        {
            if (floomba.AgentArrived)
            {
                float dist = Vector3.Distance(floomba.transform.position, targetStoreModule.transform.position);
                if (dist < 1.5f)
                {
                    // Checked again on arrival because the module may have filled up while the
                    // robot was on its way.
                    if (targetStoreModule.canStoreItem)
                    {
                        floomba.transform.forward = targetStoreModule.transform.position - floomba.transform.position;
                        targetStoreModule.photonView.RPC("StoreItem", RpcTarget.All, floomba.grabbing.photonView.ViewID);
                        // Drops the grabbing pose. The item itself is handed over through the RPC
                        // above.
                        floomba.charAnimator.SetBool("isGrabbing", false);

                    }
                    else
                    {
                        animator.SetBool("StoringFruit", false);
                    }
                }
                else
                {
                    animator.SetBool("StoringFruit", false);
                }
            }
        }
        else
        {
            animator.SetBool("StoringFruit", false);
        }
    }
}
