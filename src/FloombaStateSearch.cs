using UnityEngine;

public class FloombaStateSearch : StateMachineBehaviour
{
    Floomba floomba;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        floomba = animator.GetComponent<Floomba>();
        var homeBasePos = floomba.homeBase.transform.position;

        if (floomba.isGrabbing)
        {
            if (floomba.grabbing is Fruit)
            {
                animator.SetBool("StoringFruit", true); // if we have a fruit, return and try to store that
                return;
            }
        }
        else
        {
            var horts = ModuleManager.Instance.Modules.FindAll((obj) => obj.isActiveAndEnabled && obj is ModuleHorta && obj.isPowered);
            horts.Sort((x, y) => (Vector3.Distance(homeBasePos, x.transform.position).CompareTo(Vector3.Distance(homeBasePos, y.transform.position))));
            if (horts.Count > 0)
            {
                foreach (var horta in horts) // first: find one ready to harvest in the closest order
                {
                    if (horta.StoredItem != null)
                    {
                        floomba.targetHorta = (ModuleHorta) horta;
                        animator.SetBool("Harvesting", true);
                        return;
                    }
                }

                foreach (var horta in horts)  // second: if we didnt find a produce to harvest, find one to water
                {
                    if (((ModuleHorta) horta).NeedsWater)
                    {
                        floomba.targetHorta = (ModuleHorta) horta;
                        animator.SetBool("Watering", true);
                        return;
                    }
                }
            }
        }
        
        // == If nothing found: go back to base
        animator.SetBool("BackToBase", true);
    }
}
