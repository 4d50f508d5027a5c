/*
 * Runs the flying roach's chase. Every client gets the same base-offset bob as the idle state, but
 * only the owner steers the agent. The owner picks a target with UpdateTarget and picks again
 * every 3 seconds, or every second when taunted. It flees from the nearest player while scared. It
 * triggers Spit once the agent arrives within 6 units of its target and the Cockroach's canSpit
 * flag allows it. The Spit state clears that flag until its own cycle ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class CockroachFlyingStateMove : StateMachineBehaviour
{
    EnemyAI enemy;
    bool mine;

    int heightTweenId;

    Transform target;

    float updateTargetTimer;

    /// <summary>
    /// scared marks that a flee destination is set. scaredTimer clears it after half a second, so
    /// the flee point is recomputed from where the players are now.
    /// </summary>
    bool scared;
    float scaredTimer;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();
        animator.ResetTrigger("Move");

        mine = enemy.photonView.IsMine;

        if (!enemy)
            return;

        enemy.gameObject.layer = 18;

        heightTweenId = LeanTween.value(1f, 1.2f, 0.3f).setLoopPingPong().setEaseInOutQuad().setOnUpdate((value) =>
        {
            if (!enemy)
            {
                LeanTween.cancel(heightTweenId);
                return;
            }

            enemy.Agent.baseOffset = value;
        }).id;

        if (!mine)
            return;

        enemy.Agent.enabled = true;

        enemy.Agent.speed = GameValues.Instance.alienFlyingSpeed;
        enemy.Agent.stoppingDistance = 2f;
        // Starting destination toward the first player. The UpdateTarget call below can replace it
        // right away.
        enemy.Agent.SetDestination(MultiplayerManager.instance.playerCharacters[0].transform.position);

        SetAnimationSpeed(animator);

        UpdateTarget();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!enemy || !mine)
            return;

        // Fear applies only above level 1 and only when not taunted, so a taunt overrides fear.
        if (enemy.scared > 1 && !enemy.taunted)
        {
            if (scared)
            {
                animator.ResetTrigger("Spit");

                scaredTimer += Time.deltaTime;
                if (scaredTimer > 0.5f)
                {
                    scaredTimer = 0f;
                    scared = false;
                }
            }
            else
            {
                scared = true;
                var fleePosition = enemy.GetFleePosition(enemy.GetNearestPlayerTransform().position, GameValues.Instance.FleeDistance);
                enemy.Agent.SetDestination(fleePosition);
            }

            // Clearing the target keeps the per-frame chase below from overwriting the flee
            // destination.
            target = null;
        }
        else
        {
            if (enemy.taunted)
                animator.ResetTrigger("Spit");

            // The wait is 3 s normally and 1 s when taunted. For example, at 60 fps the timer
            // passes 3 after about 180 frames, then UpdateTarget runs and the count starts again.
            if (updateTargetTimer < (enemy.taunted ? 1 : 3))
            {
                updateTargetTimer += Time.deltaTime;
            }
            else
            {
                updateTargetTimer = 0f;
                UpdateTarget();
            }
        }

        if (target && enemy.Agent && enemy.Agent.enabled)
        {
            enemy.Agent.SetDestination(target.position);
        }

        SetAnimationSpeed(animator);

        // Counts as arrived only when the agent is on the navmesh, has no pending path and is
        // within its 2-unit stopping distance.
        if (enemy.Agent.enabled && enemy.Agent.isOnNavMesh && !enemy.Agent.pathPending && enemy.Agent.remainingDistance <= enemy.Agent.stoppingDistance)
        {
            // Casts the enemy to Cockroach, so this state works only on Cockroach enemies.
            if ((target && Vector3.Distance(enemy.transform.position, target.position) < 6f) && (enemy as Cockroach).canSpit)
            {
                enemy.transform.LookAt(target);
                animator.SetTrigger("Spit");
            }
        }
    }

    public void SetAnimationSpeed(Animator animator)
    {
        // Scared roaches animate at speed 3, all others at speed 2.
        if (enemy.scared > 1)
            animator.SetFloat("AnimationSpeed", 3f);
        else
            animator.SetFloat("AnimationSpeed", 2f);
    }

    public void UpdateTarget()
    {
        enemy.enemyMesh.SetActive(true);

        // An agent off the navmesh is moved to y 0.1, keeping x and z, before destinations are set
        // on it.
        if (enemy.Agent && !enemy.Agent.isOnNavMesh)
        {
            enemy.transform.position = new Vector3(enemy.transform.position.x, 0.1f, enemy.transform.position.z);
        }

        if (enemy.taunted)
        {
            // Heads for a random point within one unit of the taunter. Clearing target stops the
            // per-frame chase from overriding it.
            Vector3 randomPointInSphere = Random.insideUnitSphere;
            enemy.Agent.SetDestination(enemy.tauntedBy.transform.position + randomPointInSphere);
            target = null;

            return;
        }

        List<PlayerCharacter> near = new List<PlayerCharacter>();
        // Keeps only living players whose last room is reachable from the roach's last room.
        foreach (var character in MultiplayerManager.instance.playerCharacters)
        {
            if (!enemy.lastRoom.ReachableRooms().Contains(character.lastRoom))
                continue;

            if (character.dead)
                continue;

            near.Add(character);
        }

        // Keeps only players within 15 units. For example, players at 10 and 20 units leave only
        // the first.
        near = near.FindAll((p) => Vector3.Distance(p.transform.position, enemy.transform.position) < 15f);

        if (near.Count > 0)
        {
            // One in-range player is chosen at random. If none is in range, the roach wanders to a
            // random point in its room instead.
            target = near[Random.Range(0, near.Count)].transform;
        }
        else
            enemy.Agent.SetDestination(enemy.lastRoom.GetRandomPosInsideRoom());
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        LeanTween.cancel(heightTweenId);
    }
}
