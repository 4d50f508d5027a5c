/*
 * Sets the flying speed, enables the agent, moves the enemy to layer 18, and tweens the agent's
 * baseOffset from 0.1 to 1.2 over 0.7 seconds to lift it.
 */
using UnityEngine;

public class CockroachStateStartFlying : StateMachineBehaviour
{
    private EnemyAI enemy;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();

        enemy.Agent.speed = GameValues.Instance.alienFlyingSpeed;
        enemy.Agent.enabled = true;
        enemy.gameObject.layer = 18;

        LeanTween.value(0.1f, 1.2f, 0.7f).setOnUpdate((float value) =>
        {
            enemy.Agent.baseOffset = value;
        });
    }
}
