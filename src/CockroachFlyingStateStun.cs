/*
 * When the flying roach is stunned, this state moves it to layer 16. It tweens the agent's base
 * offset from 1 up to 2 over 0.7 s, then from 2 down to 0.1 over another 0.7 s, so the roach rises
 * and then drops to the floor. Each tween step checks that the agent still exists before writing
 * to it.
 */
using UnityEngine;

public class CockroachFlyingStateStun : StateMachineBehaviour
{
    EnemyAI enemy;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();

        if (!enemy)
            return;

        enemy.gameObject.layer = 16;

        LeanTween.value(1f, 2f, 0.7f).setOnUpdate((value) =>
        {
            if (enemy?.Agent)
                enemy.Agent.baseOffset = value;
        }).setOnComplete(() =>
        {
            LeanTween.value(2f, 0.1f, 0.7f).setOnUpdate((value) =>
                {
                    if (enemy?.Agent)
                        enemy.Agent.baseOffset = value;
                });
        });
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
