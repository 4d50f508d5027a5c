/*
 * Owner-only state that runs the roach at speed 4 toward the enemy's TargetModulePosition, with
 * animation speed 4. It fires the Reset trigger when the roach gets scared, stops making progress
 * or arrives and stops.
 */
using UnityEngine;

public class CockroachStateEscapeRoom : StateMachineBehaviour
{
    EnemyAI enemy;
    float timer;
    float lastDistance;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();

        if (!enemy.photonView.IsMine)
            return;

        enemy.Agent.speed = 4f;
        enemy.Agent.SetDestination(enemy.TargetModulePosition);

        animator.SetFloat("AnimationSpeed", 4f);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!enemy.photonView.IsMine)
            return;

        if (enemy.scared >= 2)
        {
            animator.SetTrigger("Reset");
        }

        // Every 0.2 s the distance to the destination is sampled, and a change under 0.1 counts as
        // stuck. For example, 5.00 followed by 4.95 fires Reset.
        if (timer >= 0.2f)
        {
            timer = 0;
            var distance = Vector3.Distance(enemy.Agent.destination, enemy.transform.position);
            if (Mathf.Abs(distance - lastDistance) < 0.1f)
            {
                animator.SetTrigger("Reset");
            }
            else
            {
                lastDistance = distance;
            }
        }
        else
        {
            timer += Time.deltaTime;
        }

        if (enemy.Agent.enabled && !enemy.Agent.pathPending && enemy.Agent.remainingDistance <= enemy.Agent.stoppingDistance)
        {
            // Arrival counts only once the path is gone or the agent has all but stopped.
            if (!enemy.Agent.hasPath || enemy.Agent.velocity.sqrMagnitude < Mathf.Epsilon)
            {
                animator.SetTrigger("Reset");
            }
        }
    }
}
