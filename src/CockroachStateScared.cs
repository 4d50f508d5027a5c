/*
 * Clears any pending Spit trigger on entry, then passes control on by setting a trigger chosen
 * from a random roll.
 */
using UnityEngine;

public class CockroachStateScared : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.ResetTrigger("Spit");

        if (Random.Range(0, 100) < 0)
            animator.SetTrigger("FreakOut");
        else
            animator.SetTrigger("Move");
    }
}
