/*
 * Panic state run by the owner: for ten seconds the enemy keeps re-pathing to short random hops to
 * one side of its facing, with the side re-rolled every 0.35 s, and then fires Reset. Every 0.2 s
 * a stall check sends it to a random point in its last room if its distance to the destination has
 * barely changed.
 */
using Photon.Pun;
using UnityEngine;

public class CockroachStateFreak : StateMachineBehaviour
{
    EnemyAI enemy;

    float turnTimer = 0;
    float timer = 0;
    float lastDistance = 0;
    float stuckTimer = 0.0f;
    bool left;
    bool stuck;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();

        if (!enemy.photonView.IsMine)
            return;

        enemy.Agent.speed = 5f;
        timer = 10;
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!enemy.photonView.IsMine)
            return;

        if (timer > 0) timer -= Time.deltaTime;
        else animator.SetTrigger("Reset");

        if (stuckTimer >= 0.2f)
        {
            stuckTimer = 0;

            float dis = Vector3.Distance(enemy.Agent.destination, enemy.transform.position);

            // A change under 0.2 units counts as stuck. stuckTimer was just zeroed, so the check
            // at the end of the update holds off new hops for about 0.15 s.
            if (Mathf.Abs(dis - lastDistance) < 0.2f)
            {
                enemy.Agent.SetDestination(enemy.lastRoom.GetRandomPosInsideRoom());
                stuck = true;
            }
            else
                lastDistance = dis;
        }
        else
            stuckTimer += Time.deltaTime;

        if (turnTimer < 0.35f) turnTimer += Time.deltaTime;
        else
        {
            // Rolls 51 to 99 pass, so left is picked on 49 of 100 rolls.
            left = Random.Range(0, 100) > 50;
            turnTimer = 0;
        }

        if (stuck && stuckTimer > 0.15f || !stuck)
        {
            enemy.Agent.SetDestination(NextPosition());

            stuck = false;
        }
    }

    public Vector3 NextPosition()
    {
        // Turns forward by -90 to -20 degrees when going left, or by 20 to 90 degrees otherwise,
        // and steps 0.5 to 2 units in that direction.
        var pos = enemy.transform.position + Quaternion.Euler(0, Random.Range(left ? -90 : 20, left ? -20 : 90), 0) * enemy.transform.forward.normalized * Random.Range(0.5f, 2f);

        // Snaps to the nearest NavMesh point within 10 units on area mask 1. If none is found, the
        // raw point is returned.
        if (UnityEngine.AI.NavMesh.SamplePosition(pos, out var navHit, 10f, 1)) pos = navHit.position;

        return pos;
    }
}
