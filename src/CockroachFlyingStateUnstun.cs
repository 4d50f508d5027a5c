/*
 * When the stun ends, the roach returns to layer 18, the layer the other flying states use. Its
 * agent's base offset tweens from wherever the stun left it back to 1 over half a second, which is
 * the low end of the flying bob range.
 */
using UnityEngine;

public class CockroachFlyingStateUnstun : StateMachineBehaviour
{
    EnemyAI enemy;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();

        if (!enemy)
            return;

        enemy.gameObject.layer = 18;

        LeanTween.value(enemy.Agent.baseOffset, 1f, 0.5f).setOnUpdate((value) =>
        {
            enemy.Agent.baseOffset = value;
        });
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
