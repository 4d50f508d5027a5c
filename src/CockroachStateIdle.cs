/*
 * Waits a short time and then fires Move, and it may pick a new target on entry. Only the owner
 * counts down.
 */
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;

public class CockroachStateIdle : StateMachineBehaviour
{
    [SerializeField] bool overrideDefaultTimer;
    [SerializeField][ShowIf("overrideDefaultTimer", true)] float timer;
    [SerializeField][Range(0, 100)] int chanceToTarget;
    EnemyAI enemy;
    float timeLeft;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.GetComponentInParent<EnemyAI>();

        if (!enemy || !enemy.photonView.IsMine)
            return;

        timeLeft = timer;
        if (!overrideDefaultTimer)
            timeLeft = GameValues.Instance.PatrolWaitTimer * Random.Range(0.1f, 0.5f);

        // The roll is 0 to 99, so a chanceToTarget of 30 retargets on 30 of 100 rolls, and 0 never
        // does.
        if (Random.Range(0, 100) < chanceToTarget)
            enemy.UpdateTarget();
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!enemy || !enemy.photonView.IsMine) // If enemy has been destroyed stop the update!
            return;

        timeLeft -= Time.deltaTime;

        if (timeLeft <= 0)
            animator.SetTrigger("Move");
    }
}
