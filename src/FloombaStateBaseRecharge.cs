using UnityEngine;

public class FloombaStateBaseRecharge : StateMachineBehaviour
{
    Floomba floomba;
    float timer;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        floomba = animator.GetComponent<Floomba>();
        floomba.navMeshAgent.SetDestination(floomba.homeBase.transform.position);
        floomba.charAnimator.SetBool("isCharging", true);
        timer = 1.5f;
    }
    
    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            if (floomba.AgentArrived && !floomba.IsRecharging)
            {
                floomba.navMeshAgent.SetDestination(floomba.homeBase.transform.position);
            }

            if (floomba.CurrentEnergy >= (floomba.MaxEnergy*.7f))
            {
                animator.SetBool("BackToBase", false);
            }
            timer = 1.5f;
        }
    }
    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        floomba.charAnimator.SetBool("isCharging", false);
    }
}
