/*
 * Adds physics through GrabObjectEnemy when that component is present, and plays a stun loop
 * attached to the enemy that is listed in its loopingSounds while the state lasts.
 */
using Photon.Pun;
using UnityEngine;

public class CockroachStateStun : StateMachineBehaviour
{
    Cockroach enemy;
    int loopSFX;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.GetComponentInParent<Cockroach>();

        if (enemy)
        {
            if (enemy.GetComponent<GrabObjectEnemy>()) enemy.GetComponent<GrabObjectEnemy>().AddPhysics();

            loopSFX = AudioManager.PlayLoop("event:/05_Enemies/basic_enemy_stun", enemy.transform);
            enemy.loopingSounds.Add(loopSFX);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The loop is stopped even if the enemy was destroyed; only a surviving enemy has it
        // removed from its list.
        AudioManager.StopLoop(loopSFX);

        if (enemy)
        {
            enemy.loopingSounds.Remove(loopSFX);
        }
    }
}
