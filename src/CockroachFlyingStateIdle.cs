/*
 * On entering the flying idle state, the roach's agent is set to flying speed and enabled, and a
 * ping-pong tween bobs the agent's base offset between 1 and 1.2. The owning client then fires the
 * Move trigger at once, so this state only passes through. Leaving the state cancels the bob
 * tween.
 */
using UnityEngine;

public class CockroachFlyingStateIdle : StateMachineBehaviour
{
    EnemyAI enemy;
    bool mine;

    int heightTweenId;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();
        mine = enemy.photonView.IsMine;

        if (!enemy)
            return;

        enemy.Agent.speed = GameValues.Instance.alienFlyingSpeed;
        enemy.Agent.enabled = true;
        enemy.gameObject.layer = 18;

        heightTweenId = LeanTween.value(1f, 1.2f, 0.2f).setLoopPingPong().setEaseInOutQuad().setOnUpdate((value) =>
        {
            // Stops the tween once the enemy is destroyed.
            if (!enemy)
            {
                LeanTween.cancel(heightTweenId);
                return;
            }

            enemy.Agent.baseOffset = value;
        }).id;

        // Only the owner drives transitions. Other clients only play the bob.
        if (!mine)
            return;

        animator.SetTrigger("Move");
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        LeanTween.cancel(heightTweenId);
    }
}
